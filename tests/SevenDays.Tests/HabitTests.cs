/*
 * Xunit tests that drive the habit screens through AppHarness. They cover creating a habit from
 * the 7 Days tab's add button, the frequency and reminder sub-pages, category and metric upkeep
 * reached from the More tab, and the subscription gate on Manage Habits. Checks read the local
 * database, the pages' view models, and the reminders stored on the stub API server. Helpers find
 * controls by walking logical children and pick list items by their Name property through
 * reflection. The habit being edited is identified by reading HabitPage's non-public HabitID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SevenDays.Models;
using SevenDays.ViewModels;
using SevenDays.Views;
using Xamarin.Forms;
using Xunit;
using static SevenDays.Tests.AppHarness;

namespace SevenDays.Tests
{
    public class HabitTests
    {
        [Fact]
        public void NewHabitFromTheTodayTabIsSavedAndListedUnderItsCategory()
        {
            StartAsNewUser();
            HabitPage page = OpenNewHabit();
            // The padded name is stored trimmed, as the assertion on "Run" below shows.
            Find<Entry>(page, "EntryName").Text = " Run ";
            Click(page, "ButtonColour");
            Click(Visible(), "ButtonColour7");
            // A goal of 3 on Monday and Wednesday is stored as DaysArray "2,4" and summarised on
            // the habit page.
            SetFrequency(page, 3, "SwitchMonday", "SwitchWednesday");
            Assert.Equal("Mon, Wed (3 per day)", Find<Label>(page, "LabelFrequency").Text);
            Pick(page, "PickerGroups", "Health & Fitness");
            Pick(page, "PickerMetric", "Miles");
            Click(page, "ButtonSave");

            HabitModel habit = Assert.Single(App.Database.HabitList());
            Assert.Equal(("Run", 7, "2,4", 3, "Health & Fitness", "Miles"), (habit.Name, habit.ColourID, habit.DaysArray, habit.Goal,
                App.Database.GroupGetList().Single(g => g.GroupID == habit.GroupID).Name, App.Database.MetricGet(habit.MetricID).Name));
            // After saving, the visible page is the 7 Days tab, and its to-do list already
            // includes the new habit.
            Assert.Contains(((HabitTodoViewModel)Visible().BindingContext).HabitTodos, t => t.HabitName == "Run");
            // Manage Habits lists a category header row followed by its habits.
            Assert.Equal(new[] { "Health & Fitness", "Run" }, Rows(OpenManageHabits()));
        }

        /// <summary>
        /// The test proves the order of checks: each Click fails on the next rule only after the
        /// previous one is met.
        /// </summary>
        [Fact]
        public void SaveAsksForNameThenValidDatesThenFrequencyThenCategory()
        {
            StartAsNewUser();
            HabitPage page = OpenNewHabit();
            Click(page, "ButtonSave");
            Assert.Equal("Please enter a name for your habit.", LastDialog.Message);

            Find<Entry>(page, "EntryName").Text = "Read";
            Tap(page, "LabelNoEndDate");
            // An end date one day before the start date triggers the date check.
            Find<DatePicker>(page, "DatePickerEndDate").Date = Find<DatePicker>(page, "DatePickerStartDate").Date.AddDays(-1);
            Click(page, "ButtonSave");
            Assert.Equal("The habit cannot end before it has started.", LastDialog.Message);

            // Resetting the dates is enough to pass the date check, so the next failure is about
            // frequency.
            Tap(page, "LabelResetDates");
            Click(page, "ButtonSave");
            Assert.Equal("Please select how often you would like this habit to occur.", LastDialog.Message);

            SetFrequency(page, 1, "SwitchSunday");
            Click(page, "ButtonSave");
            Assert.Equal("Please assign your habit to a category.", LastDialog.Message);
            // HabitList does not include the unsaved page's record; HabitGet still finds that
            // record in the frequency test.
            Assert.Empty(App.Database.HabitList());
        }

        [Fact]
        public void FrequencyNeedsADayAndAnIncrementNoBiggerThanTheGoal()
        {
            StartAsNewUser();
            HabitPage page = OpenNewHabit();
            Tap(page, "LabelFrequency");
            Page frequency = Visible();
            Click(frequency, "ButtonSave");
            Assert.Equal("Please select which days you want to track your habit.", LastDialog.Message);

            Find<Switch>(frequency, "SwitchTuesday").IsToggled = true;
            // Goal picker indexes are goal minus one, so index 1 is a daily goal of 2; the
            // increment chosen here exceeds it.
            Find<Picker>(frequency, "PickerGoal").SelectedIndex = 1;
            Find<Picker>(frequency, "PickerIncrement").SelectedIndex = 2;
            Click(frequency, "ButtonSave");
            Assert.Equal("The default increment cannot be more than the daily goal.", LastDialog.Message);
            // The rejected frequency is not written to the habit's record.
            Assert.Null(App.Database.HabitGet(HabitIDOf(page)).DaysArray);
        }

        [Fact]
        public void EditingTheNameAndDeletingTheHabitChangeTheLists()
        {
            StartAsNewUser();
            CreateHabit("Run", "Hobbies");
            HabitsViewModel list = OpenManageHabits();

            list.ItemTapped.Execute(list.Habits.Single(h => h.Name == "Run"));
            Settle();
            HabitPage page = Assert.IsType<HabitPage>(Visible());
            Tap(page, "LabelReminders");
            // Adds a Monday reminder so that the rename below can be checked on the server copy.
            Find<Switch>(Visible(), "SwitchMonday").IsToggled = true;
            Click(Visible(), "ButtonSave");
            Find<Entry>(page, "EntryName").Text = "Walk";
            Click(page, "ButtonSave");
            Assert.Equal(new[] { "Hobbies", "Walk" }, Rows(list));
            // Renaming the habit also updates the habit name stored with its reminder on the
            // server.
            Assert.Equal("Walk", Assert.Single(ServerReminders(HabitIDOf(page))).HabitName);

            list.ItemTapped.Execute(list.Habits.Single(h => h.Name == "Walk"));
            Settle();
            // The answer is queued before the click because the delete confirmation is asked
            // during it.
            Answer("Delete");
            Click(Visible(), "ButtonDeleteHabit");
            Assert.Empty(list.Habits);
            Assert.Empty(App.Database.HabitList());
            // The deleted habit also leaves the 7 Days to-do list.
            Assert.DoesNotContain(((HabitTodoViewModel)OpenTab("7 Days").BindingContext).HabitTodos, t => t.HabitName == "Walk");
        }

        [Fact]
        public void AReminderOnTwoDaysReachesTheServerAndRemovingItRemovesItThere()
        {
            StartAsNewUser();
            HabitPage page = OpenNewHabit();
            Find<Entry>(page, "EntryName").Text = "Stretch";
            Tap(page, "LabelReminders");
            Page reminder = Visible();
            Find<Switch>(reminder, "SwitchMonday").IsToggled = true;
            Find<Switch>(reminder, "SwitchFriday").IsToggled = true;
            Find<TimePicker>(reminder, "TimePickerTime").Time = new TimeSpan(7, 30, 0);
            Click(reminder, "ButtonSave");

            // Reminder days and time are summarised on the habit page, with the time zero-padded.
            Assert.Equal("Mon, Fri at 07:30", Find<Label>(page, "LabelReminders").Text);
            int habitID = HabitIDOf(page);
            var onServer = Assert.Single(ServerReminders(habitID));
            // Reminders reach the server before the habit itself is saved. Monday and Friday are
            // stored as "2,6", and the time is split into hour and minute.
            Assert.Equal(("2,6", 7, 30, "Stretch"), (onServer.DaysArray, onServer.Hour, onServer.Minute, onServer.HabitName));

            Tap(page, "LabelReminders");
            var reminders = (HabitRemindersViewModel)Visible().BindingContext;
            Assert.Equal("Mon, Fri", Assert.Single(reminders.Reminders).Days);
            Click(Visible(), "ButtonNewReminder");
            reminder = Assert.IsType<HabitReminderPage>(Visible());
            Find<Switch>(reminder, "SwitchSunday").IsToggled = true;
            Click(reminder, "ButtonSave");
            Assert.Equal(new[] { "Mon, Fri", "Sun" }, reminders.Reminders.Select(r => r.Days));
            Assert.Equal(2, ServerReminders(habitID).Count);
            // Deleting index 1 before index 0 keeps the remaining index valid as the collection
            // shrinks.
            reminders.ItemTapped.Execute(reminders.Reminders[1]);
            Settle();
            Click(Visible(), "ButtonDeleteReminder");
            reminders.ItemTapped.Execute(reminders.Reminders[0]);
            Settle();
            Click(Visible(), "ButtonDeleteReminder");
            Assert.Empty(reminders.Reminders);
            Assert.Empty(ServerReminders(habitID));
            Assert.Empty(App.Database.HabitReminderList(habitID));
            // With no reminders left, the label returns to its prompt text.
            Assert.Equal("Tap to set up reminders", Find<Label>(page, "LabelReminders").Text);
        }

        [Fact]
        public void ReminderNeedsAHabitNameAPhoneNotificationAndADay()
        {
            StartAsNewUser();
            HabitPage page = OpenNewHabit();
            Tap(page, "LabelReminders");
            // A reminder can't be set up until the habit has a name; the dialog appears instead of
            // the reminder page.
            Assert.Equal("Please enter a name for your habit before setting up reminders.", LastDialog.Message);

            Find<Entry>(page, "EntryName").Text = "Stretch";
            Tap(page, "LabelReminders");
            Page reminder = Visible();
            Find<Switch>(reminder, "SwitchPhone").IsToggled = false;
            Click(reminder, "ButtonSave");
            Assert.Equal("Please select the type of reminder you would like.", LastDialog.Message);

            Find<Switch>(reminder, "SwitchPhone").IsToggled = true;
            Click(reminder, "ButtonSave");
            Assert.Equal("Please select which days you would like to receive your reminder.", LastDialog.Message);
            // None of the rejected saves stored anything on the server.
            Assert.Empty(ServerReminders(HabitIDOf(page)));

            // Closing the unsaved habit removes its reminders from the server.
            Find<Switch>(reminder, "SwitchMonday").IsToggled = true;
            Click(reminder, "ButtonSave");
            Assert.Single(ServerReminders(HabitIDOf(page)));
            int habitID = HabitIDOf(page);
            Click(page, "ButtonCircleClose");
            Assert.Empty(ServerReminders(habitID));
        }

        [Fact]
        public void CategoriesAreAddedRenamedAndDeletedButNotWhileInUse()
        {
            StartAsNewUser();
            HabitPage page = OpenNewHabit();
            Find<Entry>(page, "EntryName").Text = "Piano";
            SetFrequency(page, 1, "SwitchMonday");
            // Choosing this entry opens the category page; its empty-name check runs before
            // anything is added.
            Pick(page, "PickerGroups", "-- Add New Category --");
            Click(Visible(), "ButtonSave");
            Assert.Equal("Please enter a category name.", LastDialog.Message);
            Find<Entry>(Visible(), "EntryGroupName").Text = "Music";
            Click(Visible(), "ButtonSave");
            // The new category is selected on the habit's picker as soon as it is saved.
            Assert.Equal("Music", ((GroupModel)Find<Picker>(page, "PickerGroups").SelectedItem).Name);
            Click(page, "ButtonSave");

            Page groups = OpenFromMore("Categories");
            // The rename takes effect when the entry loses focus, which makes "Songs" the row name
            // looked up next.
            Rename(Row(groups, "CollectionViewGroups", "Music"), "Songs");
            Click(Descendant<Button>(Row(groups, "CollectionViewGroups", "Songs")));
            // The category is refused for deletion because the Piano habit still uses it.
            Assert.Equal("You cannot delete a category assigned to 1 or more habits or goals.", LastDialog.Message);
            Find<Entry>(groups, "EntryGroupName").Text = "Art";
            Click(groups, "ButtonSave");
            Click(Descendant<Button>(Row(groups, "CollectionViewGroups", "Art")));
            // Only these three names are compared, so the user's default categories don't affect
            // the result.
            Assert.Equal(new[] { "Songs" }, App.Database.GroupGetList().Select(g => g.Name).Where(n => n == "Art" || n == "Songs" || n == "Music"));

            Click(groups, "ButtonCircleClose");
            Assert.Equal(new[] { "Songs", "Piano" }, Rows(OpenManageHabits()));
        }

        [Fact]
        public void MetricsAreAddedRenamedAndDeletedButNotWhileInUse()
        {
            StartAsNewUser();
            Page metrics = OpenFromMore("Metrics");
            Click(metrics, "ButtonSave");
            Assert.Equal("Please enter a metric name.", LastDialog.Message);
            Find<Entry>(metrics, "EntryMetricName").Text = "Pages";
            Click(metrics, "ButtonSave");
            Rename(Row(metrics, "CollectionViewMetrics", "Pages"), "Chapters");
            // Chapters is used by no habit, so its delete goes through without a dialog check.
            Click(Descendant<Button>(Row(metrics, "CollectionViewMetrics", "Chapters")));
            Assert.DoesNotContain(App.Database.MetricList(), m => m.Name == "Chapters" || m.Name == "Pages");
            Click(metrics, "ButtonCircleClose");

            HabitPage page = OpenNewHabit();
            Pick(page, "PickerMetric", "-- Add New Metric --");
            Find<Entry>(Visible(), "EntryMetricName").Text = "Laps";
            Click(Visible(), "ButtonSave");
            // A metric added from the picker is selected on the habit straight away.
            Assert.Equal("Laps", ((MetricModel)Find<Picker>(page, "PickerMetric").SelectedItem).Name);
            Find<Entry>(page, "EntryName").Text = "Swim";
            SetFrequency(page, 1, "SwitchMonday");
            Pick(page, "PickerGroups", "Hobbies");
            Click(page, "ButtonSave");

            metrics = OpenFromMore("Metrics");
            Click(Descendant<Button>(Row(metrics, "CollectionViewMetrics", "Laps")));
            // Once a saved habit uses Laps, deleting it is refused and the metric stays.
            Assert.Equal("You cannot delete a metric assigned to 1 or more habits.", LastDialog.Message);
            Assert.Contains(App.Database.MetricList(), m => m.Name == "Laps");
        }

        [Fact]
        public void WithThreeHabitsAndNoSubscriptionManageHabitsAddOpensTheSubscriptionPage()
        {
            StartAsNewUser();
            CreateHabit("One", "Hobbies");
            CreateHabit("Two", "Hobbies");
            CreateHabit("Three", "Chores");

            Assert.IsType<SubscriptionPage>(AddFromManageHabits());
        }

        [Theory]
        [InlineData(2, null, typeof(HabitPage))]
        [InlineData(3, 10, typeof(HabitPage))]
        [InlineData(3, -1, typeof(SubscriptionPage))]
        public void ManageHabitsAddIsGatedOnlyFromThreeHabitsWithoutAValidSubscription(int habits, int? subscriptionDays, Type opens)
        {
            StartAsNewUser();
            for (int i = 0; i < habits; i++)
            {
                // Habits are added straight to the database, as saved habits with Complete true.
                App.Database.HabitAdd(new HabitModel { UserID = User.UserID, Name = "H" + i, Complete = true, GroupID = 2, StartDate = DateTime.Today });
            }
            UserModel user = User;
            // Null means no subscription, 10 means one expiring in ten days, and -1 means one that
            // expired a day ago.
            user.SubscriptionExpires = subscriptionDays == null ? (DateTime?)null : DateTime.Now.AddDays(subscriptionDays.Value);
            App.Database.UserUpdate(user);

            Assert.IsType(opens, AddFromManageHabits());
        }

        // Drives the to-do tab's "+" button; the first time, the habits guide opens on top and is closed.
        static HabitPage OpenNewHabit()
        {
            // The add button is the image button whose file source is the add icon.
            Click(Descendant<ImageButton>(OpenTab("7 Days"), b => (b.Source as FileImageSource)?.File == "icons8add96.png"));
            // Fails unless the page left after closing any guide is a HabitPage.
            return Assert.IsType<HabitPage>(CloseGuide());
        }

        // The first HabitPage opens the habits guide on top of it.
        static Page CloseGuide()
        {
            if (Visible() is GuideHabitsPage guide)
            {
                Click(guide, "ButtonCircleClose");
            }
            return Visible();
        }

        static void CreateHabit(string name, string category)
        {
            HabitPage page = OpenNewHabit();
            Find<Entry>(page, "EntryName").Text = name;
            SetFrequency(page, 1, "SwitchMonday");
            Pick(page, "PickerGroups", category);
            Click(page, "ButtonSave");
        }

        static void SetFrequency(HabitPage page, int goal, params string[] days)
        {
            Tap(page, "LabelFrequency");
            Page frequency = Visible();
            foreach (string day in days)
            {
                Find<Switch>(frequency, day).IsToggled = true;
            }
            // Picker indexes are zero-based, so goal 3 selects index 2.
            Find<Picker>(frequency, "PickerGoal").SelectedIndex = goal - 1;
            Click(frequency, "ButtonSave");
        }

        // As the picker's renderer does when an item is chosen.
        static void Pick(Page page, string pickerName, string itemName)
        {
            Picker picker = Find<Picker>(page, pickerName);
            // Sets SelectedIndex from the renderer side, using the item's position in the
            // ItemsSource list, so the page reacts as it does to a user's choice.
            picker.SetValueFromRenderer(Picker.SelectedIndexProperty, picker.ItemsSource.IndexOf(Named(picker.ItemsSource, itemName)));
            Settle();
        }

        static object Named(System.Collections.IEnumerable items, string name)
        {
            // Reads each item's public Name property through reflection. First throws if no item
            // has that name, and also if an item has no Name property.
            return items.Cast<object>().First(i => (string)i.GetType().GetProperty("Name").GetValue(i) == name);
        }

        static HabitsViewModel OpenManageHabits()
        {
            return Assert.IsType<HabitsViewModel>(Assert.IsType<HabitsPage>(OpenFromMore("Manage Habits")).BindingContext);
        }

        static Page AddFromManageHabits()
        {
            OpenManageHabits();
            ((IMenuItemController)Visible().ToolbarItems[0]).Activate();
            Settle();
            // Returns either HabitPage or SubscriptionPage, after closing the habits guide if one
            // opened.
            return CloseGuide();
        }

        static Page OpenFromMore(string label)
        {
            Tap(Descendant<Label>(OpenTab("More"), l => l.Text == label));
            return Visible();
        }

        static IEnumerable<string> Rows(HabitsViewModel list)
        {
            // A header row contributes its category name and a habit row its habit name; the
            // result is a list copied at the time of the call.
            return list.Habits.Select(h => h.DisplayType == 1 ? h.HeaderGroupName : h.Name).ToList();
        }

        static int HabitIDOf(HabitPage page)
        {
            // HabitID is not public on HabitPage, so it is read through reflection; this throws if
            // the property is absent.
            return (int)typeof(HabitPage).GetProperty("HabitID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page);
        }

        static List<ApiServer.HabitReminderModel> ServerReminders(int habitID)
        {
            ApiServer.Store store = ApiServer.ApiServerHost.LastStore;
            // The stub server's data is read under its store lock, and ToList copies the matches
            // before the lock is released.
            lock (store.Lock)
            {
                return store.Data.HabitReminders.Where(r => r.UserID == User.UserID && r.HabitID == habitID).ToList();
            }
        }

        // A row of a list as its item template builds it for the item with this name.
        static View Row(Page page, string listName, string itemName)
        {
            CollectionView list = Find<CollectionView>(page, listName);
            // Builds a fresh row from the item template and binds it to the named item. Parenting
            // it to the list places it under the page, as a real row would be.
            View row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = Named(list.ItemsSource, itemName);
            row.Parent = list;
            return row;
        }

        // Types a new name into the row's entry and leaves it, as the user does.
        static void Rename(View row, string name)
        {
            Entry entry = Descendant<Entry>(row);
            entry.Text = name;
            // Focusing and then unfocusing the entry raises the same events as the user leaving
            // it, which is what commits the rename.
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            Settle();
        }

        static T Descendant<T>(Element root, Func<T, bool> match = null) where T : Element
        {
            T found = All(root).OfType<T>().FirstOrDefault(e => match == null || match(e));
            // On failure, the message names the element type and the root that was searched.
            Assert.True(found != null, "No " + typeof(T).Name + " in " + root);
            return found;
        }

        static IEnumerable<Element> All(Element root)
        {
            // A lazy depth-first walk that yields the root before its logical children, so
            // Descendant's FirstOrDefault stops at the first match.
            yield return root;
            foreach (Element child in ((IElementController)root).LogicalChildren)
            {
                foreach (Element e in All(child))
                {
                    yield return e;
                }
            }
        }
    }
}
