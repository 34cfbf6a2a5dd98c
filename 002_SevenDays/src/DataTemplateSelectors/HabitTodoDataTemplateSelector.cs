/*
 * Chooses the template for each habit to-do row from its integer DisplayType: 1 is a day header, 3
 * and 4 map to the no-habits and up-to-date templates, and every other value, including 2, uses
 * the day item template.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using Xamarin.Forms;

namespace SevenDays.DataTemplateSelectors
{
    public class HabitTodoDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DayHeaderTemplate { get; set; }
        public DataTemplate DayItemTemplate { get; set; }
        public DataTemplate NoHabitsCreated { get; set; }
        public DataTemplate UpToDate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (((HabitTodoDisplayModel)item).DisplayType)
            {
                case 1:
                    return DayHeaderTemplate;
                case 3:
                    return NoHabitsCreated;
                case 4:
                    return UpToDate;
            }

            return DayItemTemplate;
        }
    }
}
