/*
 * Drives the app's first tab and the calendar helpers behind it through AppHarness, then checks
 * the week list, its settings and the stored calendar entries. Most tests start a new user, store
 * habits with StoreHabit, and set UpdateCalendar so the week is rebuilt. ShowToday then brings the
 * "7 Days" tab forward and returns its view model. Rows with DisplayType 1 are day headers and
 * rows with DisplayType 2 are habit entries. Day numbers in a days array run from 1 for Sunday to
 * 7 for Saturday, so "2,4" means Monday and Wednesday.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.ViewModels;
using SevenDays.Views;
using Xamarin.Forms;
using Xunit;
using static SevenDays.Tests.AppHarness;

namespace SevenDays.Tests
{
    public class TodayTests
    {
        [Fact]
        public void TheFirstTabListsThisWeeksDaysWithTheStoredHabits()
        {
            StartAsNewUser();
            // "2,3,4,5,6,7,1" lists all seven days, so Run appears under every header, while Read
            // appears only on Monday and Wednesday.
            StoreHabit("Run", "2,3,4,5,6,7,1");
            StoreHabit("Read", "2,4");
            HabitTodoViewModel vm = ShowToday();

            DateTime monday = CalendarHelper.GetMonday(DateTime.Now);
            // The headers must be the seven dates from this week's Monday in order, and the first
            // header must carry the day name.
            List<HabitTodoDisplayModel> headers = vm.HabitTodos.Where(n => n.DisplayType == 1).ToList();
            Assert.Equal(Enumerable.Range(0, 7).Select(i => monday.AddDays(i)), headers.Select(n => n.Date));
            Assert.Equal("Monday", headers[0].HeaderName);
            // Within a day, habits are listed by name, so Read comes before Run even though Run
            // was stored first.
            Assert.Equal(new[] { "Read", "Run" }, Day(vm, monday).Select(n => n.HabitName));
            Assert.Equal(new[] { "Run" }, Day(vm, monday.AddDays(1)).Select(n => n.HabitName));
            Assert.Equal(new[] { "Read", "Run" }, Day(vm, monday.AddDays(2)).Select(n => n.HabitName));
            Assert.All(vm.HabitTodos.Where(n => n.DisplayType == 2), n => Assert.Equal("Pending", n.StatusLabel));
            // No entry is done yet, so the week stands at zero.
            Assert.Equal("Week 0%", vm.WeekComplete);
        }

        [Fact]
        public void WithNoHabitTheListShowsTheCreateMyFirstHabitCard()
        {
            StartAsNewUser("Bea");
            HabitTodoPage page = Assert.IsType<HabitTodoPage>(Visible());
            // With no habits, the list holds exactly one row, and Single fails if there are more;
            // RowView builds its card the same way the list would.
            View card = RowView(page, ((HabitTodoViewModel)page.BindingContext).HabitTodos.Single());

            Assert.Equal("Hello, Bea!", All(card).OfType<Label>().First().Text);
            Click(All(card).OfType<Button>().Single(b => b.Text == "Create My First Habit"));
            // The habit page opens, with its first-time guide on top.
            Assert.Contains(Application.Current.MainPage.Navigation.ModalStack, p => p is HabitPage);
        }

        [Fact]
        public void MovingOneWeekBackAndForwardChangesTheDatesShown()
        {
            StartAsNewUser();
            StoreHabit("Run", "2,3,4,5,6,7,1", CalendarHelper.GetMonday(DateTime.Now).AddDays(-7));
            HabitTodoViewModel vm = ShowToday();
            DateTime monday = CalendarHelper.GetMonday(DateTime.Now);

            Press(vm.PreviousWeekTappedCommand);
            Assert.Equal(monday.AddDays(-7), vm.HabitTodos.First().Date);
            // Run is on all seven days, so the previous week has seven habit rows, all dated
            // before this Monday.
            Assert.Equal(7, vm.HabitTodos.Count(n => n.DisplayType == 2 && n.Date < monday));
            // Two steps forward from the previous week land one week ahead of the current one.
            Press(vm.NextWeekTappedCommand);
            Press(vm.NextWeekTappedCommand);
            Assert.Equal(monday.AddDays(7), vm.HabitTodos.First().Date);
            Press(vm.CurrentWeekTappedCommand);
            Assert.Equal(monday, vm.HabitTodos.First().Date);
        }

        [Fact]
        public void PullToRefreshReloadsTheWeek()
        {
            StartAsNewUser();
            StoreHabit("Run", "2,3,4,5,6,7,1");
            HabitTodoViewModel vm = ShowToday();
            DateTime monday = CalendarHelper.GetMonday(DateTime.Now);
            // Marking Monday complete straight in the database leaves the list out of date until
            // the week is reloaded.
            App.Database.MarkCompleteCalendarEntry(Day(vm, monday).Single().CalendarID);

            // The platform sets IsRefreshing when the list is pulled down.
            RefreshView refresh = All(Visible()).OfType<RefreshView>().Single();
            refresh.IsRefreshing = true;
            Settle();
            // The reload must clear IsRefreshing, or the spinner would stay on screen.
            Assert.False(refresh.IsRefreshing);
            // A new user does not list completed habits, so after the reload Monday's completed
            // Run row is gone.
            Assert.Empty(Day(vm, monday));
        }

        [Fact]
        public void ShowCompletedHabitsSettingShowsOrHidesTheCompletedDays()
        {
            StartAsNewUser();
            StoreHabit("Run", "2,3,4,5,6,7,1");
            HabitTodoViewModel vm = ShowToday();
            DateTime monday = CalendarHelper.GetMonday(DateTime.Now);
            App.Database.MarkCompleteCalendarEntry(Day(vm, monday).Single().CalendarID);

            ChangeWeekSettings(vm, true);
            Assert.Equal("Complete", Day(vm, monday).Single().StatusLabel);
            ChangeWeekSettings(vm, false);
            Assert.Empty(Day(vm, monday));
            // Saving the settings page with only the completed switch changed must leave the
            // future-habits setting on.
            Assert.True(User.SettingWeekPageShowFutureHabits);
        }

        [Theory]
        [InlineData(1, 3)] // daily: the goal is kept
        [InlineData(2, 1)] // weekly: one a day
        public void GenerateCalendarWeekMakesOneEntryPerChosenDayFromTheStartDate(int frequencyID, int entryGoal)
        {
            StartAsNewUser();
            DateTime monday = CalendarHelper.GetMonday(DateTime.Now);
            // The start date is Wednesday, so of "3,5,1" (Tuesday, Thursday, Sunday) Tuesday falls
            // before it; frequency 1 keeps goal 3 and frequency 2 gets goal 1.
            StoreHabit("Swim", "3,5,1", monday.AddDays(2), frequencyID, 3);
            CalendarHelper.GenerateCalendarWeek(monday);
            // The second run checks that regeneration adds no duplicates for days that already
            // have an entry.
            CalendarHelper.GenerateCalendarWeek(monday);

            List<CalendarModel> week = App.Database.GetCalendarEntries(monday, monday.AddDays(7));
            // Tuesday is before the start date; Thursday and Sunday once each, also after a second run.
            Assert.Equal(new[] { monday.AddDays(3), monday.AddDays(6) }, week.Select(n => n.Date).OrderBy(d => d));
            Assert.All(week, n => Assert.Equal(entryGoal, n.Goal));
            // StoreHabit always stores GroupID 7, which is expected to carry this group name.
            Assert.All(week, n => Assert.Equal("Health & Fitness", n.GroupName));
        }

        [Fact]
        public void GenerateCalendarWeekSkipsOtherFrequenciesAndDaysAfterTheEndDate()
        {
            StartAsNewUser();
            DateTime monday = CalendarHelper.GetMonday(DateTime.Now);
            // Frequency 3 is neither of the two frequencies the theory above shows being
            // generated, so this habit must get no entries.
            StoreHabit("Monthly", "2,3,4,5,6,7,1", monday, 3);
            HabitModel ending = StoreHabit("Ending", "2,3,4,5,6,7,1", monday);
            // With the end date on Tuesday, the everyday habit keeps only Monday and Tuesday.
            ending.EndDate = monday.AddDays(1);
            App.Database.HabitUpdate(ending);
            CalendarHelper.GenerateCalendarWeek(monday);

            Assert.Equal(new[] { monday, monday.AddDays(1) }, App.Database.GetCalendarEntries(monday, monday.AddDays(7)).Select(n => n.Date).OrderBy(d => d));
        }

        [Fact]
        public void HabitTodoGroupsSortsFiltersAndCountsEachDay()
        {
            StartAsNewUser();
            DateTime monday = CalendarHelper.GetMonday(DateTime.Now);
            // Status 0 is pending, 1 is complete and 3 is holiday; "d" is pending with 1 of 2
            // done, which gives the partial label.
            List<CalendarModel> entries = new List<CalendarModel>
            {
                Entry("b", "Zed", monday, 1, 1, 1),
                Entry("a", "Zed", monday, 0, 1, 0),
                Entry("c", "Alpha", monday, 3, 1, 0),
                Entry("d", "Alpha", monday, 0, 2, 1),
            };
            foreach (CalendarModel e in entries)
            {
                App.Database.SaveCalendarEntry(e, false);
            }

            // With the third flag true, completed and holiday rows are kept, and each day gets a
            // header, so the seven headers come from Monday's date even though only Monday has
            // entries.
            List<HabitTodoDisplayModel> all = CalendarHelper.HabitTodoGroups(entries, monday, true, true);
            Assert.Equal(7, all.Count(n => n.DisplayType == 1));
            Assert.Equal(new[] { "a", "b", "c", "d" }, all.Where(n => n.DisplayType == 2).Select(n => n.HabitName));
            Assert.Equal(new[] { "Pending", "Complete", "Holiday", "1 / 2 Complete" }, all.Where(n => n.DisplayType == 2).Select(n => n.StatusLabel));
            // Holidays are left out of the day's count.
            Assert.Equal("1 / 3", all[0].HeaderCompleteLabel);
            Assert.Equal(1.0 / 3, all[0].HeaderCompletePercentage, 5);

            UserModel user = User;
            // Sort setting 1 is stored on the user before the call, so HabitTodoGroups reads it
            // from there rather than from an argument.
            user.SettingWeekPageSort = 1;
            App.Database.UserUpdate(user);
            List<HabitTodoDisplayModel> pending = CalendarHelper.HabitTodoGroups(entries, monday, false, true);
            // With the third flag false, the complete b and the holiday c are dropped, and sort 1
            // puts d before a, unlike the name order above.
            Assert.Equal(new[] { "d", "a" }, pending.Where(n => n.DisplayType == 2).Select(n => n.HabitName));

            // For a week with no entries and the fourth flag false, not even the headers are
            // returned.
            Assert.Empty(CalendarHelper.HabitTodoGroups(entries, monday.AddDays(7), true, false));
        }

        [Theory]
        [InlineData(true, 50)] // the full week, holidays left out
        [InlineData(false, 0)] // only up to today: nothing yet in next week
        public void WeekCompletePercentageLeavesOutHolidaysAndCanStopAtToday(bool fullWeek, int expected)
        {
            StartAsNewUser();
            // The loaded week is set to next week, which lies wholly after today.
            DateTime monday = CalendarHelper.GetMonday(DateTime.Now).AddDays(7);
            ((App)Application.Current).GlobalLoadedMonday = monday;
            App.Database.SaveCalendarEntry(Entry("a", "G", monday, 1, 1, 1), false);
            App.Database.SaveCalendarEntry(Entry("b", "G", monday, 3, 1, 0), false);
            App.Database.SaveCalendarEntry(Entry("c", "G", monday.AddDays(6), 0, 1, 0), false);
            UserModel user = User;
            user.SettingWeekPageCompletePercentageFullWeek = fullWeek;
            App.Database.UserUpdate(user);

            // Full week: a done, c pending, b a holiday and left out, so 1 of 2 gives 50; stopping
            // at today counts nothing in next week, so 0.
            Assert.Equal(expected, HabitsHelper.WeekCompletePercentage());
        }

        /// <summary>
        /// A static counter shared by every test in the class, so each entry built by Entry gets a
        /// new HabitID.
        /// </summary>
        static int next;

        static CalendarModel Entry(string habit, string group, DateTime date, int status, int goal, int total)
        {
            return new CalendarModel { UserID = User.UserID, HabitID = ++next, HabitName = habit, GroupName = group, Date = date, Day = date.ToString("dddd"), Status = status, Goal = goal, Total = total };
        }

        /// <summary>
        /// Stores a completed habit as HabitPage's Save does, and flags the calendar for regeneration.
        /// </summary>
        internal static HabitModel StoreHabit(string name, string daysArray, DateTime? start = null, int frequencyID = 2, int goal = 1, int increment = 1, int metricID = 0)
        {
            // Start defaults to the app's current Monday, so the habit covers this week unless a
            // test passes an earlier or later date.
            HabitModel habit = App.Database.HabitAdd(new HabitModel
            {
                UserID = User.UserID,
                Name = name,
                ColourID = HabitsHelper.NextUnusedColour(),
                StartDate = start ?? ((App)Application.Current).GlobalCurrentMonday,
                FrequencyID = frequencyID,
                DaysArray = daysArray,
                GroupID = 7,
                Goal = goal,
                GoalIncrement = increment,
                MetricID = metricID,
                Complete = true
            });
            ((App)Application.Current).UpdateCalendar = true;
            // The returned model lets a test change it and write it back, as the end-date test
            // does.
            return habit;
        }

        /// <summary>
        /// Brings the first tab back in front (as after closing the habit page) and returns its view model.
        /// </summary>
        internal static HabitTodoViewModel ShowToday()
        {
            // Switching to another tab first makes the "7 Days" page appear again, so it reloads
            // with the newly stored habits.
            OpenTab("Friends");
            HabitTodoPage page = Assert.IsType<HabitTodoPage>(OpenTab("7 Days"));
            return (HabitTodoViewModel)page.BindingContext;
        }

        internal static List<HabitTodoDisplayModel> Day(HabitTodoViewModel vm, DateTime day)
        {
            // Only habit rows are taken; headers have DisplayType 1 and are skipped even though
            // they carry a date.
            return vm.HabitTodos.Where(n => n.DisplayType == 2 && n.Date == day).ToList();
        }

        /// <summary>
        /// Presses the header's image button that is bound to this command.
        /// </summary>
        static void Press(System.Windows.Input.ICommand command)
        {
            Page page = Visible();
            // Single fails if no image button, or more than one, is bound to the command, so each
            // command must sit on exactly one button.
            Click(All(page).OfType<ImageButton>().Single(b => b.Command == command));
        }

        internal static IEnumerable<Element> All(Element element)
        {
            // Walks the logical tree depth first, listing each element before its children and
            // starting with the element itself, so First picks the outermost match.
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));
        }

        static void ChangeWeekSettings(HabitTodoViewModel vm, bool showCompleted)
        {
            // The filter command opens the week settings page.
            Press(vm.OnFilterCommand);
            WeekSettingsPage settings = Assert.IsType<WeekSettingsPage>(Visible());
            Find<Switch>(settings, "SwitchCompletedHabits").IsToggled = showCompleted;
            Click(settings, "ButtonSave");
            // Saving must close the settings page and leave the list page on top.
            Assert.IsType<HabitTodoPage>(Visible());
        }

        /// <summary>
        /// The view that the list's template selector builds for a row.
        /// </summary>
        internal static View RowView(HabitTodoPage page, HabitTodoDisplayModel row)
        {
            CollectionView list = Find<CollectionView>(page, "CollectionViewHabitTodos");
            // The template selector chooses the row template from the row, here a header, habit or
            // first-habit card.
            View view = (View)((DataTemplateSelector)list.ItemTemplate).SelectTemplate(row, list).CreateContent();
            // The binding context lets the card's bindings show this row's values.
            view.BindingContext = row;
            // Setting the parent puts the card under the list in the logical tree, so lookups and
            // commands that walk up from the card can reach the page.
            view.Parent = list;
            return view;
        }
    }
}
