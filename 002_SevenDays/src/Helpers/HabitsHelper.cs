using Newtonsoft.Json;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SevenDays.Helpers
{
    public static class HabitsHelper
    {
        /// <summary>
        /// First colour ID (1 to 20, as in Constants.ColourListColour) that no saved habit uses.
        /// When all 20 are taken it starts again at 1.
        /// </summary>
        public static int NextUnusedColour()
        {
            var usedColours = App.Database.HabitList().Select(n => n.ColourID).ToList();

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
        /// The days label saved by FrequencyPage, with the daily goal when it is more than one,
        /// e.g. "Mon, Wed, Sun" or "Mon, Wed, Sun (3 per day)". A habit with no days yet gets a
        /// "Tap to ..." prompt, which HabitPage styles as a prompt.
        /// </summary>
        public static string FrequencyText(HabitModel habit)
        {
            if (string.IsNullOrWhiteSpace(habit.Days))
            {
                return "Tap to set frequency";
            }

            if (habit.Goal > 1)
            {
                return habit.Days + " (" + habit.Goal.ToString() + " per day)";
            }

            return habit.Days;
        }

        /// <summary>
        /// All categories with "-- No Category --" (GroupID 1) first, and a last row with GroupID
        /// -100 that the pickers treat as "add new".
        /// </summary>
        public static List<GroupModel> GroupsWithAddNewOption()
        {
            var groups = App.Database.GroupGetList().OrderBy(n => n.GroupID == 1 ? 0 : 1).ToList();
            groups.Add(new GroupModel { GroupID = -100, Name = "-- Add New Category --" });

            return groups;
        }

        /// <summary>
        /// All metrics with "-- No Metric --" (MetricID 0) first, the rest by name, and a last row
        /// with MetricID -100 that the picker treats as "add new".
        /// </summary>
        public static List<MetricModel> MetricsWithAddNewOption()
        {
            var metrics = App.Database.MetricList().OrderBy(n => n.MetricID == 0 ? 0 : 1).ThenBy(n => n.Name).ToList();
            metrics.Add(new MetricModel { MetricID = -100, Name = "-- Add New Metric --" });

            return metrics;
        }

        /// <summary>
        /// Stores the number of reminder rows of the habit in HabitModel.Reminders.
        /// </summary>
        public static void UpdateReminderCount(int habitID)
        {
            var habit = App.Database.HabitGet(habitID);
            if (habit == null)
            {
                return;
            }

            habit.Reminders = App.Database.HabitReminderList(habitID).Count;
            App.Database.HabitUpdate(habit);
        }

        /// <summary>
        /// Flat list for the habits list: one header row (DisplayType 1) per category, by category
        /// name, followed by its habits (DisplayType 2) by name.
        /// </summary>
        public static List<HabitsDisplayModel> GroupHabits(List<HabitModel> habits)
        {
            var groups = App.Database.GroupGetList();
            var hDList = new List<HabitsDisplayModel>();

            foreach (GroupModel group in groups)
            {
                var groupHabits = habits.Where(n => n.GroupID == group.GroupID).OrderBy(n => n.Name).ToList();
                if (groupHabits.Count == 0)
                {
                    continue;
                }

                hDList.Add(new HabitsDisplayModel { DisplayType = 1, HeaderGroupName = group.Name, GroupID = group.GroupID });

                foreach (HabitModel habit in groupHabits)
                {
                    var _hd = JsonConvert.DeserializeObject<HabitsDisplayModel>(JsonConvert.SerializeObject(habit));
                    _hd.DisplayType = 2;
                    hDList.Add(_hd);
                }
            }

            return hDList;
        }

        /// <summary>
        /// Completion percentage (0 to 100) of the week shown on the to-do list. Holiday entries
        /// are left out. With SettingWeekPageCompletePercentageFullWeek on, all the week's entries
        /// count; off, only those dated up to today.
        /// </summary>
        public static int WeekCompletePercentage()
        {
            var monday = ((App)Application.Current).GlobalLoadedMonday;
            var end = monday.AddDays(7);

            var user = App.Database.UserGet();
            if (user.SettingWeekPageCompletePercentageFullWeek == false && DateTime.Today.AddDays(1) < end)
            {
                end = DateTime.Today.AddDays(1);
            }

            var entries = App.Database.GetCalendarEntries(monday, end)
                .Where(n => n.Status != (int)SevenDaysConstants.CalendarStatus.Holiday).ToList();
            var complete = entries.Where(n => n.Status == (int)SevenDaysConstants.CalendarStatus.Complete).Count();

            return GeneralHelper.CalcPercentageInt(complete, entries.Count);
        }
    }
}
