/*
 * Drives the week update page that opens from a habit card and checks what it writes back to the
 * first tab, the database, the metric chart and the server. StartWithHabit creates a new user with
 * one habit and turns on listing completed habits, so a row stays visible after it is done.
 * OpenDay then taps that day's card on the list page. The last two theories call the rounding and
 * status helpers directly. Monday is this week's Monday, worked out once for the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms.Platform.Android;
using Microcharts;
using Newtonsoft.Json;
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.ViewModels;
using SevenDays.Views;
using Xamarin.Forms;
using Xunit;
using static SevenDays.Tests.AppHarness;
using static SevenDays.Tests.TodayTests;

namespace SevenDays.Tests
{
    public class WeekUpdateTests
    {
        static readonly DateTime Monday = CalendarHelper.GetMonday(DateTime.Now);

        [Fact]
        public void TwoPlusesThenUpdateShowTwoOfThreeAndCompleteShowsItDone()
        {
            HabitTodoViewModel vm = StartWithHabit(1, 3);

            // Goal 3 with the default increment of 1, so each "+" adds one.
            WeekUpdatePage page = OpenDay(vm, Monday);
            Click(page, "ButtonAdd");
            Click(page, "ButtonAdd");
            // While the count is below the goal, the done button reads "Update" and saves a
            // partial total.
            Assert.Equal("Update", Find<Button>(page, "ButtonDone").Text);
            Click(page, "ButtonDone");
            Assert.Equal("2 / 3 Complete", Day(vm, Monday).Single().StatusLabel);

            page = OpenDay(vm, Monday);
            // Reopening the day shows the saved total of 2.
            Assert.Equal("2", Find<Label>(page, "LabelCurrent").Text);
            Click(page, "ButtonAdd");
            Assert.Equal("Complete", Find<Button>(page, "ButtonDone").Text);
            Click(page, "ButtonDone");
            Assert.Equal("Complete", Day(vm, Monday).Single().StatusLabel);
            // One completed day out of the seven in the week: 100 / 7 = 14.28, shown as 14.
            Assert.Equal("Week 14%", vm.WeekComplete);
            Assert.Equal(3, App.Database.GetCalendarEntry(Day(vm, Monday).Single().CalendarID).Total);
        }

        [Fact]
        public void FailedHolidayAndResetEachShowTheirState()
        {
            HabitTodoViewModel vm = StartWithHabit(1, 3);
            WeekUpdatePage page = OpenDay(vm, Monday);
            Click(page, "ButtonAdd");
            Click(page, "ButtonDone");

            page = OpenDay(vm, Monday);
            // After a partial update the status is still pending, so reset is hidden.
            Assert.False(Find<Button>(page, "ButtonReset").IsVisible);
            Click(page, "ButtonFailed");
            Assert.Equal("Failed", Day(vm, Monday).Single().StatusLabel);
            // Marking the day failed also clears the saved total.
            Assert.Equal(0, App.Database.GetCalendarEntry(Day(vm, Monday).Single().CalendarID).Total);

            page = OpenDay(vm, Monday);
            Click(page, "ButtonHoliday");
            Assert.Equal("Holiday", Day(vm, Monday).Single().StatusLabel);

            page = OpenDay(vm, Monday);
            // Once the day is a holiday, reset is shown and returns the entry to pending.
            Assert.True(Find<Button>(page, "ButtonReset").IsVisible);
            Click(page, "ButtonReset");
            Assert.Equal("Pending", Day(vm, Monday).Single().StatusLabel);
        }

        [Fact]
        public void MovingTheDayToAFreeDayMovesItInTheListAndUsedDaysAreGreyedOut()
        {
            // A weekly habit on Monday and Wednesday, so two days of the week already hold it.
            HabitTodoViewModel vm = StartWithHabit(2, 1, "2,4");
            WeekUpdatePage page = OpenDay(vm, Monday);

            // Monday (2) and Wednesday (4) already hold this habit.
            Assert.Equal(new[] { false, true, false, true, true, true, true },
                new[] { 2, 3, 4, 5, 6, 7, 1 }.Select(d => Find<Button>(page, "ButtonMoveDay" + d).IsEnabled));
            // Day 6 is Friday, four days after Monday.
            Click(page, "ButtonMoveDay6");

            Assert.Empty(Day(vm, Monday));
            Assert.Single(Day(vm, Monday.AddDays(4)));
            // Reloading the week regenerates it without bringing Monday back.
            CalendarHelper.GenerateCalendarWeek(Monday);
            // After regeneration the week holds Wednesday and the moved Friday, and no new Monday
            // entry.
            Assert.Equal(new[] { Monday.AddDays(2), Monday.AddDays(4) }, App.Database.GetCalendarEntries(Monday, Monday.AddDays(7)).Select(n => n.Date).OrderBy(d => d));
        }

        [Fact]
        public void AMetricValueIsStoredAndShowsInTheMetricChart()
        {
            // Metric 1 is the one named "Miles", as the placeholder and chart name below show.
            HabitTodoViewModel vm = StartWithHabit(2, 1, metricID: 1);
            WeekUpdatePage page = OpenDay(vm, Monday);

            Assert.True(Find<StackLayout>(page, "StackLayoutMetricTracking").IsVisible);
            Entry metric = Find<Entry>(page, "EntryMetric");
            Assert.Equal("Enter number of miles here", metric.Placeholder);
            metric.Text = "5.5";
            // The value is stored as soon as the text changes, without pressing done.
            Assert.Equal(5.5m, App.Database.GetCalendarEntry(Day(vm, Monday).Single().CalendarID).Metric);

            Click(page, "ButtonMetricCharts");
            StatisticsHabitMetricsPage chart = Assert.IsType<StatisticsHabitMetricsPage>(Visible());
            StatisticsHabitMetricsModel stats = ((StatisticsHabitMetricsViewModel)chart.BindingContext).StatsModel.Single();
            Assert.Equal("Miles", stats.MetricName);
            // The single stored value, 5.5, becomes the chart's only point.
            Assert.Equal(5.5f, ((LineChart)stats.StatLineChart).Entries.Single().Value);
        }

        [Fact]
        public void TheWeeksHeadlineStatsReachTheServer()
        {
            // A weekly habit on every day with goal 1, so a single press of done completes Monday.
            HabitTodoViewModel vm = StartWithHabit(2, 1);
            Click(OpenDay(vm, Monday), "ButtonDone");

            UserModel user = User;
            // Reads the user's own headlines for two weeks from the server, passing the stored
            // user ID and token.
            string url = ApiUrl + "stats/weeklyheadlineslist?frienduserid=" + user.UserID + "&weeks=2&code=x&userid=" + user.UserID + "&token=" + user.Token;
            // Result blocks until the response arrives, so the test waits for the server.
            List<FriendsStatsModel> weeks = JsonConvert.DeserializeObject<List<FriendsStatsModel>>(new HttpClient().GetStringAsync(url).Result);
            // The server's week date is compared in local time with this Monday.
            FriendsStatsModel week = weeks.Single(n => n.Week.ToLocalTime().Date == Monday);
            // One of the seven days of the full week is done.
            Assert.Equal(14, week.WeekComplete);
        }

        [Fact]
        public void TheFiftiethCompletedDayAsksTheStoreForAReview()
        {
            HabitTodoViewModel vm = StartWithHabit(2, 1);
            // Forty-nine earlier completed days for another habit, so completing today makes
            // fifty.
            for (int i = 1; i <= 49; i++)
            {
                App.Database.SaveCalendarEntry(new CalendarModel { UserID = User.UserID, HabitID = 99, HabitName = "Old", Date = Monday.AddDays(-i), Day = "x", Goal = 1, Total = 1, Status = 1 }, false);
            }
            // The request count is read first, so any requests made earlier do not affect the
            // check.
            int before = StoreReview.Requests;

            Click(OpenDay(vm, Monday), "ButtonDone");
            Assert.Equal(before + 1, StoreReview.Requests);
            Click(OpenDay(vm, Monday.AddDays(1)), "ButtonDone");
            Assert.Equal(before + 1, StoreReview.Requests); // not again within seven days
        }

        [Fact]
        public void CountButtonsStepByOneOrTheIncrementWithinZeroToTheGoal()
        {
            // Daily goal 5 with an increment of 2, so the increment buttons are shown.
            HabitTodoViewModel vm = StartWithHabit(1, 5, increment: 2);
            WeekUpdatePage page = OpenDay(vm, Monday);
            Button add = Find<Button>(page, "ButtonAddIncrement");
            Assert.True(add.IsVisible);
            Assert.Equal("+ 2", add.Text);

            // +2, +2, then +1 reaches exactly 5.
            Click(add);
            Click(add);
            Click(page, "ButtonAdd");
            Assert.Equal("5", Find<Label>(page, "LabelCurrent").Text);
            // A further +2 would pass the goal, so the count stays at 5.
            Click(add);
            Assert.Equal("5", Find<Label>(page, "LabelCurrent").Text);
            Assert.Equal("Complete", Find<Button>(page, "ButtonDone").Text);
            // −2 then −1 takes 5 to 2, below the goal, so the button reads "Update" again.
            Click(page, "ButtonSubtractIncrement");
            Click(page, "ButtonSubtract");
            Assert.Equal("2", Find<Label>(page, "LabelCurrent").Text);
            Assert.Equal("Update", Find<Button>(page, "ButtonDone").Text);
            // −2 from 2 reaches 0.
            Click(page, "ButtonSubtractIncrement");
            Assert.Equal("0", Find<Label>(page, "LabelCurrent").Text);
        }

        [Theory]
        [InlineData(3, 7, 0, 43)]
        [InlineData(1, 8, 0, 12)]   // 12.5 rounds to even
        [InlineData(3, 3, 0, 100)]
        [InlineData(0, 3, 0, 0)]
        [InlineData(2, 0, -1, -1)]  // no whole: the default
        public void CalcPercentageIntRoundsAndFallsBackToTheDefault(int section, int full, int defaultReturn, int expected)
        {
            // CalcPercentageInt takes the part, the whole and the value to return when there is no
            // whole.
            Assert.Equal(expected, GeneralHelper.CalcPercentageInt(section, full, defaultReturn));
        }

        [Theory]
        [InlineData(0, 3, 3, 1)]  // the goal reached: complete
        [InlineData(0, 3, 2, 0)]  // short of the goal: unchanged
        [InlineData(2, 3, 4, 2)]  // over the goal: unchanged
        public void CleanCalendarEntryCompletesOnlyWhenTheTotalEqualsTheGoal(int status, int goal, int total, int expected)
        {
            Assert.Equal(expected, CalendarHelper.CleanCalendarEntry(new CalendarModel { Status = status, Goal = goal, Total = total }).Status);
        }

        /// <summary>
        /// A new user with one habit on the given days, shown on the first tab with completed habits listed.
        /// </summary>
        static HabitTodoViewModel StartWithHabit(int frequencyID, int goal, string days = "2,3,4,5,6,7,1", int increment = 1, int metricID = 0)
        {
            StartAsNewUser();
            UserModel user = User;
            // Completed habits stay listed, so Day(...).Single() still finds a row after it is
            // done.
            user.SettingWeekPageShowCompletedHabits = true;
            App.Database.UserUpdate(user);
            // With no start date, the habit starts on the app's current Monday.
            StoreHabit("Water", days, null, frequencyID, goal, increment, metricID);
            return ShowToday();
        }

        /// <summary>
        /// Taps the habit's card under this day, which opens the week update page.
        /// </summary>
        static WeekUpdatePage OpenDay(HabitTodoViewModel vm, DateTime day)
        {
            HabitTodoPage list = Assert.IsType<HabitTodoPage>(Visible());
            View card = RowView(list, Day(vm, day).Single());
            // Taps the first view in the card, in tree order, that has a gesture recognizer.
            Tap(All(card).OfType<View>().First(v => v.GestureRecognizers.Count > 0));
            // The tap must leave the week update page on top.
            return Assert.IsType<WeekUpdatePage>(Visible());
        }
    }
}
