/*
 * Xunit tests that drive the Goals tab through AppHarness the way a user would. Each test starts a
 * fresh user, presses the list's image buttons by the view-model command they are bound to, fills
 * in GoalPage, and then checks three things: the view model's flat Goals list, the local database,
 * and the stub API server's stored data. In that list, DisplayType 1 rows are month headers and
 * DisplayType 2 rows are goals, so Month slices it as a header followed by its goal rows. Row
 * builds a row view through the CollectionView's template selector, so its labels and buttons can
 * be checked directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.ViewModels;
using SevenDays.Views;
using Xamarin.Forms;
using Xunit;
using static SevenDays.Tests.AppHarness;

namespace SevenDays.Tests
{
    public class GoalTests
    {
        [Fact]
        public void WithNoGoalTheTabShowsTheCreateMyFirstGoalCard()
        {
            StartAsNewUser("Ann");
            GoalsPage list = (GoalsPage)OpenTab("Goals");

            // With no goals the list holds exactly one item, the greeting card, and no month
            // headers; Assert.Single fails if there are any more rows.
            View card = Row(list, Assert.Single(Model(list).Goals));
            Assert.Contains("Hello, Ann!", Texts(card));
            Click(All(card).OfType<Button>().Single(b => b.Text == "Create My First Goal"));
            // Guide pages may open on top of GoalPage after the click, and they must be closed
            // before GoalPage is the visible page.
            CloseGuides();
            Assert.IsType<GoalPage>(Visible());
        }

        [Fact]
        public void ACreatedGoalShowsUnderItsMonthWithTheHeadersPercentage()
        {
            GoalsPage list = NewUserOnGoals();
            // The colour and icon arguments are the ClassId values of the image buttons on the
            // colour and icon picker pages.
            CreateGoal(list, "Run a 10k", "March", "Health & Fitness", colour: "7", icon: "icons8runningskintype296.png");

            GoalModel goal = Assert.Single(App.Database.GoalList());
            // March maps to MonthID 3 and the year defaults to the current one. Complete is true
            // for a saved goal, while an unsaved draft stays false, as the empty-name test shows.
            Assert.Equal(("Run a 10k", 7, "icons8runningskintype296.png", 3, DateTime.Now.Year, "Health & Fitness", true),
                (goal.Name, goal.ColourID, goal.ImageUrl, goal.MonthID, goal.Year, goal.GroupName, goal.Complete));
            // The default reminder, one month before due, reaches the server.
            Assert.Contains(ApiServer.ApiServerHost.LastStore.Data.GoalReminders, r => r.UserID == User.UserID && r.GoalID == goal.GoalID && r.ReminderID == 3);
            // Every month of the year gets a header, even when only one goal exists.
            Assert.Equal(12, Model(list).Goals.Count(n => n.DisplayType == 1));
            List<GoalsDisplayModel> march = Month(list, "March");
            Assert.Equal("Run a 10k", Assert.Single(march.Skip(1)).Name);
            // Index 0 of a month slice is its header, whose label shows completed over counted
            // goals, so "0 / 1" here. Index 1 is the new goal, whose row shows its short month and
            // year.
            Assert.Contains("0 / 1", Texts(Row(list, march[0])));
            Assert.Contains("Mar " + DateTime.Now.Year, Texts(Row(list, march[1])));
        }

        [Fact]
        public void SwipingRightCopiesTheGoal()
        {
            GoalsPage list = NewUserOnGoals();
            CreateGoal(list, "Read 5 books", "April", "Education");

            View row = Row(list, Month(list, "April")[1]);
            SwipeGestureRecognizer swipe = row.GestureRecognizers.OfType<SwipeGestureRecognizer>().Single(s => s.Direction == SwipeDirection.Right);
            // Raises the recognizer's Swiped event directly, as the platform would after a right
            // swipe on the row.
            swipe.SendSwiped(row, SwipeDirection.Right);
            Settle();
            GoalPage copy = Assert.IsType<GoalPage>(Visible());
            Assert.Equal("Goal (New Copy)", Find<Label>(copy, "LabelTitle").Text);
            Assert.Equal("Read 5 books", Find<Entry>(copy, "EntryName").Text);
            Click(copy, "ButtonSave");

            List<GoalsDisplayModel> april = Month(list, "April");
            Assert.Equal(new[] { "Read 5 books", "Read 5 books" }, april.Skip(1).Select(n => n.Name));
            Assert.Equal("0 / 2", april[0].HeaderCompleteLabel);
            // Two distinct GoalIDs show the copy was saved as a new record rather than overwriting
            // the original.
            Assert.Equal(2, App.Database.GoalList().Select(n => n.GoalID).Distinct().Count());
        }

        [Fact]
        public void SettingAGoalCompleteChangesTheHeadersPercentage()
        {
            GoalsPage list = NewUserOnGoals();
            CreateGoal(list, "Save 500", "May", "Finance");
            CreateGoal(list, "Paint the shed", "May", "Home Life");

            GoalPage page = OpenGoal(list, "Paint the shed");
            TapStatus(page, "Complete");
            Click(page, "ButtonSave");

            GoalsDisplayModel may = Month(list, "May")[0];
            // One of the month's two goals is complete, so the header shows 1 / 2 and 0.5, and its
            // progress bar carries the same value.
            Assert.Equal(("1 / 2", 0.5), (may.HeaderCompleteLabel, may.HeaderCompletePercentage));
            Assert.Equal(0.5, All(Row(list, may)).OfType<ProgressBar>().Single().Progress);
            Assert.Equal("Complete", Month(list, "May").Single(n => n.Name == "Paint the shed").StatusLabel);
            // Both goals fall in the current year, so the year total is also 1 of 2.
            Assert.Equal("Year 50%", Model(list).YearComplete);
        }

        [Fact]
        public void DeletingAGoalRemovesIt()
        {
            GoalsPage list = NewUserOnGoals();
            CreateGoal(list, "Learn Spanish", "June", "Education");

            GoalPage page = OpenGoal(list, "Learn Spanish");
            // The answer is queued before the click because the confirmation dialog is raised
            // during ButtonDelete's handler.
            Answer("Delete");
            Click(page, "ButtonDelete");

            Assert.Equal("Are You Sure?", LastDialog.Title);
            Assert.IsType<GoalsPage>(Visible());
            // Only June's header remains, and its counts drop to zero.
            Assert.Equal("0 / 0", Assert.Single(Month(list, "June")).HeaderCompleteLabel);
            Assert.Empty(App.Database.GoalList());
            Assert.Contains(ApiServer.ApiServerHost.LastStore.Data.Logs, l => l.UserID == User.UserID && l.ActionID == 21 && l.Notes == "Learn Spanish");
        }

        [Fact]
        public void SwitchingTheYearShowsThatYearsGoals()
        {
            GoalsPage list = NewUserOnGoals();
            int year = DateTime.Now.Year;
            CreateGoal(list, "Visit Rome", "July", "Hobbies");
            GoalPage page = OpenGoal(list, "Visit Rome");
            // Moving the goal to next year takes it out of this year's July, which leaves just the
            // header.
            Find<Picker>(page, "PickerYear").SelectedItem = year + 1;
            Click(page, "ButtonSave");
            Assert.Single(Month(list, "July"));

            Press(list, Model(list).NextYearTappedCommand);
            Assert.Equal((year + 1) + " Goals", list.Title);
            Assert.Equal("Visit Rome", Month(list, "July")[1].Name);
            Assert.Equal((year + 1).ToString(), Month(list, "July")[0].HeaderYearLabel);

            Press(list, Model(list).CurrentYearTappedCommand);
            Assert.Equal(year + " Goals", list.Title);
            // Back on the current year, the list has only the 12 month headers and no goal rows.
            Assert.Equal(12, Model(list).Goals.Count);
        }

        [Fact]
        public void HidingCompletedGoalsChangesTheList()
        {
            GoalsPage list = NewUserOnGoals();
            CreateGoal(list, "Climb a hill", "August", "Health & Fitness");
            GoalPage page = OpenGoal(list, "Climb a hill");
            TapStatus(page, "Complete");
            Click(page, "ButtonSave");
            Assert.Equal(2, Month(list, "August").Count);

            Press(list, Model(list).OnFilterCommand);
            GoalsSettingsPage settings = Assert.IsType<GoalsSettingsPage>(Visible());
            Find<Switch>(settings, "SwitchCompletedGoals").IsToggled = false;
            Click(settings, "ButtonSave");

            Assert.False(User.SettingGoalsPageShowCompletedGoals);
            List<GoalsDisplayModel> august = Month(list, "August");
            // The completed goal is hidden, so August keeps only its header, yet the header still
            // counts the goal: 1 / 1 and 1.
            Assert.Equal(("1 / 1", 1), (Assert.Single(august).HeaderCompleteLabel, august[0].HeaderCompletePercentage));
        }

        [Fact]
        public void SavingWithAnEmptyNameShowsThePagesAlertAndAddNewCategoryIsTheGoalsCategory()
        {
            GoalsPage list = NewUserOnGoals();
            Press(list, Model(list).OnNewGoalCommand);
            CloseGuides();
            GoalPage page = (GoalPage)Visible();
            PickCategory(page, "Finance");
            Click(page, "ButtonSave");

            Assert.Equal(("New Goal", "Please enter a name for your goal."), (LastDialog.Title, LastDialog.Message));
            Assert.Same(page, Visible());
            // Opening a new goal already stores a record; the failed save leaves it there with
            // Complete false.
            Assert.False(Assert.Single(App.Database.GoalList()).Complete);

            // Choosing this entry opens the category page on top of GoalPage; saving there selects
            // the new category on the goal's picker.
            PickCategory(page, "-- Add New Category --");
            Settle();
            Find<Entry>(Visible(), "EntryGroupName").Text = "Chess";
            Click(Visible(), "ButtonSave");
            Assert.Equal("Chess", ((GroupModel)Find<Picker>(page, "PickerGroups").SelectedItem).Name);
            Click(page, "ButtonCircleClose");
            // Closing the page without saving removes the draft record.
            Assert.Empty(App.Database.GoalList());
        }

        [Fact]
        public void MovingAGoalToAnotherMonthPatchesTheListAsAFullReloadWould()
        {
            GoalsPage list = NewUserOnGoals();
            CreateGoal(list, "Bake bread", "February", "Home Life");
            CreateGoal(list, "Swim a mile", "September", "Health & Fitness");
            Press(list, Model(list).OnFilterCommand);
            // With category then name sorting, September lists Health & Fitness before Home Life,
            // which is why the moved goal comes second.
            Find<Picker>(Visible(), "PickerGoalSort").SelectedIndex = 1; // Category A-Z, then Goal A-Z
            Click(Visible(), "ButtonSave");

            GoalPage page = OpenGoal(list, "Bake bread");
            // Month indexes are zero-based, so 8 is September.
            Find<Picker>(page, "PickerMonth").SelectedIndex = 8;
            Click(page, "ButtonSave");

            List<GoalsDisplayModel> patched = Model(list).Goals.ToList();
            Assert.Equal(new[] { "Swim a mile", "Bake bread" }, Month(list, "September").Skip(1).Select(n => n.Name));
            Assert.Single(Month(list, "February"));
            // A full reload must give the same header counts and row order as the in-place update,
            // compared row by row.
            Pull(list);
            Assert.Equal(Model(list).Goals.Select(n => (n.DisplayType, n.GoalID, n.HeaderCompleteLabel)),
                patched.Select(n => (n.DisplayType, n.GoalID, n.HeaderCompleteLabel)));
        }

        // Rules of GoalsHelper.GroupGoals: a header per month of the year; Holiday leaves the total;
        // other years are left out; the sort setting orders a month's goals (no date = month end);
        // hidden completed goals still count in the header.
        [Theory]
        [InlineData(0, true, "A1 B2 C3 D4 E5")]
        [InlineData(1, true, "C3 A1 D4 E5 B2")]
        [InlineData(2, true, "B2 A1 C3 D4 E5")]
        [InlineData(0, false, "A1 D4")]
        public void GroupGoalsListsAMonthsGoalsInTheChosenOrder(int sort, bool showCompleted, string expected)
        {
            // GroupGoals is called directly here. The only thing read from the stored user is the
            // sort setting.
            StartAsNewUser();
            UserModel user = User;
            user.SettingGoalsPageSort = sort;
            App.Database.UserUpdate(user);
            // Builds a May goal. A day above 0 sets SpecificDate to May 1 plus that many days, so
            // G("A1", …, 20) is due May 21 and G("B2", …, 2) is due May 3.
            GoalModel G(string name, string group, int status, int day = 0, int year = 2030)
            {
                DateTime month = new DateTime(year, 5, 1);
                return new GoalModel { Name = name, GroupName = group, MonthID = 5, Year = year, Month = month, SpecificDate = day > 0 ? month.AddDays(day) : null, Status = status };
            }
            // F6 belongs to 2031, so it appears in none of the expected lists.
            List<GoalModel> goals = new List<GoalModel>
            {
                G("A1", "Family", 0, 20), G("B2", "Hobbies", 1, 2), G("C3", "Business", 2), G("D4", "Family", 0), G("E5", "Family", 3), G("F6", "Family", 1, 0, 2031)
            };

            List<GoalsDisplayModel> rows = GoalsHelper.GroupGoals(goals, 2030, showCompleted);

            Assert.Equal(CalendarHelper.MonthsOfYear().Select(m => m.Month), rows.Where(n => n.DisplayType == 1).Select(n => n.HeaderGroupName));
            GoalsDisplayModel header = rows.Single(n => n.HeaderGroupName == "May");
            // Of the five 2030 goals, one leaves the total and one counts complete, which gives 1
            // / 4 and 0.25 for every sort and in both show settings.
            Assert.Equal(("1 / 4", 0.25), (header.HeaderCompleteLabel, header.HeaderCompletePercentage));
            // Sort 0 orders goals by name. Sort 1 orders by category, then by name (Business,
            // Family, Hobbies). Sort 2 orders by date, with B2 (May 3) before A1 (May 21) and the
            // undated goals at month end. With completed goals hidden, only A1 and D4 remain.
            Assert.Equal(expected, string.Join(" ", rows.Where(n => n.DisplayType == 2).Select(n => n.Name)));
        }

        // The year's percentage: "Completion % - Full Year" counts every goal of the year; off,
        // only months up to this one count and Holiday goals leave the total.
        [Fact]
        public void TheYearPercentageFollowsTheFullYearSetting()
        {
            GoalsPage list = NewUserOnGoals();
            int year = DateTime.Now.Year;
            List<int[]> goals = new List<int[]> { new[] { 1, 1 }, new[] { 1, 0 }, new[] { 1, 3 } };
            // In December the month-12 goal would not lie in a later month, so it is added only
            // before December.
            if (DateTime.Now.Month < 12)
            {
                goals.Add(new[] { 12, 0 });
            }
            foreach (int[] g in goals)
            {
                // Goals are written straight to the database with Complete true, like saved goals,
                // so the list must be reloaded before checking.
                App.Database.GoalAdd(new GoalModel { UserID = User.UserID, Name = "G", ImageUrl = "icons8mission96.png", GroupID = 2, MonthID = g[0], Year = year, Month = new DateTime(year, g[0], 1), Status = g[1], Complete = true });
            }
            Pull(list);
            // Full year counts every goal, the Holiday one included, and only one goal is
            // complete. With four goals the result is 100 / 4 = 25%. In December there are three
            // goals, and integer division gives 33%.
            Assert.Equal("Year " + 100 / goals.Count + "%", Model(list).YearComplete);

            Press(list, Model(list).OnFilterCommand);
            Find<Switch>(Visible(), "SwitchCompleteFullYear").IsToggled = false;
            Click(Visible(), "ButtonSave");
            // With Full Year off, only January's goals count and the status-3 goal leaves the
            // total, which leaves one complete of two: 50% and 0.5.
            Assert.Equal(("Year 50%", 0.5), (Model(list).YearComplete, Model(list).YearCompleteValue));
        }

        static GoalsPage NewUserOnGoals()
        {
            StartAsNewUser();
            return (GoalsPage)OpenTab("Goals");
        }

        static GoalsViewModel Model(GoalsPage page)
        {
            return (GoalsViewModel)page.BindingContext;
        }

        // Creates a goal with the "+" button and GoalPage, as a user does.
        static void CreateGoal(GoalsPage list, string name, string month, string category, string colour = null, string icon = null)
        {
            Press(list, Model(list).OnNewGoalCommand);
            CloseGuides();
            GoalPage page = (GoalPage)Visible();
            Find<Entry>(page, "EntryName").Text = name;
            Picker months = Find<Picker>(page, "PickerMonth");
            // Selects the MonthModel whose Month text matches; Single throws if no month, or more
            // than one, has that name.
            months.SelectedItem = ((List<MonthModel>)months.ItemsSource).Single(m => m.Month == month);
            PickCategory(page, category);
            if (colour != null)
            {
                Click(page, "ButtonColour");
                Click(All(Visible()).OfType<ImageButton>().Single(b => b.ClassId == colour));
            }
            if (icon != null)
            {
                Tap(page, "ImageGoal");
                Click(All(Visible()).OfType<ImageButton>().Single(b => b.ClassId == icon));
            }
            Click(page, "ButtonSave");
            CloseGuides();
            Assert.Same(list, Visible());
        }

        static void PickCategory(GoalPage page, string category)
        {
            Picker groups = Find<Picker>(page, "PickerGroups");
            // Requires the category name to appear exactly once in the picker's GroupModel list.
            groups.SelectedItem = ((List<GroupModel>)groups.ItemsSource).Single(g => g.Name == category);
        }

        // Taps the goal's row, as a user opens a goal.
        static GoalPage OpenGoal(GoalsPage list, string name)
        {
            // The goal name must be unique across the whole list, because Single is used.
            Tap(Row(list, Model(list).Goals.Single(n => n.Name == name)));
            return Assert.IsType<GoalPage>(Visible());
        }

        static void CloseGuides()
        {
            // Both guides can stack, so the loop closes pages until neither kind is on top.
            while (Visible() is GuideGoalsPage || Visible() is GuideGoalSwipeRightPage)
            {
                Click(Visible(), "ButtonCircleClose");
            }
        }

        // A month's header row followed by its goal rows.
        static List<GoalsDisplayModel> Month(GoalsPage list, string month)
        {
            // Skips to the row whose HeaderGroupName is the month. Its Take(1) is that header, and
            // the goal rows that follow are taken up to the next non-goal row. If no such header
            // exists, the result is an empty list.
            IEnumerable<GoalsDisplayModel> rows = Model(list).Goals.SkipWhile(n => n.HeaderGroupName != month);
            return rows.Take(1).Concat(rows.Skip(1).TakeWhile(n => n.DisplayType == 2)).ToList();
        }

        // The row the list shows for an item: the selector's template, bound to the item.
        static View Row(GoalsPage list, GoalsDisplayModel item)
        {
            CollectionView goals = Find<CollectionView>(list, "CollectionViewGoals");
            // Asks the selector for the template that suits this item, so headers, goals and the
            // greeting card each get their own layout. The row is not added to the list.
            View row = (View)((DataTemplateSelector)goals.ItemTemplate).SelectTemplate(item, goals).CreateContent();
            row.BindingContext = item;
            return row;
        }

        // Clicks the header's image button bound to this command.
        static void Press(Page page, ICommand command)
        {
            // Matches by command instance, so exactly one image button on the page must be bound
            // to it.
            Click(All(page).OfType<ImageButton>().Single(b => b.Command == command));
        }

        // Pulls the list down to refresh it.
        static void Pull(GoalsPage list)
        {
            ((IVisualElementController)All(list).OfType<RefreshView>().Single()).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
            // Setting IsRefreshing from the renderer side is how a pull starts the RefreshView's
            // refresh, as on a device.
            Settle();
        }

        // Taps a status line of GoalPage (its label and tick share a row with the tap area).
        static void TapStatus(GoalPage page, string status)
        {
            Label label = All(page).OfType<Label>().Single(l => l.Text == status);
            // The tap area is the BoxView in the label's Grid row; this relies on the label's
            // parent being that Grid.
            Tap(((Grid)label.Parent).Children.OfType<BoxView>().Single(b => Grid.GetRow(b) == Grid.GetRow(label)));
        }

        static List<string> Texts(Element element)
        {
            return All(element).OfType<Label>().Select(l => l.Text).ToList();
        }

        static IEnumerable<Element> All(Element element)
        {
            // Walks logical children depth-first with the root first, so OfType filters see every
            // element of the page or row.
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));
        }
    }
}
