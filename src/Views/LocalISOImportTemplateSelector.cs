/*
 * Picks the template for an ISO import item from two resources on the enclosing ImportISOView. An
 * empty string gets the pre-import template, and any other string gets the imported one. A missing
 * item, container or parent view, or a failed lookup, returns the base selector's result.
 */
using System.Windows.Controls;
using System.Windows;
using TS.UI.Presentations;

namespace GarlaRel.Views
{
    public class LocalISOImportTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate dt = base.SelectTemplate(item, container);
            if (item == null || container == null)
                return dt;

            ImportISOView parentView = container.GetParentObject<ImportISOView>();
            if (parentView == null)
                return dt;

            string resourceKey = string.Empty;
            // The item is cast to string, so items must be strings.
            if (string.IsNullOrEmpty((string)item))
                resourceKey = "PreImportISOTemplate";
            else
                resourceKey = "ImportedISOTemplate";
            try
            {
                // FindResource throws when the key is absent. The empty catch then keeps the base
                // template.
                dt = (DataTemplate)parentView.FindResource(resourceKey);
            }
            catch
            {
            }
            return dt;
        }
    }
}
