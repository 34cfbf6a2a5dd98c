/*
 * Selects the template for each goals row by DisplayType: Header and Intro get their own
 * templates, and any other value uses the goal item template.
 */
using SevenDays.Enums;
using SevenDays.Models;
using Xamarin.Forms;

namespace SevenDays.DataTemplateSelectors
{
    public class GoalsDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GoalHeaderTemplate { get; set; }

        public DataTemplate GoalItemTemplate { get; set; }

        public DataTemplate NoGoalsCreatedTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // DisplayType is an int, so the enum members are cast for the case labels.
            switch (((GoalsDisplayModel)item).DisplayType)
            {
                case (int)GoalsDisplayTypeEnum.Header:
                    return GoalHeaderTemplate;
                case (int)GoalsDisplayTypeEnum.Intro:
                    return NoGoalsCreatedTemplate;
            }

            return GoalItemTemplate;
        }
    }
}
