/*
 * Chooses the burn template for a device medium by resource key on the enclosing BurnISOView, and
 * otherwise keeps the base selector's template.
 */
using System.Windows;
using System.Windows.Controls;
using TS.UI.Presentations;
using GarlaRel.Models;

namespace GarlaRel.Views
{
    public class BurnISOTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = base.SelectTemplate(item, container);
            if (item == null || container == null)
            {
                return template;
            }

            var bv = container.GetParentObject<BurnISOView>();
            if (bv == null)
            {
                return template;
            }

            string key = null;
            // The item must be a DeviceMediumType, since this cast is not inside the try. DM_DISK
            // gives "UDisk_BurnISO".
            if ((DeviceMediumType)item == DeviceMediumType.DM_DISK)
            {
                key = "UDisk_BurnISO";
            }
            else if ((DeviceMediumType)item == DeviceMediumType.DM_CD_AND_DVD)
            {
                key = "CDOrDVD_BurnISO";
            }
            try
            {
                // A null key or a key not found makes FindResource throw, and the catch then keeps
                // the default template.
                template = (DataTemplate)bv.FindResource(key);
            }
            catch
            {
            }

            return template;
        }
    }
}
