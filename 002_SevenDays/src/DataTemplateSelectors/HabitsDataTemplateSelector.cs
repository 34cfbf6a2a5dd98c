/*
 * Picks the habits list template: DisplayType 1 gets the header template, and any other value gets
 * the item template.
 */
using SevenDays.Models;
using Xamarin.Forms;

namespace SevenDays.DataTemplateSelectors
{
    public class HabitsDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HabitsHeaderTemplate { get; set; }
        public DataTemplate HabitsItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item is cast directly, so an item of any other type throws.
            if (((HabitsDisplayModel)item).DisplayType == 1)
            {
                return HabitsHeaderTemplate;
            }

            return HabitsItemTemplate;
        }
    }
}
