/*
 * Chooses the streak statistics template: rows whose DisplayType equals the Group value of
 * StatisticsStreakDisplayType show as headers, and all others show as items.
 */
using SevenDays.Models;
using Xamarin.Forms;

namespace SevenDays.DataTemplateSelectors
{
    public class StatisticsHabitStreaksDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StatHeaderTemplate { get; set; }

        public DataTemplate StatItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The enum is cast to int because DisplayType is stored as an int.
            if (((StatisticsHabitStreaksDisplayModel)item).DisplayType == (int)StatisticsStreakDisplayType.Group)
            {
                return StatHeaderTemplate;
            }

            return StatItemTemplate;
        }
    }
}
