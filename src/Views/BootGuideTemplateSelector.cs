/*
 * Chooses a boot-guide step template by looking up a resource key on the enclosing BootGuideView,
 * and falls back to the base selector's template when any lookup fails.
 */
using System.Windows;
using System.Windows.Controls;
using TS.UI.Presentations;
using GarlaRel.Models;

namespace GarlaRel.Views
{
    public class BootGuideTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = base.SelectTemplate(item, container);
            if (item == null || container == null)
            {
                return template;
            }

            var bgv = container.GetParentObject<BootGuideView>();
            if (bgv == null)
            {
                return template;
            }

            string key = null;
            // The item must be a BootGuideType, because this cast sits outside the try. For
            // example, BGT_TWO gives "StepTwoTemplate".
            if ((BootGuideType)item == BootGuideType.BGT_ONE)
            {
                key = "StepOneTemplate";
            }
            else if ((BootGuideType)item == BootGuideType.BGT_TWO)
            {
                key = "StepTwoTemplate";
            }
            else if ((BootGuideType)item == BootGuideType.BGT_THREE)
            {
                key = "StepThreeTemplate";
            }

            try
            {
                // A null key, from an unlisted value, or a missing resource makes FindResource
                // throw; the empty catch then returns the default template.
                template = (DataTemplate)bgv.FindResource(key);
            }
            catch
            {
            }

            return template;
        }
    }
}
