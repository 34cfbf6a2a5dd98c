using Newtonsoft.Json;
using SevenDays.Enums;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SevenDays.Helpers
{
    public static class GoalsHelper
    {
        /// <summary>
        /// First colour ID from 1 to 20 that none of the user's goals uses, the colours ColourPage
        /// marks as in use; 1 when all are taken.
        /// </summary>
        public static int NextUnusedColour()
        {
            List<int> usedColours = App.Database.GoalList().Select(n => n.ColourID).ToList();

            for (int i = 1; i <= 20; i++)
            {
                if (!usedColours.Contains(i))
                {
                    return i;
                }
            }

            return 1;
        }

        /// <summary>
        /// One header row per month of the year, each followed by that month's goals in the user's
        /// sort order. The header counts every goal of the month, Holiday goals left out of the
        /// total; with showCompleted false only Pending goals are listed.
        /// </summary>
        public static List<GoalsDisplayModel> GroupGoals(List<GoalModel> goals, int year, bool showCompleted)
        {
            var _user = App.Database.UserGet();

            var gDList = new List<GoalsDisplayModel>();

            foreach (MonthModel month in CalendarHelper.MonthsOfYear())
            {
                List<GoalModel> _goals = goals.Where(n => n.Year == year && n.MonthID == month.MonthID).ToList();

                int _count_all = _goals.Where(n => n.Status != (int)GoalStatusEnum.Holiday).Count();
                int _count_complete = _goals.Where(n => n.Status == (int)GoalStatusEnum.Complete).Count();

                gDList.Add(new GoalsDisplayModel()
                {
                    DisplayType = (int)GoalsDisplayTypeEnum.Header,
                    HeaderGroupName = month.Month,
                    HeaderYearLabel = year.ToString(),
                    HeaderCompleteLabel = _count_complete.ToString() + " / " + _count_all.ToString(),
                    HeaderCompletePercentage = (_count_all > 0) ? (Convert.ToDouble(_count_complete) / Convert.ToDouble(_count_all)) : 0.0,
                    MonthID = month.MonthID,
                    Year = year,
                    Month = new DateTime(year, month.MonthID, 1)
                });

                if (_user.SettingGoalsPageSort == (int)GoalsSortEnum.Grouped)
                {
                    _goals = _goals.OrderBy(n => n.GroupName).ThenBy(n => n.Name).ToList();
                }
                else if (_user.SettingGoalsPageSort == (int)GoalsSortEnum.DueDate)
                {
                    // No specific date means due at the end of the month.
                    _goals = _goals.OrderBy(n => n.SpecificDate ?? n.Month.AddMonths(1).AddDays(-1)).ThenBy(n => n.Name).ToList();
                }
                else
                {
                    _goals = _goals.OrderBy(n => n.Name).ToList();
                }

                if (!showCompleted)
                {
                    _goals = _goals.Where(n => n.Status == (int)GoalStatusEnum.Pending).ToList();
                }

                foreach (GoalModel goal in _goals)
                {
                    var _gd = JsonConvert.DeserializeObject<GoalsDisplayModel>(JsonConvert.SerializeObject(goal));
                    _gd.DisplayType = (int)GoalsDisplayTypeEnum.Item;
                    gDList.Add(_gd);
                }
            }

            return gDList;
        }
    }
}
