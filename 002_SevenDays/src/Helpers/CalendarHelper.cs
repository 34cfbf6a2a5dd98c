/*
 * Builds a week's calendar entries from the stored habits, and turns calendar entries into the
 * rows, labels and colours shown on the week page. GenerateCalendarWeek reads the habits, groups
 * and global user, creates one Pending entry for each scheduled day of each Daily or Weekly habit,
 * and then saves them. Days are coded from 1 for Sunday to 7 for Saturday, and
 * GenerateCalendarWeek, DaysArray and DaysOfTheWeek all share that coding. HabitTodoGroups then
 * puts a header row for each day, filled from the database by GenerateHeaderItem and
 * HabitTodoHeaderStats, ahead of that day's entries. The remaining helpers format times, relative
 * dates and status text.
 */
using Newtonsoft.Json;
using SevenDays.Models;
using SevenDays.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SevenDays.Helpers
{
    public static class CalendarHelper
    {
        /// <summary>
        /// weekStart must be a Monday at the start of the day, such as GetMonday returns, because
        /// loop index 1 is treated as Monday when the day code is matched, and each entry's Date is
        /// weekStart plus whole days.
        /// </summary>
        public static void GenerateCalendarWeek(DateTime weekStart)
        {
            var _calendar_entries = new List<CalendarModel>();
            var _habits = App.Database.HabitList();
            var _groups = App.Database.GroupGetList();
            var _user = ((App)App.Current).GlobalUser;

            foreach (HabitModel habit in _habits)
            {
                // Only Daily and Weekly habits are scheduled on days of the week, so habits with
                // any other frequency get no entries here.
                if (habit.FrequencyID != (int)SevenDaysConstants.FrequencyList.Daily && habit.FrequencyID != (int)SevenDaysConstants.FrequencyList.Weekly)
                {
                    continue;
                }

                // i runs 1 to 7, and weekStart.AddDays(i - 1) is that day, from Monday to Sunday.
                for (int i = 1; i <= 7; i++)
                {
                    // Converts the loop index to the shared day code: i = 1 (Monday) gives "2",
                    // and i = 6 (Saturday) gives "7".
                    var noDay = (i + 1).ToString();

                    // i = 7 (Sunday) gives "8", which wraps to "1" so it matches Sunday's code in
                    // DaysArray.
                    if (noDay == "8") { noDay = "1"; }

                    // The habit's stored days hold the codes built by DaysArray, so days the habit
                    // was not set for are skipped.
                    if (!habit.DaysArray.Contains(noDay))
                    {
                        continue;
                    }

                    // A day earlier than the habit's StartDate gets no entry, while the start day
                    // itself does.
                    if (habit.StartDate > weekStart.AddDays(i - 1))//If day is before creation date
                    {
                        continue;
                    }

                    // A null EndDate means the habit has no end, and the end day itself still gets
                    // an entry.
                    if (habit.EndDate != null && habit.EndDate < weekStart.AddDays(i - 1))//If day is after end date
                    {
                        continue;
                    }

                    // A Daily habit uses its own Goal, and a Weekly habit gets a goal of 1 for
                    // each scheduled day. GroupName is null when no group matches the habit's
                    // GroupID.
                    _calendar_entries.Add(new CalendarModel()
                    {
                        UserID = _user.UserID,
                        HabitID = habit.HabitID,
                        HabitName = habit.Name,
                        HabitColourID = habit.ColourID,
                        GroupName = _groups.Where(n => n.GroupID == habit.GroupID).FirstOrDefault()?.Name,
                        Date = weekStart.AddDays(i - 1),
                        Day = weekStart.AddDays(i - 1).ToString("dddd"),
                        Goal = (habit.FrequencyID == (int)SevenDaysConstants.FrequencyList.Daily ? habit.Goal : 1),
                        GoalIncrement = habit.GoalIncrement,
                        Total = 0,
                        Status = (int)SevenDaysConstants.CalendarStatus.Pending,
                        AppleHealth = habit.AppleHealth,
                        HealthWorkout = habit.HealthWorkout,
                        HealthWorkoutMinutes = habit.HealthWorkoutMinutes,
                        HealthStepCount = habit.HealthStepCount,
                        HealthActiveEnergyBurned = habit.HealthActiveEnergyBurned
                    });
                }
            }

            // Entries are only saved once the whole week is built, so a failure while building
            // saves nothing.
            foreach (CalendarModel c in _calendar_entries)
            {
                App.Database.SaveCalendarEntry(c, false);
            }
        }

        /// <summary>
        /// Returns the Monday of the week containing date, with the time of day removed, counting
        /// Sunday as the last day of the week.
        /// </summary>
        public static DateTime GetMonday(DateTime date)
        {
            // DayOfWeek numbers Sunday as 0 and Monday as 1, so for Wednesday (3) this gives 2,
            // and negating it gives -2, which steps back two days to Monday.
            int day = ((int)date.DayOfWeek) - 1;

            day *= -1;

            // Sunday gives 0 - 1 = -1, which is negated to 1. That would step forward, so it is
            // replaced by -6 to reach the Monday six days earlier.
            if (day == 1) { day = -6; }// Sunday - go to previous Monday

            // Rebuilding the date from its year, month and day drops the time, so the result
            // compares equal to entry dates stored at midnight.
            return new DateTime(date.Year, date.Month, date.Day).AddDays(day);
        }

        /// <summary>
        /// Marks the entry Complete only when Total equals Goal exactly; any other total, above or
        /// below the goal, keeps the current status. The same object is changed and returned.
        /// </summary>
        public static CalendarModel CleanCalendarEntry(CalendarModel calendarTable)
        {
            calendarTable.Status = (calendarTable.Goal == calendarTable.Total) ? (int)SevenDaysConstants.CalendarStatus.Complete : calendarTable.Status;

            return calendarTable;
        }

        public static List<MonthModel> MonthsOfYear()
        {
            return new List<MonthModel>()
            {
                new MonthModel() { MonthID = 1, Month = "January" },
                new MonthModel() { MonthID = 2, Month = "February" },
                new MonthModel() { MonthID = 3, Month = "March" },
                new MonthModel() { MonthID = 4, Month = "April" },
                new MonthModel() { MonthID = 5, Month = "May" },
                new MonthModel() { MonthID = 6, Month = "June" },
                new MonthModel() { MonthID = 7, Month = "July" },
                new MonthModel() { MonthID = 8, Month = "August" },
                new MonthModel() { MonthID = 9, Month = "September" },
                new MonthModel() { MonthID = 10, Month = "October" },
                new MonthModel() { MonthID = 11, Month = "November" },
                new MonthModel() { MonthID = 12, Month = "December" }
            };
        }

        /// <summary>
        /// Lists the days from Monday to Sunday with the same DayID codes that DaysArray writes and
        /// GenerateCalendarWeek matches, so Sunday comes last but has ID 1.
        /// </summary>
        public static List<DayModel> DaysOfTheWeek()
        {
            return new List<DayModel>()
            {
                new DayModel() { DayID = 2, Day = "Monday" },
                new DayModel() { DayID = 3, Day = "Tuesday" },
                new DayModel() { DayID = 4, Day = "Wednesday" },
                new DayModel() { DayID = 5, Day = "Thursday" },
                new DayModel() { DayID = 6, Day = "Friday" },
                new DayModel() { DayID = 7, Day = "Saturday" },
                new DayModel() { DayID = 1, Day = "Sunday" }
            };
        }

        /// <summary>
        /// Builds the stored day codes for a Daily or Weekly habit with
        /// GeneralHelper.AddToDelimitedString and a comma, always in Monday-to-Sunday order, so
        /// Sunday's code 1 is added last. If no day is flagged, the result stays the empty string
        /// it starts as.
        /// </summary>
        public static string DaysArray(int frequencyID, bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, bool sunday)
        {
            string days = "";

            if (frequencyID == (int)SevenDaysConstants.FrequencyList.Daily || frequencyID == (int)SevenDaysConstants.FrequencyList.Weekly)
            {
                if (monday) { days = GeneralHelper.AddToDelimitedString(days, "2", ","); }
                if (tuesday) { days = GeneralHelper.AddToDelimitedString(days, "3", ","); }
                if (wednesday) { days = GeneralHelper.AddToDelimitedString(days, "4", ","); }
                if (thursday) { days = GeneralHelper.AddToDelimitedString(days, "5", ","); }
                if (friday) { days = GeneralHelper.AddToDelimitedString(days, "6", ","); }
                if (saturday) { days = GeneralHelper.AddToDelimitedString(days, "7", ","); }
                if (sunday) { days = GeneralHelper.AddToDelimitedString(days, "1", ","); }
            }
            else
            {
                // Other frequencies are not tied to days of the week, so they store null instead
                // of a list of codes.
                days = null;
            }

            return days;
        }

        /// <summary>
        /// Gives the readable counterpart of DaysArray for the same flags, with short day names
        /// joined by a comma and a space. It returns the empty string when no day is flagged, and
        /// null for frequencies that are neither Daily nor Weekly.
        /// </summary>
        public static string DaysLabel(int frequencyID, bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, bool sunday)
        {
            string days = "";

            if (frequencyID == (int)SevenDaysConstants.FrequencyList.Daily || frequencyID == (int)SevenDaysConstants.FrequencyList.Weekly)
            {
                if (monday) { days = GeneralHelper.AddToDelimitedString(days, "Mon", ", "); }
                if (tuesday) { days = GeneralHelper.AddToDelimitedString(days, "Tue", ", "); }
                if (wednesday) { days = GeneralHelper.AddToDelimitedString(days, "Wed", ", "); }
                if (thursday) { days = GeneralHelper.AddToDelimitedString(days, "Thu", ", "); }
                if (friday) { days = GeneralHelper.AddToDelimitedString(days, "Fri", ", "); }
                if (saturday) { days = GeneralHelper.AddToDelimitedString(days, "Sat", ", "); }
                if (sunday) { days = GeneralHelper.AddToDelimitedString(days, "Sun", ", "); }
            }
            else
            {
                days = null;
            }

            return days;
        }

        /// <summary>
        /// The match ignores case because of ToLower, and any unrecognised name falls back to
        /// Sunday. A null day throws, since ToLower is called on it.
        /// </summary>
        public static int DayStringToDayofWeek(string day)
        {
            switch (day.ToLower())
            {
                case "sunday":
                    return (int)SevenDaysConstants.DayList.Sunday;
                case "monday":
                    return (int)SevenDaysConstants.DayList.Monday;
                case "tuesday":
                    return (int)SevenDaysConstants.DayList.Tuesday;
                case "wednesday":
                    return (int)SevenDaysConstants.DayList.Wednesday;
                case "thursday":
                    return (int)SevenDaysConstants.DayList.Thursday;
                case "friday":
                    return (int)SevenDaysConstants.DayList.Friday;
                case "saturday":
                    return (int)SevenDaysConstants.DayList.Saturday;
                default:
                    return (int)SevenDaysConstants.DayList.Sunday;
            }
        }

        /// <summary>
        /// Pads hour and minute to two digits each, so (9, 5) gives "09:05" and (14, 30) gives
        /// "14:30".
        /// </summary>
        public static string HourMinToTime(int hour, int minute)
        {
            string time = "";

            if (hour < 10) { time += "0"; }
            time += hour.ToString() + ":";
            if (minute < 10) { time += "0"; }
            time += minute.ToString();

            return time;
        }

        /// <summary>
        /// Gives a relative description of a date: "Never" for null, the time for today or later,
        /// "Yesterday", and otherwise days, months or years measured between the date's midnight
        /// and today's.
        /// </summary>
        public static string DaysAgo(DateTime? dateTime)
        {
            if (dateTime == null)
            {
                return "Never";
            }

            DateTime date = dateTime.Value;
            date = new DateTime(date.Year, date.Month, date.Day);
            DateTime today = DateTime.Now.Date;
            TimeSpan span;
            double diff;

            // For today or a future date, the time of the original value is shown in 12-hour form
            // with an AM/PM marker, not the date.
            if (date >= today)
            {
                return string.Format("{0:hh:mm tt}", dateTime);
            }
            else if (date == today.AddDays(-1))
            {
                return "Yesterday";
            }
            else
            {
                // Both values are midnights, so the span is a whole number of days. For example, a
                // date 45 days back gives span.Days = 45.
                span = new TimeSpan(today.Ticks - date.Ticks);
                diff = Math.Abs(span.TotalSeconds);

                // 2592000 seconds is 30 days, so 2 to 29 days back reads "N days ago".
                if (diff < 2592000)
                {
                    int days = span.Days;
                    return days.ToString() + " days ago";
                }
                else if (diff < 31104000)
                {
                    // Below 31104000 seconds (360 days), the day count is divided by 30 and
                    // rounded down: 45 days gives 1, shown as "1 month ago", and 100 days gives 3
                    // months.
                    int months = Convert.ToInt32(Math.Floor(span.Days / 30.0));

                    return months > 1 ? months.ToString() + " months ago" : "1 month ago";
                }
                else
                {
                    // From 360 days on, the day count is divided by 365 and rounded down. For 361
                    // days that gives 0, which is not above 1, so it reads "1 year ago".
                    int years = Convert.ToInt32(Math.Floor(span.Days / 365.0));

                    return years > 1 ? years.ToString() + " years ago" : "1 year ago";
                }
            }
        }

        /// <summary>
        /// Picks a colour by how recent a date is, using whole days only. Null gets the grey also
        /// used for Pending in UpdateStatusFields.
        /// </summary>
        public static string DaysAgoColour(DateTime? dateTime)
        {
            if (dateTime == null)
            {
                return "#CFD8DC";
            }

            DateTime date = dateTime.Value;
            date = new DateTime(date.Year, date.Month, date.Day);
            DateTime today = DateTime.Now.Date;

            // Today, yesterday or any future date counts as recent.
            if (date >= today.AddDays(-1))
            {
                return "#28CD41";//Green
            }
            else if (date >= today.AddDays(-3))
            {
                return "#FF9F0A";//Amber
            }
            else
            {
                return "#FF3B30";//Red
            }
        }

        /// <summary>
        /// Sets the display label and colour from Status, using the same colours as DaysAgoColour.
        /// A Pending entry with a positive Total shows its progress, for example "2 / 5 Complete".
        /// A Pending entry with a Total of 0, or an unknown status, shows "Pending".
        /// </summary>
        public static CalendarModel UpdateStatusFields(CalendarModel e)
        {
            if (e.Status == (int)SevenDaysConstants.CalendarStatus.Pending && e.Total > 0)
            {
                e.StatusLabel = e.Total.ToString() + " / " + e.Goal.ToString() + " Complete";
                e.StatusColour = "#FF9F0A";
            }
            else if (e.Status == (int)SevenDaysConstants.CalendarStatus.Complete)
            {
                e.StatusLabel = "Complete";
                e.StatusColour = "#28CD41";
            }
            else if (e.Status == (int)SevenDaysConstants.CalendarStatus.Failed)
            {
                e.StatusLabel = "Failed";
                e.StatusColour = "#FF3B30";
            }
            else if (e.Status == (int)SevenDaysConstants.CalendarStatus.Holiday)
            {
                e.StatusLabel = "Holiday";
                e.StatusColour = "#FF375F";
            }
            else
            {
                e.StatusLabel = "Pending";
                e.StatusColour = "#CFD8DC";
            }

            return e;
        }

        /// <summary>
        /// Flattens a week's entries into a list for display. Each day contributes a header row
        /// (DisplayType 1) followed by its entries (DisplayType 2), and the labels are set on the
        /// passed-in entries themselves.
        /// </summary>
        public static List<HabitTodoDisplayModel> HabitTodoGroups(List<CalendarModel> calEntries, DateTime monday, bool showComplete, bool showFuture)
        {
            // Applies the same status-to-label mapping as UpdateStatusFields, so the labels are in
            // place before the entries are copied into display rows.
            foreach (CalendarModel e in calEntries)
            {
                if (e.Status == (int)SevenDaysConstants.CalendarStatus.Pending && e.Total > 0)
                {
                    e.StatusLabel = e.Total.ToString() + " / " + e.Goal.ToString() + " Complete";
                    e.StatusColour = "#FF9F0A";
                }
                else if (e.Status == (int)SevenDaysConstants.CalendarStatus.Complete)
                {
                    e.StatusLabel = "Complete";
                    e.StatusColour = "#28CD41";
                }
                else if (e.Status == (int)SevenDaysConstants.CalendarStatus.Failed)
                {
                    e.StatusLabel = "Failed";
                    e.StatusColour = "#FF3B30";
                }
                else if (e.Status == (int)SevenDaysConstants.CalendarStatus.Holiday)
                {
                    e.StatusLabel = "Holiday";
                    e.StatusColour = "#FF375F";
                }
                else
                {
                    e.StatusLabel = "Pending";
                    e.StatusColour = "#CFD8DC";
                }
            }

            var _user = App.Database.UserGet();

            var hDList = new List<HabitTodoDisplayModel>();

            // Runs from monday to six days later, one day at a time, so that each weekDay has the
            // same time of day as monday.
            for (DateTime weekDay = monday; weekDay <= monday.AddDays(6); weekDay = weekDay.AddDays(1))
            {
                // Stops at the first day later than the current moment. When monday has no time of
                // day, today's midnight is not later than now, so today is still listed.
                if (!showFuture && weekDay > DateTime.Now)
                {
                    break;
                }

                hDList.Add(GenerateHeaderItem(weekDay));//Adds a calendar header item

                List<CalendarModel> _calEntries;

                // A sort setting of 1 sorts the day's entries by group name and then habit name;
                // any other value sorts by habit name only.
                if (_user.SettingWeekPageSort == 1)
                {
                    // Entries are picked by exact Date equality, so an entry whose Date carries a
                    // different time of day than weekDay is left out.
                    _calEntries = calEntries.Where(n => n.Date == weekDay).OrderBy(n => n.GroupName).ThenBy(n => n.HabitName).ToList();
                }
                else
                {
                    _calEntries = calEntries.Where(n => n.Date == weekDay).OrderBy(n => n.HabitName).ToList();
                }

                // When completed items are hidden, everything except Pending is removed, including
                // Failed and Holiday entries.
                if (!showComplete)
                {
                    _calEntries = _calEntries.Where(n => n.Status == (int)SevenDaysConstants.CalendarStatus.Pending).ToList();
                }

                foreach (CalendarModel calentry in _calEntries)
                {
                    // A JSON round trip copies each calendar entry into a new display row through
                    // its same-named properties, so later changes to the row leave the calendar
                    // entry untouched.
                    var _htd = JsonConvert.DeserializeObject<HabitTodoDisplayModel>(JsonConvert.SerializeObject(calentry));
                    _htd.DisplayType = 2;
                    hDList.Add(_htd);
                }
            }

            return hDList;
        }

        /// <summary>
        /// Header rows read their counts from the database for the day, not from the entries passed
        /// to HabitTodoGroups.
        /// </summary>
        static HabitTodoDisplayModel GenerateHeaderItem(DateTime day)
        {
            var _htd = new HabitTodoDisplayModel()
            {
                DisplayType = 1,
                HeaderName = day.ToString("dddd"),
                Date = day,
            };

            // Date is set above before this call because HabitTodoHeaderStats formats the header
            // date from htd.Date.
            _htd = HabitTodoHeaderStats(_htd, day);

            return _htd;
        }

        /// <summary>
        /// Fills the completion count, completion fraction and date label of a header row from the
        /// database entries between day and the following day.
        /// </summary>
        public static HabitTodoDisplayModel HabitTodoHeaderStats(HabitTodoDisplayModel htd, DateTime day)
        {
            List<CalendarModel> _calEntries = App.Database.GetCalendarEntries(day, day.AddDays(1));
            // Holiday entries are left out of the total. For example, 4 entries with 1 holiday and
            // 2 that reach their goal give "2 / 3" and about 0.67.
            int _count_all = _calEntries.Where(n => n.Status != (int)SevenDaysConstants.CalendarStatus.Holiday).Count();
            int _count_complete = _calEntries.Where(n => n.Total == n.Goal).Count();

            htd.HeaderCompleteLabel = _count_complete.ToString() + " / " + _count_all.ToString();
            // A day with no counted entries gets 0.0, not a division by zero.
            htd.HeaderCompletePercentage = (_count_all > 0) ? (Convert.ToDouble(_count_complete) / Convert.ToDouble(_count_all)) : 0.0;
            // Uses htd.Date, not day, so the caller must set Date first. A date of 5 March shows
            // as "05 March".
            htd.HeaderDateLabel = htd.Date.ToString("dd MMMM");

            return htd;
        }

        /// <summary>
        /// Returns the earliest of start and the earliest entry Date in each list. An empty list
        /// leaves its candidate equal to start, so it has no effect. For example, a start of the
        /// 10th with earliest entries on the 8th and the 12th gives the 8th.
        /// </summary>
        public static DateTime GetMinDate(DateTime start, List<CalendarModel> calList1, List<CalendarModel> calList2)
        {
            DateTime _start_complete = start;
            DateTime _start_incomplete = start;

            if (calList1.Count() > 0)
            {
                _start_complete = calList1.OrderBy(n => n.Date).First().Date;
            }
            if (calList2.Count() > 0)
            {
                _start_incomplete = calList2.OrderBy(n => n.Date).First().Date;
            }

            if (_start_complete < start)
            {
                start = _start_complete;
            }
            if (_start_incomplete < start)
            {
                start = _start_incomplete;
            }

            return start;
        }
    }
}
