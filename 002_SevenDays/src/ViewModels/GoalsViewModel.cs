/*
 * Builds the goal list for the year stored in the app-wide GlobalGoalYear and shows what share of
 * that year's goals is complete. The list is one observable collection that can hold an intro row,
 * month header rows and goal item rows. OnAppearing chooses between a full rebuild through
 * ExecuteLoadItemsCommand and a patch of a single goal through UpdateGoals. A full rebuild runs on
 * first appearance, after the app's filter-changed flag is set, or after a double tap or new-goal
 * action clears _Loaded. Otherwise, a goal ID left in GlobalGoalsGoalID is merged into the rows
 * already shown. The year buttons change the global year and then reload, and IsBusy with
 * IsRefreshing stop loads from overlapping.
 */
using Acr.UserDialogs;
using SevenDays.Enums;
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SevenDays.ViewModels
{
    public class GoalsViewModel : BaseViewModel
    {
        #region Variables
        /// <summary>
        /// When false, the next OnAppearing does a full rebuild. The filter flag, a double tap and
        /// a new goal clear it, and it is set to true just before a rebuild starts.
        /// </summary>
        private bool _Loaded = false;
        #endregion

        #region Properties
        public ObservableCollection<GoalsDisplayModel> Goals { get; set; }
        public Command LoadItemsCommand { get; }
        public Command<GoalsDisplayModel> ItemTapped { get; }
        public Command<GoalsDisplayModel> ItemDoubleTapped { get; }
        public Command OnNewGoalCommand { get; }
        public Command CurrentYearTappedCommand { get; }
        public Command PreviousYearTappedCommand { get; }
        public Command NextYearTappedCommand { get; }
        public Command OnFilterCommand { get; }
        public Command OnRefreshCommand { get; set; }
        public string goalsTitle;
        public string GoalsTitle
        {
            get { return goalsTitle; }
            set { SetProperty(ref goalsTitle, value); }
        }
        public string yearComplete;
        public string YearComplete
        {
            get { return yearComplete; }
            set { SetProperty(ref yearComplete, value); }
        }
        public double yearCompleteValue;
        public double YearCompleteValue
        {
            get { return yearCompleteValue; }
            set { SetProperty(ref yearCompleteValue, value); }
        }
        private bool isRefreshing;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }
        #endregion

        public GoalsViewModel()
        {
            Goals = new ObservableCollection<GoalsDisplayModel>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            OnRefreshCommand = new Command(RefreshTapped);
            CurrentYearTappedCommand = new Command(CurrentYearTapped);
            PreviousYearTappedCommand = new Command(PreviousYearTapped);
            NextYearTappedCommand = new Command(NextYearTapped);
            OnFilterCommand = new Command(OnFilters);
            ItemTapped = new Command<GoalsDisplayModel>(OnItemSelected);
            ItemDoubleTapped = new Command<GoalsDisplayModel>(OnItemDoubleTapped);
            OnNewGoalCommand = new Command(OnNewGoal);
            SetTitle();
        }

        #region Methods
        private void SetTitle()
        {
            // The title follows the global year, so a year of 2024 gives "2024 Goals".
            // ExecuteLoadItemsCommand calls this again, so the year buttons also update the title.
            GoalsTitle = ((App)Application.Current).GlobalGoalYear + " Goals";
        }
        public async void OnAppearing()
        {
            // The flag is reset as it is read, so one filter change causes exactly one rebuild.
            if (((App)Application.Current).GlobalGoalsFilterChanged)
            {
                ((App)Application.Current).GlobalGoalsFilterChanged = false;
                _Loaded = false;
            }
            if (!_Loaded)
            {
                _Loaded = true;
                await ExecuteLoadItemsCommand();
            }
            else if (((App)Application.Current).GlobalGoalsGoalID != null)
            {
                // The ID is read and then set back to null, so the same edit is not merged twice
                // on a later appearance. The progress figure is then recalculated because the
                // patched goal's status may have changed.
                UpdateGoals(((App)Application.Current).GlobalGoalsGoalID.Value);
                ((App)Application.Current).GlobalGoalsGoalID = null;
                SetYearCompleted();
            }
        }
        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                // A load that is already running makes this call return without touching the list.
                if (IsBusy || IsRefreshing)
                    return;
                IsBusy = true;
                IsRefreshing = true;
                // Runs the database's incomplete-goal deletion before the goals are read, so the
                // list is built from what remains.
                App.Database.GoalDeleteIncomplete();
                //Load Data
                SetTitle();
                Goals.Clear();
                List<GoalModel> goals = App.Database.GoalList();
                List<GoalsDisplayModel> goalGroups = new List<GoalsDisplayModel>();
                // With no goals stored at all, across every year, a single Intro row with a
                // greeting replaces the grouped rows.
                if (goals == null || goals.Count < 1)
                {
                    //Load Intro
                    UserModel user = App.Database.UserGet();
                    string hello = "Hello";
                    // A first name X gives "Hello, X!", while an empty or whitespace name gives
                    // "Hello!".
                    if (!string.IsNullOrWhiteSpace(user.FirstName))
                        hello += ", " + user.FirstName + "!";
                    else
                        hello += "!";
                    goalGroups.Add(new GoalsDisplayModel()
                    {
                        DisplayType = (int)GoalsDisplayTypeEnum.Intro,
                        Name = hello
                    });
                }
                else
                    goalGroups = GetGoalGroups();
                // Rows are added to the existing collection rather than a new one being assigned,
                // so the same instance stays in place.
                foreach (GoalsDisplayModel group in goalGroups)
                {
                    Goals.Add(group);
                }
                // Publishes "GoalsScrollTo" with this view model as sender and 0 as the argument
                // after the rows are rebuilt.
                MessagingCenter.Send<object, object>(this, "GoalsScrollTo", 0);

                //Load Progress Bar With Current Year Completed Percentage
                SetYearCompleted();
            }
            catch (Exception ex)
            {
                // ErrorHelper.LogError returns the text shown in the alert. The finally block
                // clears both busy flags whether the load succeeds or fails.
                await Application.Current.MainPage.DisplayAlert("7 Days",
                   Helpers.ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }
        private async void RefreshTapped(object obj)
        {
            try
            {
                await ExecuteLoadItemsCommand();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days",
                    Helpers.ErrorHelper.LogError(ex), "Close");
            }
        }
        /// <summary>
        /// Reads every goal again from the database and stamps each with a status label and colour
        /// code. Complete, Failed and Holiday are matched, and any other status becomes Pending.
        /// The goals, the global year and the user's show-completed setting then go to
        /// GoalsHelper.GroupGoals, which returns the display rows.
        /// </summary>
        List<GoalsDisplayModel> GetGoalGroups()
        {
            List<GoalModel> goals = App.Database.GoalList();
            foreach (GoalModel goal in goals)
            {
                if (goal.Status == (int)GoalStatusEnum.Complete)
                {
                    goal.StatusLabel = "Complete";
                    goal.StatusColour = "#28CD41";
                }
                else if (goal.Status == (int)GoalStatusEnum.Failed)
                {
                    goal.StatusLabel = "Failed";
                    goal.StatusColour = "#FF3B30";
                }
                else if (goal.Status == (int)GoalStatusEnum.Holiday)
                {
                    goal.StatusLabel = "Holiday";
                    goal.StatusColour = "#FF375F";
                }
                else
                {
                    goal.StatusLabel = "Pending";
                    goal.StatusColour = "#CFD8DC";
                }
            }
            UserModel user = App.Database.UserGet();
            return GoalsHelper.GroupGoals(goals, ((App)Application.Current).GlobalGoalYear, user.SettingGoalsPageShowCompletedGoals);
        }
        /// <summary>
        /// Computes the year progress from the goals whose Year equals the global year. With the
        /// full-year setting, the total is every such goal and the count is the Complete ones.
        /// Otherwise, only goals whose MonthID is at or before the current month count, and Holiday
        /// goals are left out of the total. For example, in month 3 with 8 non-Holiday goals across
        /// months 1 to 3, 6 of them Complete, the value is 0.75.
        /// </summary>
        void SetYearCompleted()
        {
            //Get year completed percentage setting and get counts based on the setting
            List<GoalModel> goalsYear = App.Database.GoalList().Where(n => n.Year == ((App)Application.Current).GlobalGoalYear).ToList();
            int totalAll = goalsYear.Count();
            int totalCompletedAll = goalsYear.Where(n => n.Status == (int)GoalStatusEnum.Complete).Count();
            var settingYearCompletedPercentageCalculation = App.Database.UserGet().SettingGoalsPageCompletePercentageFullYear;
            if (!settingYearCompletedPercentageCalculation) //Use Current Month
            {
                // The month comes from today's date even when the global year is a different year.
                int month = DateTime.Now.Month;
                totalAll = goalsYear.Where(n => n.Status != (int)GoalStatusEnum.Holiday && n.MonthID <= month).Count();
                totalCompletedAll = goalsYear.Where(n => n.Status == (int)GoalStatusEnum.Complete && n.MonthID <= month).Count();
            }
            //Get Percentage
            int totalCompletedPercentageAll = GeneralHelper.CalcPercentageInt(totalCompletedAll, totalAll, 0);
            // The value is a 0-to-1 fraction, and the guard gives 0 when no goals count instead of
            // dividing by zero. The label uses the helper's integer percentage, so 6 of 8 is shown
            // as "Year" followed by that result and "%".
            YearCompleteValue = totalAll > 0 ? (Convert.ToDouble(totalCompletedAll) / (Convert.ToDouble(totalAll))) : 0;
            YearComplete = "Year " + totalCompletedPercentageAll + "%";
        }
        async void OnItemSelected(GoalsDisplayModel item)
        {
            if (item == null)
                return;
            // The row is serialised to JSON and read back as a GoalModel to take its GoalID for
            // GoalPage. _Loaded is left unchanged, so on return OnAppearing takes the single-goal
            // path if GlobalGoalsGoalID has been set.
            await Shell.Current.Navigation.PushModalAsync(new GoalPage(Newtonsoft.Json.JsonConvert.DeserializeObject<GoalModel>(Newtonsoft.Json.JsonConvert.SerializeObject(item)).GoalID));
        }
        async void OnItemDoubleTapped(GoalsDisplayModel item)
        {
            if (item == null)
                return;
            // Clearing _Loaded makes the list rebuild fully when this page appears again.
            _Loaded = false;
            // Passes 0 as the first argument and the tapped goal's ID as the second.
            await Shell.Current.Navigation.PushModalAsync(new GoalPage(0, Newtonsoft.Json.JsonConvert.DeserializeObject<GoalModel>(Newtonsoft.Json.JsonConvert.SerializeObject(item)).GoalID));
        }
        async void OnNewGoal(object obj)
        {
            try
            {
                // Cleared before the modal opens, so the list is rebuilt when the new-goal page is
                // closed.
                _Loaded = false;
                await Shell.Current.Navigation.PushModalAsync(new GoalPage());
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", Helpers.ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }
        async void OnFilters(object obj)
        {
            await Shell.Current.Navigation.PushModalAsync(new GoalsSettingsPage());
        }
        async void CurrentYearTapped(object obj)
        {
            try
            {
                // IsBusy blocks repeated taps while the year changes. It is cleared again before
                // the reload because ExecuteLoadItemsCommand returns at once while IsBusy is true.
                if (IsBusy)
                    return;
                IsBusy = true;
                ((App)Application.Current).GlobalGoalYear = DateTime.Now.Year;
                IsBusy = false;
                await ExecuteLoadItemsCommand();
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("7 Days", Helpers.ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }
        async void PreviousYearTapped(object obj)
        {
            try
            {
                if (IsBusy)
                    return;
                IsBusy = true;
                ((App)Application.Current).GlobalGoalYear -= 1;
                // Keeps the year at 2000 or later, so going back from 2000 stays on 2000.
                if (((App)Application.Current).GlobalGoalYear < 2000)
                    ((App)Application.Current).GlobalGoalYear = 2000;
                IsBusy = false;
                await ExecuteLoadItemsCommand();
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("7 Days", Helpers.ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }
        async void NextYearTapped(object obj)
        {
            try
            {
                if (IsBusy)
                    return;
                IsBusy = true;
                ((App)Application.Current).GlobalGoalYear += 1;
                // Keeps the year at 3000 or earlier, so going forward from 3000 stays on 3000.
                if (((App)Application.Current).GlobalGoalYear > 3000)
                    ((App)Application.Current).GlobalGoalYear = 3000;
                IsBusy = false;
                await ExecuteLoadItemsCommand();
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("7 Days", Helpers.ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Merges one goal into the rows already shown instead of rebuilding them. It compares the
        /// currently shown row with the row produced by a fresh grouping. A missing new row, or a
        /// change of year, removes the row. A row with the same Month replaces the old one in
        /// place. The same year with a different month removes the row and inserts it again under
        /// the new month. Header rows are refreshed afterwards.
        /// </summary>
        async void UpdateGoals(int goalID)
        {
            try
            {
                // A snapshot taken before any change, so the existence checks and GoalsInsertItem
                // see the rows as they were.
                List<GoalsDisplayModel> goalsOld = new List<GoalsDisplayModel>(Goals);
                GoalsDisplayModel goalCurrent = Goals.Where(n => n.GoalID == goalID).FirstOrDefault();
                List<GoalsDisplayModel> goalGroups = GetGoalGroups();
                GoalsDisplayModel goalNew = goalGroups.Where(n => n.GoalID == goalID).FirstOrDefault();
                if (goalCurrent != null) //Goal Exists
                {
                    // For example, a goal moved from March to May of the same year fails the first
                    // three tests and reaches the last branch.
                    if (goalNew == null || goalsOld.Exists(n => n.GoalID == goalNew.GoalID && n.Month.Year != goalNew.Month.Year))
                        Goals.Remove(goalCurrent);
                    else if (goalNew != null && !goalsOld.Exists(n => n.GoalID == goalNew.GoalID))
                        GoalsInsertItem(goalNew, goalsOld);
                    else if (goalNew != null && goalsOld.Exists(n => n.GoalID == goalNew.GoalID && n.Month == goalNew.Month))
                        Goals[Goals.IndexOf(goalCurrent)] = goalNew;
                    else if (goalNew != null && goalsOld.Exists(n => n.GoalID == goalNew.GoalID && n.Month.Year == goalNew.Month.Year && n.Month.Month != goalNew.Month.Month))
                    {
                        Goals.Remove(goalCurrent);
                        GoalsInsertItem(goalNew, goalsOld);
                    }
                }
                else
                {
                    // A goal not shown yet, such as a newly created one, is inserted only if the
                    // grouping produced a row for it.
                    if (goalNew != null && !goalsOld.Exists(n => n.GoalID == goalNew.GoalID))
                        GoalsInsertItem(goalNew, goalsOld);

                }
                // Only replaces headers that are already shown, using the freshly grouped header
                // rows.
                GoalsUpdateHeaders(goalGroups);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", Helpers.ErrorHelper.LogError(ex), "Close");
            }
        }
        void GoalsInsertItem(GoalsDisplayModel newGoal, List<GoalsDisplayModel> currentGoals)
        {
            // The header is matched on month number only, and its position becomes the base for
            // the insert index.
            GoalsDisplayModel header = Goals.Where(n => n.DisplayType == (int)GoalsDisplayTypeEnum.Header && n.Month.Month == newGoal.Month.Month).FirstOrDefault();
            int headerIndex = Goals.IndexOf(header);
            List<GoalsDisplayModel> goalsMonth = currentGoals.Where(n => n.DisplayType == (int)GoalsDisplayTypeEnum.Item && n.Month.Month == newGoal.Month.Month).ToList();
            // When the month has a header but no items, the goal goes directly after the header.
            if (header != null && (goalsMonth == null || goalsMonth.Count() == 0)) //New Month
            {
                Goals.Insert(headerIndex + 1, newGoal);
                return;
            }
            UserModel user = App.Database.UserGet();
            // The new goal is sorted together with that month's existing items, using the same
            // order as the user's sort setting: group name then name when grouped, otherwise name
            // only.
            goalsMonth.Add(newGoal);
            if (user.SettingGoalsPageSort == (int)GoalsSortEnum.Grouped) //Showing Goal Groups
                goalsMonth = goalsMonth.OrderBy(n => n.GroupName).ThenBy(n => n.Name).ToList();
            else
                goalsMonth = goalsMonth.OrderBy(n => n.Name).ToList();
            int insertIndexMonth = goalsMonth.IndexOf(newGoal);

            // This relies on the month's items sitting directly after their header in sorted
            // order. For example, a header at index 4 and a sorted month list of A, new, C gives
            // position 1, so the insert index is 4 + 1 + 1 = 6. With no matching header, IndexOf
            // gives -1 and the offset counts from the top of the list.
            Goals.Insert(headerIndex + insertIndexMonth + 1, newGoal);
        }
        /// <summary>
        /// For each header in the fresh grouping, replaces the first shown row with an equal Month.
        /// That row is the header as long as headers come before their month's items. Headers with
        /// no matching row are skipped, so this method never adds or removes rows.
        /// </summary>
        void GoalsUpdateHeaders(List<GoalsDisplayModel> updatedGoals)
        {
            updatedGoals = updatedGoals.Where(n => n.DisplayType == (int)GoalsDisplayTypeEnum.Header).ToList();
            foreach (GoalsDisplayModel header in updatedGoals)
            {
                GoalsDisplayModel oldHeader = Goals.Where(n => n.Month == header.Month).FirstOrDefault();
                if (oldHeader != null)
                    Goals[Goals.IndexOf(oldHeader)] = header;
            }
        }
        #endregion
    }
}
