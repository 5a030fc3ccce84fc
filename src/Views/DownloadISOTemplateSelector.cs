/*
 * Chooses a download-progress template from a DownloadStatus value by resource key on the
 * enclosing DownloadISOView, and returns the base selector's template when the item, container or
 * view is missing, or when the lookup fails.
 */
using System.Windows;
using System.Windows.Controls;
using TS.UI.Presentations;
using GarlaRel.Models;

namespace GarlaRel.Views
{
    public class DownloadISOTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = base.SelectTemplate(item, container);
            if (item == null || container == null)
            {
                return template;
            }

            var divv = container.GetParentObject<DownloadISOView>();
            if (divv == null)
            {
                return template;
            }

            string key = null;
            // The item must be a DownloadStatus; a cast failure is not caught. A status without a
            // case leaves key null.
            switch ((DownloadStatus)item)
            {
                case DownloadStatus.DOWNLOAD_NORMAL:
                    key = "ISODdProcessNormalTemplate";
                    break;
                case DownloadStatus.DOWNLOAD_STOP:
                    key = "ISODdProcessStopTemplate";
                    break;
                case DownloadStatus.DOWNLOAD_ABNORMAL:
                    key = "ISODdProcessAbnormalTemplate";
                    break;
            }

            try
            {
                // Throws when the key is null or no resource is found. The empty catch turns
                // either case into the default template, for example for an unlisted status.
                template = (DataTemplate)divv.FindResource(key);
            }
            catch
            {
            }

            return template;
        }
    }
}
