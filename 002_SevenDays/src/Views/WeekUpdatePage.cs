/*
 * Lets the user record one habit's calendar entry for one day: completing it, counting toward a
 * numeric goal, marking it holiday or failed, resetting it, moving it to another day of the loaded
 * week, and entering a metric value. OnAppearing builds the screen from the CalendarModel passed
 * to the constructor plus database lookups. The +/- handlers only change the on-screen counter and
 * progress ring; nothing is saved until Done is tapped. Each status-changing handler writes
 * through App.Database, stores the entry's CalendarID in the app-wide GlobalHabitTodoCalendarID,
 * pops the page, then runs LogStats to upload streak figures when online. IsBusy serves as a
 * re-entry guard on the handlers.
 */
using Microcharts;
using Microcharts.Forms;
using SevenDays.CustomElements;
using SevenDays.Helpers;
using SevenDays.Models;
using Syncfusion.XForms.ProgressBar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    public partial class WeekUpdatePage : ContentPage
    {
        /// <summary>
        /// The entry being edited; Move and the metric Entry mutate this instance directly before
        /// saving it, so its fields can differ from the stored row until those saves run.
        /// </summary>
        private CalendarModel _CalendarModel;
        /// <summary>
        /// Set only when the habit tracks a metric; used to word the Entry placeholder.
        /// </summary>
        string MetricName;

        public WeekUpdatePage(CalendarModel calendarModel)
        {
            InitializeComponent();
            _CalendarModel = calendarModel;
            Title = _CalendarModel.HabitName;
        }

        /// <summary>
        /// Handlers are async void, so every failure is caught here and shown as an alert instead
        /// of escaping to the caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                GreyOutMoveDays();
                ShowMetricTracking();

                // Reset is offered only once the entry has a status of 1 or greater.
                if (_CalendarModel.Status >= 1)
                {
                    ButtonReset.IsVisible = true;
                }

                LabelGoal.Text = "Goal: " + _CalendarModel.Goal.ToString();
                LabelCurrent.Text = _CalendarModel.Total.ToString();

                // A goal of 1 needs a single tap, so the counter controls are hidden and the
                // progress ring is not set in this branch.
                if (_CalendarModel.Goal == 1)
                {
                    ButtonDone.Text = "Complete";
                    StackLayoutIncrement.IsVisible = false;
                }
                else
                {
                    ButtonDone.Text = "Update";
                    StackLayoutIncrement.IsVisible = true;
                    // Ring shows Total against Goal as a whole-number percentage from
                    // GeneralHelper.CalcPercentageInt.
                    SFCircProgressCompleted.Progress = GeneralHelper.CalcPercentageInt(_CalendarModel.Total, _CalendarModel.Goal);

                    // The larger step buttons appear only when the increment exceeds 1; for
                    // example Goal 10 and GoalIncrement 5 show "+ 5" and "- 5".
                    if (_CalendarModel.Goal > 1 && _CalendarModel.GoalIncrement > 1)
                    {
                        ButtonAddIncrement.Text = "+ " + _CalendarModel.GoalIncrement.ToString();
                        ButtonSubtractIncrement.Text = "- " + _CalendarModel.GoalIncrement.ToString();
                        ButtonAddIncrement.IsVisible = true;
                        ButtonSubtractIncrement.IsVisible = true;
                    }
                }

                // The habit row is fetched again here, separately from the fetch in
                // ShowMetricTracking, to draw the progress chart.
                HabitModel habit = App.Database.HabitGet(_CalendarModel.HabitID);
                ChartViewProgress.Chart = MicroChartHelper.CreateHabitChart(habit);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        /// <summary>
        /// Shows the metric section only for habits with a MetricID above 0, and prefills the Entry
        /// from the stored row rather than from _CalendarModel, so a value saved earlier by
        /// EntryMetric_TextChanged reappears when the page opens.
        /// </summary>
        private void ShowMetricTracking()
        {
            HabitModel habit = App.Database.HabitGet(_CalendarModel.HabitID);
            if (habit.MetricID > 0)
            {
                MetricModel metric = App.Database.MetricGet(habit.MetricID);
                MetricName = metric.Name;
                EntryMetric.Placeholder = "Enter number of " + MetricName.ToLower() + " here";

                CalendarModel storedEntry = App.Database.GetCalendarEntry(_CalendarModel.CalendarID);
                if (storedEntry.Metric != null)
                {
                    // Setting Text raises TextChanged, which writes the same value back through
                    // EntryMetric_TextChanged.
                    EntryMetric.Text = storedEntry.Metric.ToString();
                }
                StackLayoutMetricTracking.IsVisible = true;

            }
            else
            {
                StackLayoutMetricTracking.IsVisible = false;
            }
        }

        /// <summary>
        /// Disables the move button of every day in the loaded week that already holds an entry for
        /// this habit, including this entry's own day, so an entry cannot be moved onto an occupied
        /// day.
        /// </summary>
        private void GreyOutMoveDays()
        {
            // The week is read starting at App.GlobalLoadedMonday, with GlobalLoadedMonday plus
            // seven days as the upper bound, then filtered to this habit.
            List<CalendarModel> weekEntries = App.Database.GetCalendarEntries(((App)Application.Current).GlobalLoadedMonday, ((App)Application.Current).GlobalLoadedMonday.AddDays(7)).Where(n => n.HabitID == _CalendarModel.HabitID)
                .ToList();

            foreach (CalendarModel entry in weekEntries)
            {
                // Depends on the XAML naming its buttons "ButtonMoveDay" followed by the number
                // CalendarHelper.DayStringToDayofWeek returns for the entry's Day string.
                Button button = (Button)this.FindByName("ButtonMoveDay" + CalendarHelper.DayStringToDayofWeek(entry.Day).ToString());
                button.BackgroundColor = Color.Gray;
                button.IsEnabled = false;
            }
        }

        /// <summary>
        /// Saves the counter as the entry's total. The button reads "Complete" either from
        /// OnAppearing when Goal is 1 or from the +/- handlers when the counter equals Goal, and in
        /// that case Goal itself is saved.
        /// </summary>
        private async void ButtonDone_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;

                int total;
                if(ButtonDone.Text == "Complete")
                {
                    total = _CalendarModel.Goal;
                }
                else
                {
                    // Text that fails to parse leaves total at 0.
                    int.TryParse(LabelCurrent.Text, out total);
                                        
                    // A partial count puts the entry back into Pending before its total is stored.
                    if(total != _CalendarModel.Goal)
                    {
                        App.Database.SetStatusCalendarEntry(_CalendarModel.CalendarID, (int)SevenDaysConstants.CalendarStatus.Pending);
                    }                    
                }                

                App.Database.UpdateTotalCalendarEntry(_CalendarModel.CalendarID, total);
                IsBusy = false;

                ((App)Application.Current).GlobalHabitTodoCalendarID = _CalendarModel.CalendarID;

                // The user's hour offset is refreshed only when it differs from the device's
                // current offset, and both the local save and the API call happen only with
                // internet access, so an offline change is left unsaved and is noticed again on a
                // later tap.
                UserModel user = App.Database.UserGet();
                if (user.TimeHourOffset != GeneralHelper.CurrentTimeHoursOffset())
                {
                    user.TimeHourOffset = GeneralHelper.CurrentTimeHoursOffset();
                    if (GeneralHelper.HasInternetAccess())
                    {
                        App.Database.UserUpdate(user);
                        await APIHelper.UserSetTimeHourOffset(user);
                    }                    
                }

                // The page is popped first; LogStats and the rating logic still run afterwards in
                // this handler.
                await Shell.Current.Navigation.PopAsync();
                await LogStats();

                // The rating prompt is requested whether or not the log line could be sent.
                if (PaymentHelper.ShowRatingRequest())
                {
                    if (GeneralHelper.HasInternetAccess())
                    {
                        await GeneralHelper.Logs("2|" + _CalendarModel.HabitName + ",200|"); //Represents that a review request will be shown
                    }
                    DependencyService.Get<IRequestRating>().ReqRating();
                }
                else
                {
                    if (GeneralHelper.HasInternetAccess())
                    {
                        await GeneralHelper.Logs("2|" + _CalendarModel.HabitName);
                    }
                }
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
        /// Builds the headline stats for the loaded week. The day streak is calculated over all
        /// entries up to today, and the week streak over entries dated before the week after
        /// today's, counting back from this week's Monday in 7-day steps. Both read the
        /// "currentstreak" value from StatisticsHelper.CalcStreak's key/value list, and the result
        /// is uploaded only when online.
        /// </summary>
        private async Task LogStats()
        {
            FriendsStatsModel stats = new FriendsStatsModel();
            stats.Week = ((App)Application.Current).GlobalLoadedMonday;
            stats.WeekComplete = HabitsHelper.WeekCompletePercentage();

            // Drops the time of day so today compares as a plain date against entry dates.
            DateTime today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

            List<CalendarModel> allCompleteEntries = App.Database.CalendarEntriesAtleastOneComplete();
            List<CalendarModel> allIncompleteEntries = App.Database.CalendarEntriesAtleastOneIncomplete();
            // Lower bound for both streak walks, taken from today and the two entry lists.
            DateTime minDate = CalendarHelper.GetMinDate(today, allCompleteEntries, allIncompleteEntries);

            List<KeyValueModel> streak = StatisticsHelper.CalcStreak(allCompleteEntries, allIncompleteEntries, today, minDate, "Day", 1);

            stats.DayStreak = Convert.ToInt32(streak.Where(n => n.Key == "currentstreak").FirstOrDefault().Value);

            // Entries are cut off at the Monday CalendarHelper.GetMonday returns for today plus
            // seven days, so later weeks already planned do not affect the week streak.
            streak = StatisticsHelper.CalcStreak(allCompleteEntries.Where(n => n.Date < (CalendarHelper.GetMonday(today).AddDays(7))).ToList(), allIncompleteEntries.Where(n => n.Date < (CalendarHelper.GetMonday(today).AddDays(7))).ToList(), CalendarHelper.GetMonday(today), minDate, "Week", 7);
            stats.WeekStreak = Convert.ToInt32(streak.Where(n => n.Key == "currentstreak").FirstOrDefault().Value);

            if (GeneralHelper.HasInternetAccess())
            {
                await APIHelper.HeadlineStatsUpsert(stats);
            }
        }

        /// <summary>
        /// Marks the entry as Holiday, then follows the same close-and-log sequence as the other
        /// status handlers.
        /// </summary>
        private async void ButtonHoliday_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;

                App.Database.SetStatusCalendarEntry(_CalendarModel.CalendarID, (int)SevenDaysConstants.CalendarStatus.Holiday);
                IsBusy = false;

                ((App)Application.Current).GlobalHabitTodoCalendarID = _CalendarModel.CalendarID;

                await Shell.Current.Navigation.PopAsync();
                await LogStats();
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
        /// A ClassId of 0, or one that does not parse (TryParse yields 0), steps down by 1; any
        /// other ClassId steps down by GoalIncrement. The result is floored at 0, so 3 minus an
        /// increment of 5 shows 0.
        /// </summary>
        private void ButtonSubtract_Clicked(object sender, EventArgs e)
        {      
            try
            {                
                if (IsBusy)
                    return;

                IsBusy = true;

                int classId;
                int.TryParse(((Button)sender).ClassId, out classId);

                int currentValue;
                int.TryParse(LabelCurrent.Text, out currentValue);
                if(classId == 0)
                {
                    currentValue--;
                }
                else
                {
                    currentValue = currentValue - _CalendarModel.GoalIncrement;
                }
                
                if(currentValue < 0)
                {
                    currentValue = 0;
                }
                LabelCurrent.Text = currentValue.ToString();                                
                // The duration is set before Progress so the ring animates to the new value.
                SFCircProgressCompleted.AnimationDuration = 500;
                SFCircProgressCompleted.Progress = GeneralHelper.CalcPercentageInt(currentValue, _CalendarModel.Goal);

                // The button text chosen here decides what ButtonDone_Clicked saves.
                if(currentValue == _CalendarModel.Goal)
                {
                    ButtonDone.Text = "Complete";
                }
                else
                {
                    ButtonDone.Text = "Update";
                }
                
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
        /// Mirrors ButtonSubtract_Clicked but caps at Goal; with Goal 10, a current 8 plus an
        /// increment of 5 gives 13, shown as 10, and Done switches to "Complete".
        /// </summary>
        private void ButtonAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;
                                
                int classId;
                int.TryParse(((Button)sender).ClassId, out classId);

                int currentValue;
                int.TryParse(LabelCurrent.Text, out currentValue);
                if (classId == 0)
                {
                    currentValue++;
                }
                else
                {
                    currentValue = currentValue + _CalendarModel.GoalIncrement;
                }


                if (currentValue > _CalendarModel.Goal)
                {
                    currentValue = _CalendarModel.Goal;
                }
                LabelCurrent.Text = currentValue.ToString();
                                                
                SFCircProgressCompleted.AnimationDuration = 500;
                SFCircProgressCompleted.Progress = GeneralHelper.CalcPercentageInt(currentValue, _CalendarModel.Goal);

                if (currentValue == _CalendarModel.Goal)
                {
                    ButtonDone.Text = "Complete";
                }
                else
                {
                    ButtonDone.Text = "Update";
                }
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
        /// Marks the entry as Failed, then closes the page and logs stats like the other status
        /// handlers.
        /// </summary>
        private async void ButtonFailed_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;

                App.Database.SetStatusCalendarEntry(_CalendarModel.CalendarID, (int)SevenDaysConstants.CalendarStatus.Failed);
                IsBusy = false;

                ((App)Application.Current).GlobalHabitTodoCalendarID = _CalendarModel.CalendarID;

                await Shell.Current.Navigation.PopAsync();
                await LogStats();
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
        /// Moves the entry by the difference between the tapped button's day number and the entry's
        /// current day number, keeping it inside the same week.
        /// </summary>
        private async void ButtonMove_Clicked(object sender, EventArgs e)
        {
            // A second tap while the first move is still closing the page is ignored.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;

                // DayOfWeek counts Sunday as 0, so this gives Sunday 1, Monday 2 and Saturday 7.
                int fromDay = Convert.ToInt32(_CalendarModel.Date.DayOfWeek) + 1;
                
                // When Sunday's number matches DayList.Sunday it becomes 8, placing it after
                // Saturday so the shift stays within a Monday-started week.
                if (fromDay == (int)SevenDaysConstants.DayList.Sunday)
                    fromDay = 8;                

                int toDay;
                int.TryParse(((Button)sender).ClassId, out toDay);

                // Example: a Wednesday entry gives fromDay 4; tapping a button with ClassId 6
                // gives a shift of 2, so the entry lands on Friday.
                int dayShift = toDay - fromDay;
                DateTime newDate = _CalendarModel.Date.AddDays(dayShift);
                // OriginalDate is captured only on the first move, so repeated moves keep the day
                // the entry was first scheduled.
                if (_CalendarModel.OriginalDate == null)
                {
                    _CalendarModel.OriginalDate = _CalendarModel.Date;
                }

                _CalendarModel.Date = newDate;
                // Day holds the current culture's full day name, the same field GreyOutMoveDays
                // reads back through CalendarHelper.DayStringToDayofWeek.
                _CalendarModel.Day = newDate.ToString("dddd");
                App.Database.SaveCalendarEntry(_CalendarModel, true);

                ((App)Application.Current).GlobalHabitTodoCalendarID = _CalendarModel.CalendarID;

                await Shell.Current.Navigation.PopAsync();
                await LogStats();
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
        /// Sends the entry back to incomplete through the database, then closes the page and logs
        /// stats.
        /// </summary>
        private async void ButtonReset_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;

                App.Database.MarkIncompleteCalendarEntry(_CalendarModel.CalendarID);
                IsBusy = false;

                ((App)Application.Current).GlobalHabitTodoCalendarID = _CalendarModel.CalendarID;

                await Shell.Current.Navigation.PopAsync();
                await LogStats();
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
        /// Saves the metric on every text change. Blank text stores null, and text that fails to
        /// parse stores 0 because TryParse outputs 0. Any exception is dropped without an alert.
        /// </summary>
        private void EntryMetric_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {                
                if (string.IsNullOrWhiteSpace(EntryMetric.Text))
                {
                    _CalendarModel.Metric = null;
                }
                else
                {
                    decimal metricValue;
                    decimal.TryParse(EntryMetric.Text, out metricValue);
                    _CalendarModel.Metric = metricValue;
                }
                                
                App.Database.CalendarEntryUpdateMetric(_CalendarModel);                
            }
            catch
            {

            }
        }

        /// <summary>
        /// PushAsync is not awaited, so finally clears IsBusy as soon as the push has started.
        /// </summary>
        private void ButtonMetricCharts_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;                
                Shell.Current.Navigation.PushAsync(new StatisticsHabitMetricsPage());
            }
            catch (Exception ex)
            {
                IsBusy = false;                
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
