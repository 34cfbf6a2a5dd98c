/*
 * Backs a weekly habit to-do list: it loads the calendar entries for the week starting at the
 * App-wide loaded Monday, groups them into display rows and keeps the observable HabitTodos
 * collection, a completion percentage and an optional footer in step. Loads run through
 * ExecuteLoadItemsCommand, which the refresh command, the week-navigation commands, OnAppearing
 * and a day-change message all call. App-level fields carry state between pages:
 * GlobalLoadedMonday and GlobalCurrentMonday select the week, and GlobalHabitTodoCalendarID lets a
 * return from the update page patch one row through UpdateTodos instead of reloading everything.
 * On iOS, pending Apple Health entries are submitted for auto-completion before the rows are
 * built.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace SevenDays.ViewModels
{
    /// <summary>
    /// View model for the week page; each row's DisplayType picks how it is shown (1 header, 2
    /// habit entry, 3 greeting, 4 footer, going by how this class builds and tests them).
    /// </summary>
    public class HabitTodoViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for HabitTodos; rows are added, removed and replaced in place so the bound
        /// list view updates without a full reset.
        /// </summary>
        public ObservableCollection<HabitTodoDisplayModel> habitTodos;
        public ObservableCollection<HabitTodoDisplayModel> HabitTodos
        {
            get => habitTodos;
            set => SetProperty(ref habitTodos, value);
        }

        public Command OnRefreshCommand { get; set; }
        public Command OnHabitsCommand { get; }

        public Command LoadItemsCommand { get; }
        public Command CurrentWeekTappedCommand { get; }
        public Command PreviousWeekTappedCommand { get; }
        public Command NextWeekTappedCommand { get; }
        public Command DoneTappedCommand { get; }

        /// <summary>
        /// Whether the list already shows the loaded week; OnAppearing does a full load only while
        /// this is false, and several paths reset it to force one.
        /// </summary>
        bool _Loaded = false;
        public Command SwipeRightCommand { get; }
        public Command OnFilterCommand { get; }
        public string weekComplete;
        public string WeekComplete
        {
            get => weekComplete;
            set => SetProperty(ref weekComplete, value);
        }
        /// <summary>
        /// Fraction from 0 to 1 derived from the week percentage, for a progress bar; WeekComplete
        /// holds the matching text.
        /// </summary>
        public double weekCompleteValue = 0;
        public double WeekCompleteValue
        {
            get => weekCompleteValue;
            set => SetProperty(ref weekCompleteValue, value);
        }

        private bool isRefreshing;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            // Raises the change notification on every set, even when the value is unchanged.
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public HabitTodoViewModel()
        {
            HabitTodos = new ObservableCollection<HabitTodoDisplayModel>();

            OnRefreshCommand = new Command((obj) => RefreshTapped(obj));
            OnHabitsCommand = new Command((obj) => OnHabits(obj));

            OnFilterCommand = new Command((obj) => OnFilters(obj));

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            CurrentWeekTappedCommand = new Command((obj) => CurrentWeekTapped(obj));
            PreviousWeekTappedCommand = new Command((obj) => PreviousWeekTapped(obj));
            NextWeekTappedCommand = new Command((obj) => NextWeekTapped(obj));

            // Typed command, so the bound parameter arrives as the tapped row.
            DoneTappedCommand = new Command<HabitTodoDisplayModel>((calendarTable) =>
            {
                DoneTapped(calendarTable);
            });

            // On a day change while the app resumes, jumps back to the current week, but only once
            // a first load has happened; any error from this reload is ignored.
            MessagingCenter.Subscribe<object, object>(this, "AppResumedNewDay", (sender, args) =>
            {
                try
                {
                    if (_Loaded) CurrentWeekTapped(null);
                }
                catch
                {

                }
            });
        }

        /// <summary>
        /// Decides between a full reload and a single-row patch each time the page shows. The App
        /// flags are read and cleared here, so a flag set by another page causes exactly one
        /// reload.
        /// </summary>
        public async void OnAppearing()
        {
            try
            {
                if (((App)App.Current).GlobalHabitTodoFilterChanged)
                {
                    ((App)App.Current).GlobalHabitTodoFilterChanged = false;
                    _Loaded = false;
                }

                if (((App)App.Current).UpdateCalendar)
                {
                    // Regenerates the calendar rows for the loaded week before the reload below
                    // reads them.
                    CalendarHelper.GenerateCalendarWeek(((App)App.Current).GlobalLoadedMonday);
                    ((App)App.Current).UpdateCalendar = false;
                    _Loaded = false;
                }

                if (!_Loaded)
                {
                    IsBusy = true;
                    // Set before the load so a second OnAppearing during the await does not start
                    // another full load.
                    _Loaded = true;
                    App.Database.UserGet();
                    IsBusy = false;
                    if (GeneralHelper.HasInternetAccess())
                    {
                        // The renewal check is started without awaiting it, so the page does not
                        // wait for the network.
                        _ = Task.Run(async () => { await PaymentHelper.CheckForRenewal(); });
                    }
                    // A full load already reflects any row edited on the update page, so the
                    // pending calendar ID is cleared rather than applied.
                    await ExecuteLoadItemsCommand();
                    ((App)App.Current).GlobalHabitTodoCalendarID = null;
                }
                else if (((App)App.Current).GlobalHabitTodoCalendarID.HasValue)
                {
                    // Set by DoneTapped before it opens the update page; on return only that
                    // entry's row is recomputed.
                    UpdateTodos(((App)App.Current).GlobalHabitTodoCalendarID.Value);
                    ((App)App.Current).GlobalHabitTodoCalendarID = null;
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

        /// <summary>
        /// This allows auto Apple Health logging
        /// </summary>
        private int AppleHealthAutoComplete(long userID, List<CalendarModel> calEntries)
        {
            // Counts the HealthKit requests made so the caller can size its loading pause; if a
            // request throws, the count so far is still used.
            int healthRequests = 0;
            try
            {
                DateTime Monday = ((App)Application.Current).GlobalLoadedMonday;

                // Each loop picks entries flagged for Apple Health that are still pending, have a
                // target for that metric and fall no later than tomorrow, and asks for one day's
                // data per entry.
                foreach (var calRow in calEntries.Where(n => n.AppleHealth == true && n.HealthStepCount.HasValue && n.Status == (int)SevenDaysConstants.CalendarStatus.Pending && (n.Date <= DateTime.Now.AddDays(1).Date)))
                {
                    DependencyService.Get<IHealthKitIntegration>().StepCountDay(DateTime.SpecifyKind(calRow.Date, DateTimeKind.Local), calRow.CalendarID, calRow.HealthStepCount.Value);
                    healthRequests += 1;
                }

                foreach (var calRow in calEntries.Where(n => n.AppleHealth == true && n.HealthActiveEnergyBurned.HasValue && n.Status == (int)SevenDaysConstants.CalendarStatus.Pending && (n.Date <= DateTime.Now.AddDays(1).Date)))
                {
                    DependencyService.Get<IHealthKitIntegration>().CaloriesBurnedDay(DateTime.SpecifyKind(calRow.Date, DateTimeKind.Local), calRow.CalendarID, calRow.HealthActiveEnergyBurned.Value);
                    healthRequests += 1;
                }

                foreach (var calRow in calEntries.Where(n => n.AppleHealth == true && n.HealthWorkout == "mindfulness" && n.HealthWorkoutMinutes.HasValue && n.Status == (int)SevenDaysConstants.CalendarStatus.Pending && (n.Date <= DateTime.Now.AddDays(1).Date)))
                {
                    DependencyService.Get<IHealthKitIntegration>().MindfulMinutesDay(DateTime.SpecifyKind(calRow.Date, DateTimeKind.Local), calRow.CalendarID, calRow.HealthWorkoutMinutes.Value);
                    healthRequests += 1;
                }

                // Non-mindfulness workouts are checked with a single request covering the loaded
                // Monday through tomorrow, however many entries match.
                if (calEntries.Where(n => n.AppleHealth == true && n.HealthWorkout != null && n.HealthWorkout != "mindfulness" && n.HealthWorkoutMinutes.HasValue && n.Status == (int)SevenDaysConstants.CalendarStatus.Pending).Count() > 0)
                {
                    DependencyService.Get<IHealthKitIntegration>().WorkoutComplete(userID, DateTime.SpecifyKind(Monday, DateTimeKind.Local), DateTime.SpecifyKind(DateTime.Now.AddDays(1).Date, DateTimeKind.Local));
                    healthRequests += 1;
                }

            }
            catch 
            {
                
            }
            // Maps the request count to a pause in milliseconds: for example 3 requests give 500,
            // 7 give 1000 and 12 give 1500.
            if (healthRequests > 10)
            {
                return 1500;
            }
            else if (healthRequests >= 5 && healthRequests <= 10)
            {
                return 1000;
            }
            else
            {
                return 500;
            }
        }

        /// <summary>
        /// Rebuilds the whole list. At most one of the three flags is used, checked in the order
        /// current, previous, next; with none set the already loaded week is shown again.
        /// </summary>
        async Task ExecuteLoadItemsCommand(bool currentWeek = false, bool previousWeek = false, bool nextWeek = false)
        {
            try
            {
                // This guard drops overlapping loads, so week taps made during a load are ignored
                // rather than queued. IsRefreshing is not a guard: a pull sets it before the
                // refresh command runs.
                if (IsBusy == true) return;
                IsBusy = true;
                IsRefreshing = true;

                List<HabitTodoDisplayModel> todos = new List<HabitTodoDisplayModel>();

                var habits = App.Database.HabitList();
                // With no habits the list shows a single greeting row, for example "Hello, Sam!"
                // or "Hello!" when the first name is blank.
                if (habits == null || habits.Count < 1)
                {
                    var user = App.Database.UserGet();
                    string greetingText = "Hello";
                    if (!string.IsNullOrWhiteSpace(user.FirstName))
                    {
                        greetingText += $", {user.FirstName}!";
                    }
                    else
                    {
                        greetingText += "!";
                    }

                    todos.Add(new HabitTodoDisplayModel { DisplayType = 3, HabitName = greetingText });
                }
                else
                {
                    // Going to the current week resets both Mondays to the Monday of today;
                    // previous and next shift the loaded Monday by seven days, so repeated taps
                    // walk week by week, and each change regenerates that week's calendar rows.
                    if (currentWeek)
                    {
                        ((App)App.Current).GlobalCurrentMonday = CalendarHelper.GetMonday(DateTime.Now);
                        ((App)App.Current).GlobalLoadedMonday = ((App)App.Current).GlobalCurrentMonday;
                        CalendarHelper.GenerateCalendarWeek(((App)App.Current).GlobalLoadedMonday);

                    }
                    else if (previousWeek)
                    {
                        ((App)App.Current).GlobalLoadedMonday = ((App)App.Current).GlobalLoadedMonday.AddDays(-7);
                        CalendarHelper.GenerateCalendarWeek(((App)App.Current).GlobalLoadedMonday);
                    }
                    else if (nextWeek)
                    {
                        ((App)App.Current).GlobalLoadedMonday = ((App)App.Current).GlobalLoadedMonday.AddDays(7);
                        CalendarHelper.GenerateCalendarWeek(((App)App.Current).GlobalLoadedMonday);
                    }

                    var user = App.Database.UserGet();
                    // Entries from the loaded Monday up to seven days later make up the week.
                    var calEntries = App.Database.GetCalendarEntries(((App)App.Current).GlobalLoadedMonday, ((App)App.Current).GlobalLoadedMonday.AddDays(7));
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        // Auto-completion runs only on iOS and only when some Apple Health entry
                        // due by tomorrow is still pending.
                        if (calEntries.Where(n => n.AppleHealth == true && (n.Date <= DateTime.Now.AddDays(1).Date) && n.Status == (int)SevenDaysConstants.CalendarStatus.Pending).Count() > 0)
                        {
                            // The requests are issued first; the returned value is then spent as a
                            // wait behind a loading overlay.
                            int FakeLoadingTime = AppleHealthAutoComplete(user.UserID, calEntries);
                            using (UserDialogs.Instance.Loading("Apple Health", null, null, true, Acr.UserDialogs.MaskType.Clear))
                            {
                                await Task.Delay(FakeLoadingTime);
                                // Entries are read again after the wait so any status written by
                                // the Health requests in the meantime is shown.
                                calEntries = App.Database.GetCalendarEntries(((App)App.Current).GlobalLoadedMonday, ((App)App.Current).GlobalLoadedMonday.AddDays(7));
                            }
                        }
                    }

                    // The user's settings decide whether completed and future habits appear in the
                    // grouped rows.
                    todos = CalendarHelper.HabitTodoGroups(calEntries, ((App)App.Current).GlobalLoadedMonday, user.SettingWeekPageShowCompletedHabits, user.SettingWeekPageShowFutureHabits);
                }

                HabitTodos.Clear();

                // Records whether any row other than a day header exists, which decides the footer
                // below.
                bool todosIncludesNonHeader = false;
                if (todos != null && todos.Count > 0)
                {
                    foreach (var todo in todos)
                    {
                        HabitTodos.Add(todo);
                        if (todo.DisplayType != 1)
                        {
                            todosIncludesNonHeader = true;
                        }
                    }
                }

                // Asks the page to scroll to the first row after the list is replaced.
                MessagingCenter.Send<object, object>(this, "HabitsTodoScrollTo", 0);

                SetWeekCompleted();
                SetFooter(todosIncludesNonHeader);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        async void RefreshTapped(object obj)
        {
            try
            {
                await ExecuteLoadItemsCommand();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        void SetWeekCompleted()
        {
            // For example 45 gives a value of 0.45 and the text "Week 45%"; zero or less gives a
            // value of 0.
            var pct = HabitsHelper.WeekCompletePercentage();
            WeekCompleteValue = (pct > 0) ? Convert.ToDouble(pct) / Convert.ToDouble(100) : 0;
            WeekComplete = "Week " + pct.ToString() + "%";
        }

        /// <summary>
        /// Keeps at most one footer row: it is shown only when habits exist, the list holds nothing
        /// but headers and the loaded week is the current week; otherwise an existing footer is
        /// removed.
        /// </summary>
        void SetFooter(bool todosIncludesNonHeader)
        {
            var habits = App.Database.HabitList();
            if (habits != null && habits.Count() > 0 && todosIncludesNonHeader == false && ((App)App.Current).GlobalLoadedMonday == ((App)App.Current).GlobalCurrentMonday)
            {
                if (HabitTodos.Where(n => n.DisplayType == 4).Count() == 0)
                {
                    HabitTodos.Add(new HabitTodoDisplayModel { DisplayType = 4 });
                }
            }
            else
            {
                var exists = HabitTodos.Where(n => n.DisplayType == 4).FirstOrDefault();
                if (exists != null)
                {
                    HabitTodos.Remove(exists);
                }
            }
        }

        async void OnHabits(object obj)
        {
            try
            {
                // Forces a full reload when this page shows again after the habit page closes.
                _Loaded = false;

                await Shell.Current.Navigation.PushModalAsync(new HabitPage(0));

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

        async void OnFilters(object obj)
        {
            // Leaves _Loaded as it is, so coming back reloads only if OnAppearing finds one of its
            // App flags set.
            await Shell.Current.Navigation.PushModalAsync(new WeekSettingsPage());
        }

        async void CurrentWeekTapped(object obj)
        {
            try
            {
                await ExecuteLoadItemsCommand(true);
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

        async void PreviousWeekTapped(object obj)
        {
            try
            {
                await ExecuteLoadItemsCommand(false, true);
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

        async void NextWeekTapped(object obj)
        {
            try
            {
                await ExecuteLoadItemsCommand(false, false, true);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        async void DoneTapped(HabitTodoDisplayModel calendarTable)
        {
            try
            {
                // Only habit-entry rows open the update page; headers, greeting and footer taps do
                // nothing.
                if (calendarTable.DisplayType == 2)
                {
                    ((App)App.Current).GlobalHabitTodoCalendarID = calendarTable.CalendarID;
                    // The row is turned into a CalendarModel through JSON, so properties with
                    // matching names are copied into a separate object for the update page.
                    await Shell.Current.Navigation.PushAsync(new WeekUpdatePage(JsonConvert.DeserializeObject<CalendarModel>(JsonConvert.SerializeObject(calendarTable))));
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        /// <summary>
        /// Patches the row for one calendar entry after it was edited, using a freshly grouped copy
        /// of the week to decide whether the row is removed, replaced or moved.
        /// </summary>
        void UpdateTodos(int calendarID)
        {
            try
            {
                // The work runs later on the main thread, so the surrounding try covers only the
                // scheduling call.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var user = App.Database.UserGet();

                    // Snapshot taken before any change, so the checks below compare against the
                    // list as it was shown.
                    var currentTodos = new List<HabitTodoDisplayModel>(HabitTodos);

                    var oldTodo = HabitTodos.Where(n => n.CalendarID == calendarID).FirstOrDefault();

                    var calendarEntries = App.Database.GetCalendarEntries(((App)App.Current).GlobalLoadedMonday, ((App)App.Current).GlobalLoadedMonday.AddDays(7));

                    var updatedTodos = CalendarHelper.HabitTodoGroups(calendarEntries, ((App)App.Current).GlobalLoadedMonday, user.SettingWeekPageShowCompletedHabits, user.SettingWeekPageShowFutureHabits).ToList();

                    var newTodo = updatedTodos.Where(n => n.CalendarID == calendarID).FirstOrDefault();

                    // The entry no longer appears in the regrouped rows, for example because
                    // completed habits are hidden, so its row goes.
                    if (oldTodo != null && newTodo == null)
                    {
                        // switch status to not completed, removes row
                        HabitTodos.Remove(oldTodo);
                    }
                    else if (newTodo != null && currentTodos.Exists(n => n.CalendarID == newTodo.CalendarID && n.Date == newTodo.Date))
                    {
                        // switch status to completed, updates row
                        HabitTodos[HabitTodos.IndexOf(oldTodo)] = newTodo;
                    }
                    else if (newTodo != null && currentTodos.Exists(n => n.CalendarID == newTodo.CalendarID && n.Date != newTodo.Date))
                    {
                        // date was changed in calendar entry, switch status to completed, insert row
                        HabitTodos.Remove(oldTodo);
                        // An entry that was not in the list before falls through all three cases,
                        // so no row is added for it here; only headers, percentage and footer are
                        // refreshed.
                        TodosInsertItem(newTodo, currentTodos);
                    }
                    
                    SetWeekCompleted();

                    // Headers are replaced so their per-day content matches the regrouped rows.
                    TodosUpdateHeaders(updatedTodos);

                    SetFooter(updatedTodos.Exists(n => n.DisplayType != 1));

                });
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        /// <summary>
        /// Finds the position for a row under its day header. If the day had no entries, it goes
        /// right after the header; otherwise the day's entries plus the new one are sorted the way
        /// the week page sorts them and the new row's rank gives the offset.
        /// </summary>
        void TodosInsertItem(HabitTodoDisplayModel newTodo, List<HabitTodoDisplayModel> currentTodos)
        {
            var newTodoHeader = HabitTodos.Where(n => n.DisplayType == 1 && n.Date == newTodo.Date).FirstOrDefault();
            // With no header for that date IndexOf gives -1, so the offset counts from the start
            // of the list.
            int headerIndex = HabitTodos.IndexOf(newTodoHeader);

            var fullTodosForDay = currentTodos.Where(n => n.DisplayType == 2 && n.Date == newTodo.Date).ToList();

            if (newTodoHeader != null && (fullTodosForDay == null || fullTodosForDay.Count == 0))
            {
                HabitTodos.Insert((headerIndex + 1), newTodo);
            }
            else
            {
                var user = App.Database.UserGet();

                fullTodosForDay.Add(newTodo);

                if (user.SettingWeekPageSort == 1)
                {
                    fullTodosForDay = fullTodosForDay.OrderBy(n => n.GroupName).ThenBy(n => n.HabitName).ToList();
                }
                else
                {
                    fullTodosForDay = fullTodosForDay.OrderBy(n => n.HabitName).ToList();
                }

                var thisIndex = fullTodosForDay.IndexOf(newTodo);

                // For example, with the header at index 5 and the new row ranked second among
                // three, it is inserted at 5 + 1 + 1 = 7.
                HabitTodos.Insert((headerIndex + thisIndex + 1), newTodo);
            }
        }

        /// <summary>
        /// For each regrouped header, the first current row with the same date is replaced by it;
        /// dates without a current row are skipped, so no header is added here.
        /// </summary>
        void TodosUpdateHeaders(List<HabitTodoDisplayModel> updatedTodos)
        {
            updatedTodos = updatedTodos.Where(n => n.DisplayType == 1).ToList();
            foreach (var header in updatedTodos)
            {
                var oldHeader = HabitTodos.Where(n => n.Date == header.Date).FirstOrDefault();
                if (oldHeader != null)
                {
                    HabitTodos[HabitTodos.IndexOf(oldHeader)] = header;
                }
            }
        }

    }
}
