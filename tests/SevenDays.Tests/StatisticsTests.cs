using System;
using System.Collections.Generic;
using System.Linq;
using Microcharts;
using Microcharts.Forms;
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.ViewModels;
using SevenDays.Views;
using Xamarin.Forms;
using Xunit;
using static SevenDays.Tests.AppHarness;

namespace SevenDays.Tests
{
    public class StatisticsTests
    {
        static readonly DateTime Today = DateTime.Today;
        static readonly DateTime Monday = CalendarHelper.GetMonday(DateTime.Now);

        /// <summary>
        /// A new user with two daily habits kept for the six weeks before this one: every day
        /// done, except a holiday for both on the Friday four weeks back, and "Run" failed on the
        /// Sunday three weeks back. "Run" has miles recorded on three days last week.
        /// </summary>
        static void NewUserWithSixWeeks()
        {
            StartAsNewUser();
            long userID = User.UserID;
            DateTime start = Monday.AddDays(-42);
            App.Database.HabitAdd(new HabitModel { UserID = userID, Name = "Read", ColourID = 1, StartDate = start, FrequencyID = (int)SevenDaysConstants.FrequencyList.Daily, DaysArray = "1,2,3,4,5,6,7", GroupID = 4, Goal = 1, GoalIncrement = 1, Complete = true });
            App.Database.HabitAdd(new HabitModel { UserID = userID, Name = "Run", ColourID = 2, StartDate = start, FrequencyID = (int)SevenDaysConstants.FrequencyList.Daily, DaysArray = "1,2,3,4,5,6,7", GroupID = 7, Goal = 1, GoalIncrement = 1, Complete = true, MetricID = 1 });
            for (DateTime week = start; week < Monday; week = week.AddDays(7))
            {
                CalendarHelper.GenerateCalendarWeek(week);
            }
            foreach (CalendarModel c in App.Database.GetCalendarEntries(start, Monday))
            {
                if (c.Date == Monday.AddDays(-24))
                {
                    App.Database.SetStatusCalendarEntry(c.CalendarID, 3);
                }
                else if (c.Date == Monday.AddDays(-15) && c.HabitName == "Run")
                {
                    App.Database.SetStatusCalendarEntry(c.CalendarID, 2);
                }
                else
                {
                    App.Database.UpdateTotalCalendarEntry(c.CalendarID, c.Goal);
                }
                if (c.HabitName == "Run" && c.Date >= Monday.AddDays(-7) && c.Date < Monday.AddDays(-4))
                {
                    App.Database.CalendarEntryUpdateMetric(new CalendarModel { CalendarID = c.CalendarID, Metric = 3.5m + (c.Date - Monday.AddDays(-7)).Days });
                }
            }
        }

        static string Text(Page page, string name)
        {
            return Find<Label>(page, name).Text;
        }

        [Fact]
        public void StatsTabShowsStreaksTenWeekChartAndEarnedAwards()
        {
            NewUserWithSixWeeks();
            Page page = OpenTab("Stats");
            Assert.IsType<StatisticsPage>(page);

            // Days: the last two weeks (14), then the failed Sunday; before it 6 + 6 (holiday skipped) + 7 + 7.
            Assert.Equal("14", Text(page, "LabelCurrentStreakDays"));
            Assert.Equal("Days", Text(page, "LabelCurrentStreakDaysText"));
            Assert.Equal("Best Streak: 26", Text(page, "LabelBestDayStreak"));
            Assert.Equal(54, Find<Syncfusion.XForms.ProgressBar.SfCircularProgressBar>(page, "SFCircProgressDayStreak").Progress);
            // Weeks: two since the failed week, three before it; this week has no entries yet.
            Assert.Equal("2", Text(page, "LabelCurrentStreakWeeks"));
            Assert.Equal("Weeks", Text(page, "LabelCurrentStreakWeeksText"));
            Assert.Equal("Best Streak: 3", Text(page, "LabelBestWeekStreak"));

            List<ChartEntry> weeks = Find<ChartView>(page, "ChartViewProgress").Chart.Entries.ToList();
            Assert.Equal(new float[] { 0, 0, 0, 100, 100, 100, 93, 100, 100, 0 }, weeks.Select(e => e.Value));
            Assert.Equal(Monday.AddDays(-63).ToString(LanguageHelper.DateFormat()), weeks[0].Label);
            Assert.Equal(Monday.ToString(LanguageHelper.DateFormat()), weeks[9].Label);
            Assert.Equal("93%", weeks[6].ValueLabel);

            // 2 habits, 81 days done, best week streak 3.
            foreach (int award in new[] { 1, 4, 5, 7 })
            {
                Assert.Equal("iconshieldgoldwithstar.png", ((FileImageSource)Find<Image>(page, "Award" + award + "Icon").Source).File);
                Assert.Same(Application.Current.Resources["StyleAwardHeaderOn"], Find<Label>(page, "Award" + award + "Header").Style);
            }
            foreach (int award in new[] { 2, 6, 8, 10 })
            {
                Assert.NotSame(Application.Current.Resources["StyleAwardHeaderOn"], Find<Label>(page, "Award" + award + "Header").Style);
            }
            Assert.True(Find<Button>(page, "ButtonIndividualHabitMetrics").IsEnabled);
        }

