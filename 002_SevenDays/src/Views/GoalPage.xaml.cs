/*
 * Edits a single goal record in the local database through a modal form, creating a draft row
 * first when the page opens for a new goal or a copy. LoadGoal fills the form from the stored row,
 * and most controls then write back to that row straight away: date pickers through
 * UpdateGoalDates, status images through the tap handlers, and name, notes, category and reminder
 * through SaveGoalLocal before another modal page opens. The _Loaded flag gates date writes, so
 * filling the pickers during a load does not save them back. A "GoalPageRefresh" message reloads
 * the form after a child page returns. Saving validates the form, marks the row Complete, sends
 * the reminder to the API and closes the page.
 */
using SevenDays.CustomElements;
using SevenDays.Enums;
using SevenDays.Helpers;
using SevenDays.Interfaces;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class GoalPage : ContentPage
    {
        /// <summary>
        /// Row being edited; stays 0 only until the first LoadGoal, which replaces it with the id
        /// of a newly added draft row when the page opens for a new goal or a copy.
        /// </summary>
        int GoalID;
        /// <summary>
        /// Id of the goal whose values seed a new draft; only read when GoalID is 0 on the first
        /// load.
        /// </summary>
        int CopyGoalID;
        List<MonthModel> MonthsOfYear;
        /// <summary>
        /// Holds every year from StartYear to 3000, so a year's picker index is the year minus
        /// StartYear (2025 sits at index 25).
        /// </summary>
        List<int> Years = new List<int>();
        /// <summary>
        /// Index 0 is the "End of the month" entry and index n is day n, so a picker index equals
        /// the day number it shows.
        /// </summary>
        List<string> Days = new List<string>();
        List<GroupModel> Groups;
        /// <summary>
        /// DayID 0 is "No reminder"; any DayID above 0 needs internet access before Save accepts
        /// it.
        /// </summary>
        List<DayModel> Reminders = new List<DayModel>();
        int StartYear = 2000;
        /// <summary>
        /// False while the pickers are being filled, so PickerDate_SelectedIndexChanged does not
        /// write partial picker values back to the database; set to true at the end of each
        /// LoadGoal.
        /// </summary>
        bool _Loaded = false;

        public GoalPage(int goalID = 0, int copyGoalID = 0)
        {
            InitializeComponent();

            GoalID = goalID;
            CopyGoalID = copyGoalID;
            LabelColour.Text = LanguageHelper.LngColour(true);

            MonthsOfYear = CalendarHelper.MonthsOfYear();
            PickerMonth.ItemsSource = MonthsOfYear;
            PickerMonth.ItemDisplayBinding = new Binding("Month");

            // 1001 entries, 2000 to 3000 inclusive.
            for (int i = StartYear; i <= 3000; i++)
            {
                Years.Add(i);
            }
            PickerYear.ItemsSource = Years;

            Days.Add("End of the month");
            for (int i = 1; i <= 31; i++)
            {
                Days.Add(i.ToString());
            }
            PickerDay.ItemsSource = Days;

            Reminders.Add(new DayModel() { DayID = 1, Day = "3 months before due" });
            Reminders.Add(new DayModel() { DayID = 2, Day = "2 months before due" });
            Reminders.Add(new DayModel() { DayID = 3, Day = "1 month before due" });
            Reminders.Add(new DayModel() { DayID = 4, Day = "3 weeks before due" });
            Reminders.Add(new DayModel() { DayID = 5, Day = "2 weeks before due" });
            Reminders.Add(new DayModel() { DayID = 6, Day = "1 week before due" });
            Reminders.Add(new DayModel() { DayID = 7, Day = "6 days before due" });
            Reminders.Add(new DayModel() { DayID = 8, Day = "5 days before due" });
            Reminders.Add(new DayModel() { DayID = 9, Day = "4 days before due" });
            Reminders.Add(new DayModel() { DayID = 10, Day = "3 days before due" });
            Reminders.Add(new DayModel() { DayID = 11, Day = "2 days before due" });
            Reminders.Add(new DayModel() { DayID = 12, Day = "1 day before due" });
            Reminders.Add(new DayModel() { DayID = 13, Day = "When due" });
            Reminders.Add(new DayModel() { DayID = 0, Day = "No reminder" });
            PickerReminders.ItemsSource = Reminders;
            PickerReminders.ItemDisplayBinding = new Binding("Day");

            // Runs with _Loaded still false, so it may add a draft row and then fills every
            // control from the stored goal.
            LoadGoal();

            // Child pages opened from here (colour, icon, groups) can send this message so the
            // form shows what they changed; errors are shown in an alert rather than thrown from
            // the callback.
            MessagingCenter.Subscribe<object, object>(this, "GoalPageRefresh", (sender, args) => {
                try
                {
                    LoadGoal();
                }
                catch (Exception ex)
                {
                    DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
                }
            });
        }

        /// <summary>
        /// Enables notifications for the current user, then shows the goals guide at most once, but
        /// only after a modal page is found on the stack.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                DependencyService.Get<ITurnOnNotifications>().TurnOn(((App)Application.Current).GlobalUser.UserID);

                UserModel user = App.Database.UserGet();

                if (!user.SettingSeenGuideGoals)
                {
                    // The loop runs 21 times (20 down to 0) with a 100 ms wait each, so it waits
                    // about two seconds for a modal page before giving up.
                    int loops = 20;
                    var _navigation = Application.Current.MainPage.Navigation;
                    var lastPage = _navigation.ModalStack.LastOrDefault();

                    while (loops >= 0)
                    {
                        if (lastPage != null)
                        {
                            // The seen flag is saved before the guide is pushed; if no modal page
                            // appears in time the flag stays false and the next OnAppearing tries
                            // again.
                            user.SettingSeenGuideGoals = true;
                            App.Database.UserUpdate(user);

                            await Shell.Current.Navigation.PushModalAsync(new GuideGoalsPage());
                            return;
                        }
                        else
                        {
                            lastPage = _navigation.ModalStack.LastOrDefault();
                            await System.Threading.Tasks.Task.Delay(100);
                            loops--;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        #region Standard Methods

        /// <summary>
        /// Picks one of three paths: on the first load with no ids it adds a new draft goal; on the
        /// first load with only a copy id it adds a draft copied from that goal; otherwise it just
        /// reads GoalID. In every path the stored row is then shown in the form.
        /// </summary>
        void LoadGoal()
        {
            GoalModel goal;

            if (!_Loaded && GoalID == 0 && CopyGoalID == 0)
            {
                // Draft defaults: the first colour GoalsHelper reports as unused, group 1, the
                // default icon, the current month and year with no specific day, Pending status
                // and reminder 3 ("1 month before due").
                goal = new GoalModel()
                {
                    UserID = ((App)Application.Current).GlobalUser.UserID,
                    ColourID = GoalsHelper.NextUnusedColour(),
                    GroupID = 1,
                    ImageUrl = "icons8mission96.png",
                    Year = DateTime.Now.Year,
                    MonthID = DateTime.Now.Month,
                    Status = (int)GoalStatusEnum.Pending,
                    Month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1),
                    Complete = false,
                    ReminderID = 3
                };
                // From here on GoalID is the new row, so later reloads take the plain read path.
                GoalID = App.Database.GoalAdd(goal).GoalID;
            }
            else if (!_Loaded && GoalID == 0 && CopyGoalID > 0)
            {
                LabelTitle.Text = "Goal (New Copy)";
                var copyGoal = App.Database.GoalGet(CopyGoalID);

                // Copies name, colour, group, icon, dates and reminder, but not notes,
                // SpecificDate or status; the copy always starts Pending and not Complete.
                goal = new GoalModel()
                {
                    Name = copyGoal.Name,
                    UserID = ((App)Application.Current).GlobalUser.UserID,
                    ColourID = copyGoal.ColourID,
                    GroupID = copyGoal.GroupID,
                    ImageUrl = copyGoal.ImageUrl,
                    Year = copyGoal.Year,
                    MonthID = copyGoal.MonthID,
                    Status = (int)GoalStatusEnum.Pending,
                    Month = copyGoal.Month,
                    Complete = false,
                    ReminderID = copyGoal.ReminderID
                };
                GoalID = App.Database.GoalAdd(goal).GoalID;
            }

            // If no row is found the form keeps its current values, but _Loaded is still set to
            // true below.
            goal = App.Database.GoalGet(GoalID);
            if (goal != null)
            {
                if (!string.IsNullOrWhiteSpace(goal.Name))
                {
                    EntryName.Text = goal.Name;
                }
                else
                {
                    EntryName.Text = "";
                }

                PickerMonth.SelectedItem = MonthsOfYear.Where(n => n.MonthID == goal.MonthID).FirstOrDefault();
                // Maps the year to its list position, e.g. 2031 - 2000 = index 31.
                PickerYear.SelectedIndex = goal.Year - StartYear;
                if (goal.SpecificDate != null)
                {
                    // The day number is also its index, e.g. the 15th selects index 15, which
                    // shows "15"; with no specific date index 0 shows "End of the month".
                    PickerDay.SelectedIndex = goal.SpecificDate.Value.Day;
                }
                else
                {
                    PickerDay.SelectedIndex = 0;
                }

                ButtonColour.BackgroundColor = Constants.ColourListColour(goal.ColourID);

                // The group list is rebuilt on each load, so a category added in GroupsPage
                // appears after the refresh message.
                Groups = HabitsHelper.GroupsWithAddNewOption();
                PickerGroups.ItemsSource = Groups;
                PickerGroups.ItemDisplayBinding = new Binding("Name");
                PickerGroups.SelectedItem = Groups.Where(n => n.GroupID == goal.GroupID).FirstOrDefault();

                ImageGoal.Source = goal.ImageUrl;

                if (!string.IsNullOrWhiteSpace(goal.Notes))
                {
                    EntryNotes.Text = goal.Notes;
                }
                else
                {
                    EntryNotes.Text = "";
                }

                UpdateStatus(goal.Status);

                PickerReminders.SelectedItem = Reminders.Where(n => n.DayID == goal.ReminderID).FirstOrDefault();
            }

            _Loaded = true;
        }

        /// <summary>
        /// Hides all three status images and then shows only the one matching status; a value
        /// matching none of the three enum members leaves all of them hidden.
        /// </summary>
        void UpdateStatus(int status)
        {
            ImageStatusPending.IsVisible = false;
            ImageStatusComplete.IsVisible = false;
            ImageStatusFailed.IsVisible = false;

            if (status == (int)GoalStatusEnum.Pending)
            {
                ImageStatusPending.IsVisible = true;
            }

            if (status == (int)GoalStatusEnum.Complete)
            {
                ImageStatusComplete.IsVisible = true;
            }

            if (status == (int)GoalStatusEnum.Failed)
            {
                ImageStatusFailed.IsVisible = true;
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Reads the stored row, copies the name, notes, category and reminder from the form into
        /// it, writes it back and returns it. The date fields are not read from the pickers here,
        /// since UpdateGoalDates has already stored them; only DateLabel is rebuilt from them. Both
        /// the category and reminder pickers need a selection, or the cast result is null and
        /// reading its id throws.
        /// </summary>
        GoalModel SaveGoalLocal()
        {
            GoalModel goal = App.Database.GoalGet(GoalID);
            goal.Name = EntryName.Text;
            goal.Notes = EntryNotes.Text;
            goal.GroupID = ((GroupModel)PickerGroups.SelectedItem).GroupID;
            goal.GroupName = ((GroupModel)PickerGroups.SelectedItem).Name;
            goal.DateLabel = GenerateDateLabel(goal.SpecificDate, goal.MonthID, goal.Year);
            goal.ReminderID = ((DayModel)PickerReminders.SelectedItem).DayID;
            App.Database.GoalUpdate(goal);

            return goal;
        }

        /// <summary>
        /// The IsBusy check stops a second tap from running the save while the first is still
        /// awaiting.
        /// </summary>
        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            if (IsBusy == true)
            {
                return;
            }
            try
            {
                IsBusy = true;

                GoalModel goal = App.Database.GoalGet(GoalID);

                // Internet access is only required when a reminder is chosen (DayID above 0),
                // since the reminder is sent to the API further down.
                if (!GeneralHelper.HasInternetAccess() && ((DayModel)PickerReminders.SelectedItem).DayID > 0)
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(EntryName.Text))
                    {
                        await DisplayAlert("New Goal", "Please enter a name for your goal.", "Close");
                    }
                    else if (((GroupModel)PickerGroups.SelectedItem).GroupID < 2)
                    {
                        await DisplayAlert("New Goal", "Please assign your goal to a category.", "Close");
                    }
                    else
                    {
                        // Saves the form fields first, then sets Complete on the returned row and
                        // writes it again, so Complete is already set when GoalDeleteIncomplete
                        // runs.
                        goal = SaveGoalLocal();
                        goal.Complete = true;
                        App.Database.GoalUpdate(goal);
                        App.Database.GoalDeleteIncomplete();

                        ((App)Application.Current).GlobalGoalsGoalID = goal.GoalID;

                        // Reached only after the row is stored, so the API receives the saved
                        // reminder id.
                        await APIHelper.GoalReminderUpsert(goal);

                        await Shell.Current.Navigation.PopModalAsync();

                        if (GeneralHelper.HasInternetAccess())
                        {
                            await GeneralHelper.Logs("20|" + goal.Name);
                        }

                        // The swipe guide is shown only on the first successful save; the flag is
                        // stored before the guide page is pushed.
                        UserModel user = App.Database.UserGet();
                        if (!user.SettingSeenGuideGoalSwipeRight)
                        {
                            user.SettingSeenGuideGoalSwipeRight = true;
                            App.Database.UserUpdate(user);
                            await Shell.Current.Navigation.PushModalAsync(new GuideGoalSwipeRightPage());
                        }
                    }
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

        /// <summary>
        /// Asks for internet access and then a confirmation, then deletes the row, records GoalID
        /// on the App object and closes the page; the log call runs only if access is still there
        /// after closing.
        /// </summary>
        async void ButtonDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                }
                else
                {
                    bool answer = await DisplayAlert("Are You Sure?", "You cannot undo this action.", "Delete", "Cancel");
                    if (answer)
                    {
                        // The busy check comes after the confirmation, so two dialogs can be open
                        // at once, but only one delete runs.
                        if (IsBusy == true)
                        {
                            return;
                        }
                        IsBusy = true;

                        // Read before deleting, so the "21|" log below still has the name.
                        GoalModel goal = App.Database.GoalGet(GoalID);
                        App.Database.GoalDelete(GoalID);

                        IsBusy = false;

                        // Called after the delete, as in the save and close paths.
                        App.Database.GoalDeleteIncomplete();

                        ((App)Application.Current).GlobalGoalsGoalID = GoalID;
                        await Shell.Current.Navigation.PopModalAsync();

                        if (GeneralHelper.HasInternetAccess())
                        {
                            if (goal != null)
                            {
                                await GeneralHelper.Logs("21|" + goal.Name);
                            }
                        }
                    }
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

        /// <summary>
        /// Closes the form without saving its fields; values already written by the date, status
        /// and image handlers stay in the row. PopModalAsync is not awaited, so the finally block
        /// resets IsBusy before the page has closed.
        /// </summary>
        void ButtonCircleClose_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                IsBusy = true;

                App.Database.GoalDeleteIncomplete();

                Shell.Current.Navigation.PopModalAsync();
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

        void PickerGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The sentinel GroupID -100 is the "add new" entry. The picker snaps back to the
                // first item and the goal is saved before GroupsPage opens for it.
                if ((PickerGroups.SelectedItem as GroupModel)?.GroupID == -100)
                {
                    PickerGroups.SelectedIndex = 0;
                    SaveGoalLocal();
                    Shell.Current.Navigation.PushModalAsync(new GroupsPage(0, GoalID));
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        /// <summary>
        /// Fires for the month, year and day pickers and writes only when all three have a
        /// selection and the page is not in the middle of a load.
        /// </summary>
        void PickerDate_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_Loaded)
            {
                return;
            }

            if (PickerMonth.SelectedIndex >= 0 && PickerYear.SelectedIndex >= 0 && PickerDay.SelectedIndex >= 0)
            {
                UpdateGoalDates();
            }
        }

        /// <summary>
        /// Saves the form first so the reload after ColourPage does not lose typed text, then
        /// passes the colours used by every other goal; duplicates can appear when two goals share
        /// a colour.
        /// </summary>
        async void ButtonColour_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy == true)
                {
                    return;
                }
                IsBusy = true;

                SaveGoalLocal();
                List<GoalModel> goals = App.Database.GoalList().Where(n => n.GoalID != GoalID).ToList();
                List<int> takenColours = new List<int>();
                foreach (GoalModel goal in goals)
                {
                    takenColours.Add(goal.ColourID);
                }

                // Cleared so the reload triggered on return does not write picker values back
                // while they are being reset; LoadGoal sets it to true again.
                _Loaded = false;
                ((App)Application.Current).GlobalGoalsGoalID = GoalID;
                await Shell.Current.Navigation.PushModalAsync(new ColourPage(takenColours, 0, GoalID, false));
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Stores the picker date on the goal. Index 0 ("End of the month") makes it a month goal
        /// with SpecificDate null; any other index sets a specific day, and a day the month lacks
        /// is moved back to that month's last day.
        /// </summary>
        void UpdateGoalDates()
        {
            GoalModel goal = App.Database.GoalGet(GoalID);

            if (PickerDay.SelectedIndex > 0)
            {
                DateTime selectedDate;

                try
                {
                    // Picker indexes map straight to values: year index 25 is 2025 and day index n
                    // is day n.
                    selectedDate = new DateTime(PickerYear.SelectedIndex + StartYear, ((MonthModel)PickerMonth.SelectedItem).MonthID, PickerDay.SelectedIndex);
                }
                catch
                {
                    // Reached when the day does not exist in the month, e.g. 30 February 2025: 1
                    // Feb 2025 plus one month is 1 Mar, minus one day is 28 Feb, and the day
                    // picker is moved to index 28.
                    selectedDate = new DateTime(PickerYear.SelectedIndex + StartYear, ((MonthModel)PickerMonth.SelectedItem).MonthID, 1);
                    selectedDate = selectedDate.AddMonths(1);
                    selectedDate = selectedDate.AddDays(-1);
                    PickerDay.SelectedIndex = selectedDate.Day;
                }

                goal.MonthID = ((MonthModel)PickerMonth.SelectedItem).MonthID;
                goal.Year = PickerYear.SelectedIndex + StartYear;
                // Month always holds the first day of the chosen month, with or without a specific
                // day.
                goal.Month = new DateTime(goal.Year, goal.MonthID, 1);
                goal.SpecificDate = selectedDate;
            }
            else
            {
                goal.MonthID = ((MonthModel)PickerMonth.SelectedItem).MonthID;
                goal.Year = PickerYear.SelectedIndex + StartYear;
                goal.Month = new DateTime(goal.Year, goal.MonthID, 1);
                goal.SpecificDate = null;
            }

            // Rebuilt here and again in SaveGoalLocal, so the stored label follows the latest
            // dates.
            goal.DateLabel = GenerateDateLabel(goal.SpecificDate, goal.MonthID, goal.Year);
            App.Database.GoalUpdate(goal);
        }

        /// <summary>
        /// With a specific date the label uses the language's date format; without one it is a
        /// short month name and the year, e.g. month 3 and year 2025 give "Mar 2025". A month
        /// outside 1 to 12 with no date returns an empty string.
        /// </summary>
        string GenerateDateLabel(DateTime? specificDate, int month, int year)
        {
            if (specificDate == null)
            {
                if (month == 1)
                {
                    return "Jan " + year.ToString();
                }
                if (month == 2)
                {
                    return "Feb " + year.ToString();
                }
                if (month == 3)
                {
                    return "Mar " + year.ToString();
                }
                if (month == 4)
                {
                    return "Apr " + year.ToString();
                }
                if (month == 5)
                {
                    return "May " + year.ToString();
                }
                if (month == 6)
                {
                    return "Jun " + year.ToString();
                }
                if (month == 7)
                {
                    return "Jul " + year.ToString();
                }
                if (month == 8)
                {
                    return "Aug " + year.ToString();
                }
                if (month == 9)
                {
                    return "Sep " + year.ToString();
                }
                if (month == 10)
                {
                    return "Oct " + year.ToString();
                }
                if (month == 11)
                {
                    return "Nov " + year.ToString();
                }
                if (month == 12)
                {
                    return "Dec " + year.ToString();
                }
            }
            else
            {
                return specificDate.Value.ToString(LanguageHelper.DateFormat());
            }
            return "";
        }

        /// <summary>
        /// Same save-then-open sequence as ButtonColour_Clicked, with _Loaded cleared so the reload
        /// after the icon page does not write picker values.
        /// </summary>
        async void ImageGoal_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy == true)
                {
                    return;
                }
                IsBusy = true;

                SaveGoalLocal();
                _Loaded = false;
                ((App)Application.Current).GlobalGoalsGoalID = GoalID;
                await Shell.Current.Navigation.PushModalAsync(new IconSelectorPage(GoalID));
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Writes the default icon to the row and the image at once, the same icon new drafts start
        /// with.
        /// </summary>
        void ResetImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                string iconURL = "icons8mission96.png";
                GoalModel goal = App.Database.GoalGet(GoalID);
                goal.ImageUrl = iconURL;
                App.Database.GoalUpdate(goal);
                ImageGoal.Source = iconURL;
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

        void Pending_Tapped(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                GoalModel goal = App.Database.GoalGet(GoalID);
                // The status is saved at once rather than on Save.
                goal.Status = (int)GoalStatusEnum.Pending;
                App.Database.GoalUpdate(goal);
                UpdateStatus(goal.Status);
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

        /// <summary>
        /// Saves the Complete status at once, like Pending_Tapped.
        /// </summary>
        void Complete_Tapped(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                GoalModel goal = App.Database.GoalGet(GoalID);
                goal.Status = (int)GoalStatusEnum.Complete;
                App.Database.GoalUpdate(goal);
                UpdateStatus(goal.Status);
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

        /// <summary>
        /// Saves the Failed status at once, like Pending_Tapped.
        /// </summary>
        void Failed_Tapped(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                GoalModel goal = App.Database.GoalGet(GoalID);
                goal.Status = (int)GoalStatusEnum.Failed;
                App.Database.GoalUpdate(goal);
                UpdateStatus(goal.Status);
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

        #endregion
    }
}
