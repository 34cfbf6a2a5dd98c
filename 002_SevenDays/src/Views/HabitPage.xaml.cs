/*
 * Edits one habit in a modal page, creating a draft database row first when opened with no habit
 * ID so every later step works against a stored record. LoadHabit copies the stored habit into the
 * controls, and most control handlers write their single field straight back to the database as it
 * changes. Save re-reads the row, checks it, marks it complete and pushes changed reminders to the
 * API. Frequency, colour, reminder, group and metric editing is handed to other modal pages, and
 * this page rebuilds itself when a "HabitPageRefresh" message arrives. The page's IsBusy flag
 * stops a second tap from starting another action while one is running.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using SevenDays.CustomElements;
using SevenDays.Helpers;
using SevenDays.Interfaces;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HabitPage : ContentPage
	{
        /// <summary>
        /// Zero on entry means a new habit; LoadHabit replaces it with the new row's ID, and every
        /// handler reads and writes the database through this value.
        /// </summary>
        private int HabitID { get; set; }
        /// <summary>
        /// Picker sources as returned by the helpers, including the extra entry with ID -100 that
        /// the selection handlers treat as "add new".
        /// </summary>
        private List<GroupModel> Groups { get; set; }
        private List<MetricModel> Metrics { get; set; }

        /// <summary>
        /// Set after the first LoadHabit, so a refresh on a page opened with ID 0 loads the saved
        /// draft instead of adding a second one.
        /// </summary>
        private bool _Loaded = false;
        /// <summary>
        /// Keeps the guide checks in OnAppearing to the first appearance of this page instance.
        /// </summary>
        private bool _Appeared = false;

		/// <summary>
		/// The default of zero opens the page for a new habit.
		/// </summary>
		public HabitPage (int habitID = 0)
		{
			InitializeComponent ();

            HabitID = habitID;

            DatePickerStartDate.Format = LanguageHelper.DateFormat();
            DatePickerEndDate.Format = LanguageHelper.DateFormat();

            LabelCol.Text = LanguageHelper.LngColour();

            // The Apple Health row is shown only on iOS.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                FrameAppleHealth.IsVisible = true;
            }

            // Runs in the constructor, so for a new habit the draft row is written to the database
            // as soon as the page is built.
            LoadHabit();

            // The handler reloads the habit and rebuilds both pickers, so changes made on other
            // pages show here when this message arrives.
            MessagingCenter.Subscribe<object, object>(this, "HabitPageRefresh", (sender, args) => {
                try
                {
                    LoadHabit();
                }
                catch (Exception ex)
                {
                    DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
                }
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // On later appearances, such as returning from a child modal, the guides are not
                // checked again.
                if (_Appeared == false)
                {
                    // Turns on notifications for the current user each time the page first
                    // appears.
                    DependencyService.Get<ITurnOnNotifications>().TurnOn(((App)App.Current).GlobalUser.UserID);

                    UserModel user = App.Database.UserGet();
                    HabitModel habit = App.Database.HabitGet(HabitID);

                    // The habits guide takes priority; the Apple Health guide is considered only
                    // once the habits guide has been seen, and only on iOS for a habit with Apple
                    // Health enabled.
                    if (user.SettingSeenGuideHabits == false)
                    {
                        // Loops runs from 20 down to 0, giving up to 21 checks about 100 ms apart,
                        // roughly two seconds in all; if the modal stack stays empty that long, no
                        // guide is shown and the flag stays unset, so it is tried again next time.
                        var loops = 20;

                        // We need to delay the popup as there is still a page pushing on screen.
                        var _navigation = Application.Current.MainPage.Navigation;
                        var lastPage = _navigation.ModalStack.LastOrDefault();
                        while (loops >= 0)
                        {
                            if (lastPage != null)
                            {
                                // The flag is saved before the guide is pushed, so the guide is
                                // not offered again even if pushing it fails.
                                user.SettingSeenGuideHabits = true;
                                App.Database.UserUpdate(user);
                                await Shell.Current.Navigation.PushModalAsync(new GuideHabitsPage());
                                break;
                            }
                            lastPage = _navigation.ModalStack.LastOrDefault();
                            await System.Threading.Tasks.Task.Delay(100);
                            loops--;
                        }
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.iOS && user.SettingSeenGuideAppleHealth == false && habit != null && habit.AppleHealth == true)
                    {
                        // Same wait as the habits guide above: up to 21 checks, 100 ms apart.
                        var loops = 20;

                        // We need to delay the popup as there is still a page pushing on screen.
                        var _navigation = Application.Current.MainPage.Navigation;
                        var lastPage = _navigation.ModalStack.LastOrDefault();
                        while (loops >= 0)
                        {
                            if (lastPage != null)
                            {
                                user.SettingSeenGuideAppleHealth = true;
                                App.Database.UserUpdate(user);
                                await Shell.Current.Navigation.PushModalAsync(new GuideAppleHealthPage());
                                break;
                            }
                            lastPage = _navigation.ModalStack.LastOrDefault();
                            await System.Threading.Tasks.Task.Delay(100);
                            loops--;
                        }
                    }

                    _Appeared = true;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        private void LoadHabit()
        {
            HabitModel habit = null;
            // A new draft gets defaults: the next unused colour, weekly frequency, goal 1, this
            // week's Monday as start date, group 1 and metric 0; the save and group handlers treat
            // group 1 as no category chosen yet.
            if (_Loaded == false && HabitID == 0)
            {
                habit = new HabitModel
                {
                    UserID = ((App)App.Current).GlobalUser.UserID,
                    ColourID = HabitsHelper.NextUnusedColour(),
                    FrequencyID = (int)SevenDaysConstants.FrequencyList.Weekly,
                    Goal = 1,
                    StartDate = ((App)App.Current).GlobalCurrentMonday,
                    GroupID = 1, // --
                    GoalIncrement = 1,
                    MetricID = 0
                };
                // The row returned from the add call supplies the ID used by every later read and
                // update.
                habit = App.Database.HabitAdd(habit);
                HabitID = habit.HabitID;
            }
            else
            {
                habit = App.Database.HabitGet(HabitID);
            }

            // A null habit leaves the controls as they were, but _Loaded is still set below.
            if (habit != null)
            {
                // A name that IsObjectFilled rejects is shown as an empty entry.
                if (habit.Name.IsObjectFilled() == true)
                {
                    EntryName.Text = habit.Name;
                }
                else
                {
                    EntryName.Text = "";
                }

                ButtonColour.BackgroundColor = Constants.ColourListColour(habit.ColourID);

                // Each summary label gets both its text and its style from SetLabel, so prompt
                // texts are styled differently from chosen values.
                SetLabel(LabelAppleHealth, AppleHealthText(habit));
                SetLabel(LabelFrequency, HabitsHelper.FrequencyText(habit));
                SetLabel(LabelReminders, RemindersText(habit));

                DatePickerStartDate.Date = habit.StartDate;
                // The pickers are rebuilt on each load so groups or metrics added on other pages
                // appear; setting the selection can raise the selection handlers, which write the
                // same value back.
                Groups = HabitsHelper.GroupsWithAddNewOption();
                PickerGroups.ItemsSource = Groups;
                PickerGroups.ItemDisplayBinding = new Binding("Name");
                var selectedGroup = Groups.Where(n => n.GroupID == habit.GroupID).FirstOrDefault();
                // If the stored group is not in the list, the first entry is selected instead.
                if (selectedGroup != null)
                {
                    PickerGroups.SelectedItem = selectedGroup;
                }
                else
                {
                    PickerGroups.SelectedIndex = 0;
                }

                // End Date
                var endDate = habit.EndDate;
                // A null EndDate shows the "no end date" label in place of the picker; SetEndDate
                // later reads the picker's visibility to decide what to store.
                if (endDate == null)
                {
                    DatePickerEndDate.IsVisible = false;
                    LabelNoEndDate.IsVisible = true;
                }
                else
                {
                    LabelNoEndDate.IsVisible = false;
                    DatePickerEndDate.IsVisible = true;
                    DatePickerEndDate.Date = endDate.Value;
                }

                // Metric
                Metrics = HabitsHelper.MetricsWithAddNewOption();
                PickerMetric.ItemsSource = Metrics;
                PickerMetric.ItemDisplayBinding = new Binding("Name");
                var selectedMetric = Metrics.Where(n => n.MetricID == habit.MetricID).FirstOrDefault();
                if (selectedMetric != null)
                {
                    PickerMetric.SelectedItem = selectedMetric;
                }
                else
                {
                    PickerMetric.SelectedIndex = 0;
                }
            }

            _Loaded = true;
        }

        /// <summary>
        /// The style is chosen from the text: anything beginning "tap to", in any case, gets the
        /// tap-to-select style, such as "Tap to set up reminders", while "Complete 10,000 steps."
        /// gets the primary style.
        /// </summary>
        private void SetLabel(Label label, string text)
        {
            label.Text = text;
            if (text.ToLower().StartsWith("tap to "))
            {
                label.Style = (Style)Application.Current.Resources["StyleLabelTapToSelect"];
            }
            else
            {
                label.Style = (Style)Application.Current.Resources["StylePrimaryLabel"];
            }

        }

        /// <summary>
        /// Health goals are checked in a fixed order, steps, then calories, then workout, and the
        /// first one that is set with a positive value wins; with none set, the tap prompt is
        /// returned.
        /// </summary>
        private string AppleHealthText(HabitModel habit)
        {
            if (habit.AppleHealth == true 
                && habit.HealthStepCount != null 
                && habit.HealthStepCount > 0)
            {
                // The value is cast to int and formatted with N0, so 10000 becomes "10,000" in a
                // culture that groups with commas.
                return "Complete " + ((int)habit.HealthStepCount).ToString("N0") + " steps.";
            }

            if (habit.AppleHealth == true
                && habit.HealthActiveEnergyBurned != null
                && habit.HealthActiveEnergyBurned > 0)
            {
                return "Burn " + ((int)habit.HealthActiveEnergyBurned).ToString("N0") + " calories.";
            }


            // A workout target needs both an activity type and a positive number of minutes.
            if (habit.AppleHealth == true
                && habit.HealthWorkout != null
                && habit.HealthWorkoutMinutes != null
                && habit.HealthWorkoutMinutes > 0)
            {
                // The display name is taken from the first workout type in the database list whose
                // type matches the habit's.
                var workout = App.Database.WorkoutActivityTypeList()
                    .Where(n => n.WorkoutActivityType == habit.HealthWorkout)
                    .FirstOrDefault();

                return workout.Name + " for " + habit.HealthWorkoutMinutes.ToString() + " minutes.";
            }

            return "Tap to setup Apple Health";
        }

        /// <summary>
        /// One reminder with filled Days and Time is described as "Days at Time"; one reminder
        /// without them gives "1 reminder"; a count above one gives, for example, "3 reminders";
        /// zero or less gives the tap prompt.
        /// </summary>
        private string RemindersText(HabitModel habit)
        {
            var habitReminders = App.Database.HabitReminderList(habit.HabitID);
            // The detailed text is used only when the reminder count is 1 and the database holds
            // exactly one reminder row for this habit.
            if (habit.Reminders == 1 && habitReminders != null && habitReminders.Count == 1)
            {
                var reminder = habitReminders[0];
                if (reminder.Days.IsObjectFilled() == true && reminder.Time.IsObjectFilled() == true)
                {
                    return reminder.Days + " at " + reminder.Time;
                }
                else
                {
                    return "1 reminder";
                }
            }
            else if (habit.Reminders == 1)
            {
                return "1 reminder";
            }
            else if (habit.Reminders > 1)
            {
                return habit.Reminders + " reminders";
            }

            return "Tap to set up reminders";
        }

        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // The check sits outside the try, so an early return here leaves the flag set by the
            // running action untouched.
            if (IsBusy == true) 
            { 
                return; 
            }
            try
            {
                IsBusy = true;

                HabitModel habit = App.Database.HabitGet(HabitID);

                List<HabitReminderModel> habitReminders = App.Database.HabitReminderList(HabitID);

                bool hasInternet = GeneralHelper.HasInternetAccess();
                // Internet is required only when the habit has reminders, since those are sent to
                // the API further down.
                if (hasInternet == false && habitReminders.Count() > 0)
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                if (string.IsNullOrWhiteSpace(EntryName.Text))
                {
                    await DisplayAlert("New Habit", "Please enter a name for your habit.", "Close");
                    return;
                }
                // The end date is compared only while its picker is visible; a habit without an
                // end date skips the check.
                if (DatePickerEndDate.IsVisible == true && DatePickerEndDate.Date < DatePickerStartDate.Date)
                {
                    await DisplayAlert("New Habit", "The habit cannot end before it has started.", "Close");
                    return;
                }
                // A null DaysArray means no frequency has been chosen on the frequency page yet.
                if (habit.DaysArray == null)
                {
                    await DisplayAlert("New Habit", "Please select how often you would like this habit to occur.", "Close");
                    return;
                }
                // Group 1 is the placeholder given to new drafts and restored when "add new" is
                // picked, so the user must choose a real category before saving.
                if (habit.GroupID == 1)
                {
                    await DisplayAlert("New Habit", "Please assign your habit to a category.", "Close");
                    return;
                }

                // Start date, group and metric are taken from the controls again here in case a
                // change event did not store them.
                habit.StartDate = DatePickerStartDate.Date;
                habit.GroupID = ((GroupModel)PickerGroups.SelectedItem).GroupID;
                habit.MetricID = ((MetricModel)PickerMetric.SelectedItem).MetricID;
                // The habit is marked complete and saved before HabitDeleteIncomplete is called,
                // so this row carries the flag when that call runs.
                habit.Complete = true;
                App.Database.HabitUpdate(habit);

                App.Database.HabitDeleteIncomplete();

                ((App)Application.Current).UpdateCalendar = true;
                App.Database.UpdateCalendarEntryBasics(habit);
                App.Database.DeleteIncompleteHabitEntries(habit.HabitID);

                // Both UpdateCalendarEntryBasics and UpdateHabitReminderBasics are given the saved
                // habit after the local updates and before any API call.
                App.Database.UpdateHabitReminderBasics(habit);

                // Only update API if a feature related to API has changed.
                habitReminders = habitReminders.Where(n => (n.HabitName != habit.Name || n.EndDate != habit.EndDate)).ToList();
                foreach (var habitReminder in habitReminders)
                {
                    await APIHelper.HabitReminderUpsert(habitReminder, habit);
                }

                MessagingCenter.Send<object, object>(this, "HabitsPageRefresh", null);
                await Shell.Current.Navigation.PopModalAsync();

                // The log call is made after the page has closed, and only when internet is
                // available.
                if (GeneralHelper.HasInternetAccess() == true)
                {
                    await GeneralHelper.Logs("1|"+habit.Name);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void ButtonColour_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy == true)
                {
                    return;
                }
                IsBusy = true;

                // Colour IDs of every other habit are passed to the colour page; two habits with
                // the same colour add the same ID twice.
                var habits = App.Database.HabitList().Where(n => n.HabitID != HabitID).ToList();

                var colourList = new List<int>();
                foreach (var habit in habits)
                {
                    colourList.Add(habit.ColourID);
                }

                await Shell.Current.Navigation.PushModalAsync(new ColourPage(colourList, HabitID));

                // The flag is cleared here and again in finally, so every path out of the method
                // resets it.
                IsBusy = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void LabelFrequency_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy == true)
                {
                    return;
                }
                IsBusy = true;

                await Shell.Current.Navigation.PushModalAsync(new FrequencyPage(HabitID));

                IsBusy = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void LabelReminders_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy == true)
                {
                    return;
                }
                IsBusy = true;

                // A name is required before reminders can be set up.
                if (string.IsNullOrWhiteSpace(EntryName.Text))
                {
                    await DisplayAlert("New Habit", "Please enter a name for your habit before setting up reminders.", "Close");
                    return;
                }

                HabitModel habit = App.Database.HabitGet(HabitID);
                
                if (habit == null) { return; } // Probably a race condition if we click on the label while the page is loading.

                // Notifications are turned on before either reminder page opens.
                DependencyService.Get<ITurnOnNotifications>().TurnOn(((App)App.Current).GlobalUser.UserID);

                // With existing reminders the list page opens; with none, the single reminder
                // editor opens directly with no reminder passed.
                if (habit.Reminders > 0)
                {
                    await Shell.Current.Navigation.PushModalAsync(new HabitRemindersPage(habit));
                }
                else
                {
                    await Shell.Current.Navigation.PushModalAsync(new HabitReminderPage(null, habit));
                }

                IsBusy = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs on every keystroke, saving the trimmed text as the habit name each time.
        /// </summary>
        private void EntryName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                HabitModel habit = App.Database.HabitGet(HabitID);
                if (habit == null) { return; }

                habit.Name = EntryName.Text.Trim();
                App.Database.HabitUpdate(habit);
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                // Each change also clears the page's busy flag.
                IsBusy = false;
            }
        }

        private void DatePickerStartDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                HabitModel habit = App.Database.HabitGet(HabitID);
                if (habit == null) { return; }

                habit.StartDate = DatePickerStartDate.Date;
                App.Database.HabitUpdate(habit);
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        /// <summary>
        /// Picking the entry with ID -100 resets the picker to its first entry, stores the
        /// placeholder group 1 and opens the groups page; any other choice is stored directly.
        /// </summary>
        private void PickerGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                HabitModel habit = App.Database.HabitGet(HabitID);
                if (habit == null) { return; }

                var selectedGroup = PickerGroups.SelectedItem as GroupModel;
                // Because group 1 is stored before GroupsPage opens, Save keeps asking for a
                // category until a real group is chosen.
                if (selectedGroup != null && selectedGroup.GroupID == -100)
                {
                    PickerGroups.SelectedIndex = 0;
                    habit.GroupID = 1;
                    App.Database.HabitUpdate(habit);
                    Shell.Current.Navigation.PushModalAsync(new GroupsPage(HabitID));
                }
                else if (selectedGroup != null)
                {
                    habit.GroupID = selectedGroup.GroupID;
                    App.Database.HabitUpdate(habit);
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        private async void ButtonDeleteHabit_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Internet is checked before confirmation because the habit's reminders are
                // deleted through the API before the local row is removed.
                if (GeneralHelper.HasInternetAccess() == false)
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }
                                
                var answer = await DisplayAlert("Are You Sure?", "Deleting a habit will delete the habit and all habit history.", "Delete", "Cancel");
                if (answer == true)
                {
                    // The busy check runs only after the user confirms, so the dialog itself can
                    // open while another action is running.
                    if (IsBusy == true)
                    {
                        return;
                    }
                    IsBusy = true;

                    // The habit is read before deletion so its name is still available for the log
                    // call at the end.
                    var habit = App.Database.HabitGet(HabitID);

                    await APIHelper.HabitRemindersDeleteAll(HabitID);
                    App.Database.HabitDelete(HabitID);

                    IsBusy = false;
                    
                    App.Database.HabitDeleteIncomplete();

                    ((App)Application.Current).UpdateCalendar = true;

                    MessagingCenter.Send<object, object>(this, "HabitsPageRefresh", null);
                    await Shell.Current.Navigation.PopModalAsync();

                    await GeneralHelper.Logs("3|" + habit.Name);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void DatePickerEndDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                HabitModel habit = App.Database.HabitGet(HabitID);
                if (habit == null) { return; }

                SetEndDate(habit);
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        /// <summary>
        /// The picker's visibility decides the stored value: visible stores the picked date, hidden
        /// stores null, and the habit is saved in both cases.
        /// </summary>
        private void SetEndDate(HabitModel habit)
        {
            if (DatePickerEndDate.IsVisible == true)
            {
                DatePickerEndDate.IsVisible = true;               
                habit.EndDate = DatePickerEndDate.Date;
            }
            else
            {
                DatePickerEndDate.IsVisible = false;
                habit.EndDate = null;
            }
            App.Database.HabitUpdate(habit);
        }

        /// <summary>
        /// Closing skips the busy check and saves nothing from the controls; it calls
        /// HabitDeleteIncomplete and closes the page.
        /// </summary>
        private async void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                HabitModel habit = App.Database.HabitGet(HabitID);
                App.Database.HabitDeleteIncomplete();

                // Remote reminders are deleted only for a habit that has not been saved as
                // complete, has at least one reminder and has internet access.
                if (habit != null && habit.Complete == false && habit.Reminders > 0 && GeneralHelper.HasInternetAccess() == true)
                {
                    await APIHelper.HabitRemindersDeleteAll(habit.HabitID);
                }

                ((App)Application.Current).UpdateCalendar = true;
                MessagingCenter.Send<object, object>(this, "HabitsPageRefresh", null);
                await Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void LabelResetDates_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy == true)
                {
                    return;
                }
                IsBusy = true;

                // The end date picker is hidden before the habit is read, so the screen shows "no
                // end date" even if the read returns no habit; SetEndDate then stores null because
                // the picker is hidden.
                DatePickerEndDate.IsVisible = false;
                LabelNoEndDate.IsVisible = true;

                HabitModel habit = App.Database.HabitGet(HabitID);
                if (habit == null)
                {
                    return;
                }

                SetEndDate(habit);
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void LabelNoEndDate_Tapped(object sender, EventArgs e)
        {
            LabelNoEndDate.IsVisible = false;
            DatePickerEndDate.IsVisible = true;
            // The shown date is stored at once, since confirming it unchanged raises no
            // DateSelected; Focus then opens the platform date dialog.
            DatePickerEndDate_DateSelected(DatePickerEndDate, null);
            DatePickerEndDate.Focus();
        }

        private void LabelSuggestions_Tapped(object sender, EventArgs e)
        {
            try
            {
                Shell.Current.Navigation.PushModalAsync(new HabitIdeasPage(HabitID));
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        /// <summary>
        /// Works like the group picker: the ID -100 entry resets the picker to its first entry,
        /// stores metric 0 and opens the metrics page, and any other choice is stored directly.
        /// </summary>
        private void PickerMetric_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                HabitModel habit = App.Database.HabitGet(HabitID);
                if (habit == null) { return; }

                var selectedMetric = PickerMetric.SelectedItem as MetricModel;
                if (selectedMetric != null && selectedMetric.MetricID == -100)
                {
                    PickerMetric.SelectedIndex = 0;
                    // Metric 0 is the value a new draft starts with.
                    habit.MetricID = 0;
                    App.Database.HabitUpdate(habit);
                    Shell.Current.Navigation.PushModalAsync(new MetricsPage(HabitID));
                }
                else if (selectedMetric != null)
                {
                    habit.MetricID = selectedMetric.MetricID;
                    App.Database.HabitUpdate(habit);
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        private void ButtonHelpMetric_Clicked(object sender, EventArgs e)
        {
            DisplayAlert("Metric Tracking", "When you update your habit you can record your metric. For example, if you set a weekly habit to weigh yourself, you can record your weight. You can then view your progress report.", "Close");
        }
    }
}