        [Fact]
        public void DrillDownPagesListEachHabitWithItsOwnFigures()
        {
            NewUserWithSixWeeks();
            Page stats = OpenTab("Stats");
            int weekday = (Today - Monday).Days;

            Click(stats, "ButtonIndividualHabitStreaks");
            StatisticsHabitStreaksViewModel streaks = (StatisticsHabitStreaksViewModel)Assert.IsType<StatisticsHabitStreaksPage>(Visible()).BindingContext;
            Assert.Equal(new[] { "Education", null, "Health & Fitness", null }, streaks.StatsGroupModel.Select(s => s.HeaderGroupName));
            StatisticsHabitStreaksDisplayModel read = streaks.StatsGroupModel[1];
            StatisticsHabitStreaksDisplayModel run = streaks.StatsGroupModel[3];
            Assert.Equal(("Read", 41, 41, "Current"), (read.Name, read.CurrentStreak, read.BestStreak, read.RecencyText));
            // Run's best run ended on the Saturday before its failed Sunday.
            Assert.Equal(("Run", 14, 26, (weekday + 16) + " days ago"), (run.Name, run.CurrentStreak, run.BestStreak, run.RecencyText));
            Shell.Current.Navigation.PopAsync();
            Settle();

            Click(stats, "ButtonIndividualHabitCompletion");
            StatisticsHabitCompletionViewModel completion = (StatisticsHabitCompletionViewModel)Assert.IsType<StatisticsHabitCompletionPage>(Visible()).BindingContext;
            Assert.Equal(new[] { "Read|Education", "Run|Health & Fitness" }, completion.StatsModel.Select(s => s.Name + "|" + s.GroupName));
            Assert.Equal(new float[] { 0, 0, 0, 100, 100, 100, 100, 100, 100, 0 }, completion.StatsModel[0].StatLineChart.Entries.Select(e => e.Value));
            Assert.Equal(new float[] { 0, 0, 0, 100, 100, 100, 86, 100, 100, 0 }, completion.StatsModel[1].StatLineChart.Entries.Select(e => e.Value));
            Shell.Current.Navigation.PopAsync();
            Settle();

            Click(stats, "ButtonIndividualHabitMetrics");
            StatisticsHabitMetricsViewModel metrics = (StatisticsHabitMetricsViewModel)Assert.IsType<StatisticsHabitMetricsPage>(Visible()).BindingContext;
            StatisticsHabitMetricsModel miles = Assert.Single(metrics.StatsModel);
            Assert.Equal(("Run", "Miles"), (miles.Name, miles.MetricName));
            Assert.Equal(new float[] { 3.5f, 4.5f, 5.5f }, miles.StatLineChart.Entries.Select(e => e.Value));
        }

        /// <summary>
        /// Days oldest first, the last is today: c done, f failed, h holiday, i not done,
        /// x one habit done and another not, . no entry. The rows go through the local database.
        /// </summary>
        [Theory]
        [InlineData("cccfccc", 3, 3)]    // failed ends the streak
        [InlineData("cchhccfc", 1, 4)]   // a holiday neither counts nor breaks
        [InlineData("ccicccc.", 4, 4)]   // a day left undone ends it; a day without entries does not
        [InlineData("ccccxcc", 2, 4)]    // one habit undone on a done day ends it
        [InlineData("cccccf", 0, 5)]     // failed today ends it at once
        [InlineData("ccccci", 5, 5)]     // today not done yet keeps it
        public void DayStreakRules(string days, int current, int best)
        {
            Start();
            App.Database.UserInsert(new UserModel { UserID = 7 });
            DateTime day = Today.AddDays(1 - days.Length);
            foreach (char d in days)
            {
                foreach (int status in d == 'x' ? new[] { 1, 0 } : d == '.' ? new int[0] : new[] { "icfh".IndexOf(d) })
                {
                    App.Database.SaveCalendarEntry(new CalendarModel { UserID = 7, HabitID = 1 + status, Date = day, Status = status }, false);
                }
                day = day.AddDays(1);
            }
            List<KeyValueModel> result = StatisticsHelper.CalcStreak(App.Database.CalendarEntriesAtleastOneComplete(), App.Database.CalendarEntriesAtleastOneIncomplete(), Today, Today.AddDays(1 - days.Length), "Day", 1);
            Assert.Equal(current.ToString(), result.Single(r => r.Key == "currentstreak").Value);
            Assert.Equal(best.ToString(), result.Single(r => r.Key == "beststreak").Value);
        }
    }
}
