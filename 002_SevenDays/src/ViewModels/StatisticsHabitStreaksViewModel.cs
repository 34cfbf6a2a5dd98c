/*
 * Builds a flat list for a grouped streak view, with a header row for each group (ordered by name)
 * followed by that group's habits ordered by name. A group with no habits gets no header. Each
 * habit's current and best streak of completed days comes from walking back one day at a time from
 * today to the earliest date given by CalendarHelper.GetMinDate. The walk uses calendar entries
 * that have at least one complete or at least one incomplete item. DisplayType tells the view
 * which rows are headers and which are habits.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SevenDays.ViewModels
{
    public class StatisticsHabitStreaksViewModel : BaseViewModel
    {
        public ObservableCollection<StatisticsHabitStreaksDisplayModel> StatsGroupModel { get; }
        public Command LoadItemsCommand { get; }

        public StatisticsHabitStreaksViewModel()
        {
            StatsGroupModel = new ObservableCollection<StatisticsHabitStreaksDisplayModel>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        public async void OnAppearing()
        {
            await ExecuteLoadItemsCommand();
        }

        private async Task ExecuteLoadItemsCommand()
        {

            try
            {
                // A load that starts while another is running returns at once instead of
                // rebuilding the list at the same time.
                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;

                List<GroupModel> groupList = App.Database.GroupGetList().OrderBy(n => n.Name).ToList();
                List<HabitModel> habitList = App.Database.HabitList();

                StatsGroupModel.Clear();

                foreach (GroupModel g in groupList)
                {
                    if (habitList.Any(n => n.GroupID == g.GroupID))
                    {
                        StatsGroupModel.Add(new StatisticsHabitStreaksDisplayModel
                        {
                            DisplayType = (int)StatisticsStreakDisplayType.Group,
                            HeaderGroupName = g.Name
                        });
                        foreach (HabitModel h in habitList.Where(n => n.GroupID == g.GroupID).OrderBy(n => n.Name).ToList())
                        {
                            StatisticsHabitStreaksDisplayModel dstats = CalculateHabitStats(h);
                            dstats.DisplayType = (int)StatisticsStreakDisplayType.Habit;

                            StatsGroupModel.Add(dstats);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private StatisticsHabitStreaksDisplayModel CalculateHabitStats(HabitModel h)
        {
            var dtnow = DateTime.Now;
            // Today is cut to midnight so that every window in the walk starts at midnight and
            // differences between dates are whole days.
            var todaysDate = new DateTime(dtnow.Year, dtnow.Month, dtnow.Day);

            // Both entry lists are read in full for every habit and then filtered to that habit.
            List<CalendarModel> allCompleteEntries = App.Database.CalendarEntriesAtleastOneComplete();
            List<CalendarModel> allIncompleteEntries = App.Database.CalendarEntriesAtleastOneIncomplete();
            List<CalendarModel> completeList = allCompleteEntries.Where(n => n.HabitID == h.HabitID).ToList();
            List<CalendarModel> incompleteList = allIncompleteEntries.Where(n => n.HabitID == h.HabitID).ToList();

            DateTime minDate = CalendarHelper.GetMinDate(todaysDate, completeList, incompleteList);

            StatisticsHabitStreaksDisplayModel stat = new StatisticsHabitStreaksDisplayModel
            {
                HabitID = h.HabitID,
                Name = h.Name,
                FrequencyText = HabitsHelper.FrequencyText(h)
            };

            return CalcStreakDays(completeList, incompleteList, todaysDate, minDate, "Day", 1, stat);
        }

        /// <summary>
        /// Steps loopDate back from today by days at a time while it is not before start, checking
        /// the window from loopDate up to loopDate plus days. A window with a complete entry and no
        /// incomplete one extends streak. A window with any incomplete entry resets it. A window
        /// with neither leaves it unchanged. iCurrent counts extending windows until the first
        /// incomplete window other than today. For example, with Fri and Thu complete, Wed
        /// incomplete, and Tue, Mon and Sun complete, starting Sun with today Fri, current is 2 and
        /// best is 3. The best run's newest day is Tue, which gives "3 days ago".
        /// </summary>
        private StatisticsHabitStreaksDisplayModel CalcStreakDays(List<CalendarModel> complete, List<CalendarModel> incomplete, DateTime today, DateTime start, string period, int days, StatisticsHabitStreaksDisplayModel stat)
        {
            int iCurrent = 0;
            bool currentStreakEnded = false;
            int iBestStreak = 0;
            int streak = 0;
            int streakRecent = 0;

            DateTime streakDate = today;
            DateTime streakDateRecent = today;
            DateTime loopDate = today;

            // If start is after today the walk is skipped, and every count stays zero.
            if (start <= loopDate)
            {
                while (start <= loopDate)
                {
                    if (complete.Any(n => n.Date >= loopDate && n.Date < loopDate.AddDays(days)) &&
                        !incomplete.Any(n => n.Date >= loopDate && n.Date < loopDate.AddDays(days)))
                    {
                        if (!currentStreakEnded)
                        {
                            iCurrent++;
                        }
                        streak++;
                    }
                    else if (incomplete.Any(n => n.Date >= loopDate && n.Date < loopDate.AddDays(days)))
                    {
                        // An incomplete entry today does not end the current streak, since the day
                        // may still be completed. It does still reset the running streak.
                        if (loopDate != today)
                        {
                            currentStreakEnded = true;
                        }
                        streak = 0;
                    }

                    // Because the walk runs backward, streak reaching 1 marks the newest day of a
                    // run, which is kept as that run's date.
                    if (streak == 1)
                    {
                        streakDateRecent = loopDate;
                    }

                    // The strict comparison keeps the first run found, which is the most recent
                    // one, when two runs are equally long.
                    if (streak > iBestStreak)
                    {
                        iBestStreak = streak;
                        streakDate = streakDateRecent;
                    }


                    loopDate = loopDate.AddDays(-days);
                }
            }

            stat.CurrentStreak = iCurrent;
            // The unit is pluralised for any count other than 1, so 0 gives "Days" and 1 gives
            // "Day".
            stat.CurrentStreakText = (iCurrent == 1) ? period : period + "s";
            stat.CurrentStreakProgress = GeneralHelper.CalcPercentageInt(iCurrent, iBestStreak, 0);

            stat.BestStreak = iBestStreak;
            stat.BestStreakText = "Best Streak: " + iBestStreak.ToString();

            // Equal counts, including both being zero, are shown as the current streak in green.
            if (stat.CurrentStreak == stat.BestStreak)
            {
                stat.RecencyText = "Current";
                stat.RecencyTextColour = "#22aa36";
            }
            else
            {
                // Both dates fall at midnight, so TotalDays is a whole number of days between
                // today and the newest day of the best run.
                stat.RecencyText = ((today - streakDate).TotalDays).ToString() + " days ago";
                stat.RecencyTextColour = "#E15E0D";
            }

            return stat;
        }

    }
}
