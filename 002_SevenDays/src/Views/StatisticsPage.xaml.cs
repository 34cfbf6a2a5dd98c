/*
 * Fills the statistics screen each time it appears. It shows day and week streaks, a ten-week
 * completion line chart and a twelve-month goal completion chart, sets which drill-down buttons
 * are enabled, and lights up earned award badges. OnAppearing runs the loaders in a fixed order
 * under the page's IsBusy flag. LoadAwards reads the best week streak back out of the label text
 * that LoadStreaks writes, so streaks must load first. The three tap handlers push detail pages
 * and share IsBusy with the loaders, so taps during a pending push or reload are ignored.
 */
using SevenDays.Enums;
using SevenDays.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Microcharts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsPage : ContentPage
    {
        /// <summary>
        /// Image file given to an award icon once that award is earned.
        /// </summary>
        private string GoldShield = "iconshieldgoldwithstar.png";
        /// <summary>
        /// Prefix for both best-streak labels; LoadAwards strips this exact text to parse the
        /// number back, so both uses must stay identical.
        /// </summary>
        private string BestStreakSubText = "Best Streak: ";
        public StatisticsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lifecycle overrides cannot return Task, so this is async void; any exception from the
        /// loaders is caught and shown as an alert instead of escaping.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Stops a second reload from overlapping one still awaiting if the page reappears
                // quickly.
                if (IsBusy) { return; }
                IsBusy = true;
                
                // LoadAwards at the end parses LabelBestWeekStreak, which only has its value after
                // this call.
                LoadStreaks();
                LoadProgress();
                LoadGoalCompletion();
                EnableButtons();
                LoadAwards();

                if (GeneralHelper.HasInternetAccess())
                {
                    // The log call is attempted only when internet access is reported.
                    await GeneralHelper.Logs("40|");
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
        /// Every threshold is tested on its own, so reaching a higher tier also turns on all lower
        /// tiers of that group; nothing here turns an award back off.
        /// </summary>
        private void LoadAwards()
        {
            List<Models.HabitModel> hab = App.Database.HabitList();
            int completedEntries = App.Database.CalendarEntriesTotalComplete();
            List<Models.GoalModel> glist = App.Database.GoalList();
            // If the label text does not parse, beststreak stays 0 and awards 7 to 9 stay off;
            // e.g. "Best Streak: 5" parses to 5 and turns on awards 7 and 8.
            _ = int.TryParse(LabelBestWeekStreak.Text.Replace(BestStreakSubText, ""), out int beststreak);

            if (hab.Count >= 1) { AwardOn(1); }
            if (hab.Count >= 5) { AwardOn(2); }
            if (hab.Count >= 10) { AwardOn(3); }
            if (completedEntries >= 20) { AwardOn(4); }
            if (completedEntries >= 50) { AwardOn(5); }
            if (completedEntries >= 100) { AwardOn(6); }
            if (beststreak >= 1) { AwardOn(7); }
            if (beststreak >= 4) { AwardOn(8); }
            if (beststreak >= 12) { AwardOn(9); }
            if (glist.Count() >= 1) { AwardOn(10); }
            if (glist.Count() >= 5) { AwardOn(11); }
            if (glist.Count() >= 10) { AwardOn(12); }
            // Status is stored as an int, so the enum is cast to compare; awards 13 to 15 count
            // only completed goals, unlike 10 to 12 which count all goals.
            if (glist.Where(n => n.Status == (int)GoalStatusEnum.Complete).Count() >= 5) { AwardOn(13); }
            if (glist.Where(n => n.Status == (int)GoalStatusEnum.Complete).Count() >= 10) { AwardOn(14); }
            if (glist.Where(n => n.Status == (int)GoalStatusEnum.Complete).Count() >= 50) { AwardOn(15); }
        }

        /// <summary>
        /// Finds the three controls by the XAML naming pattern AwardNIcon, AwardNHeader and
        /// AwardNDesc; e.g. award 4 looks up "Award4Icon". The award numbers used in LoadAwards
        /// must match names defined in the page markup.
        /// </summary>
        private void AwardOn(int award)
        {
            Image awardicon = (Image)this.FindByName("Award" + award.ToString() + "Icon");
            awardicon.Source = GoldShield;
            Label awardheader = (Label)this.FindByName("Award" + award.ToString() + "Header");
            awardheader.Style = (Style)Application.Current.Resources["StyleAwardHeaderOn"];
            Label awarddesc = (Label)this.FindByName("Award" + award.ToString() + "Desc");
            awarddesc.Style = (Style)Application.Current.Resources["StyleAwardDescOn"];
        }

        private void EnableButtons()
        {
            List<Models.HabitModel> hablist = App.Database.HabitList();
            // With no habits, all three drill-down buttons are disabled; the metrics button
            // additionally needs at least one habit whose MetricID is above zero.
            if (hablist != null && hablist.Count() > 0)
            {
                ButtonIndividualHabitStreaks.IsEnabled = true;
                ButtonIndividualHabitCompletion.IsEnabled = true;
                if (hablist.Where(n => n.MetricID > 0).Count() > 0)
                {
                    ButtonIndividualHabitMetrics.IsEnabled = true;
                }
                else
                {
                    ButtonIndividualHabitMetrics.IsEnabled = false;
                }
            }
            else
            {
                ButtonIndividualHabitStreaks.IsEnabled = false;
                ButtonIndividualHabitCompletion.IsEnabled = false;
                ButtonIndividualHabitMetrics.IsEnabled = false;
            }
        }

        /// <summary>
        /// The query spans from nine weeks before the current Monday to the Monday after it, which
        /// is exactly the ten weeks the loop buckets.
        /// </summary>
        private void LoadProgress()
        {
            ChartEntry[] entries = new ChartEntry[10];
            DateTime week = CalendarHelper.GetMonday(DateTime.Now);
            List<Models.CalendarModel> results = App.Database.GetCalendarEntries(week.AddDays(-7 * 9), week.AddDays(7));
            int total = 0;
            int complete = 0;
            // Walks backwards from the current week, filling the array from its end so the chart
            // runs oldest to newest: i = 10 is the current Monday's week and i = 1 starts 63 days
            // earlier.
            for (int i = 10; i >= 1; i--)
            {
                // Holiday entries are left out of the denominator; e.g. 14 entries with 2 holidays
                // and 6 complete pass 6 and 12 to CalcPercentageInt.
                total = results.Where(n => n.Date >= week && n.Date < week.AddDays(7) && n.Status != (int)SevenDaysConstants.CalendarStatus.Holiday).Count();
                complete = GeneralHelper.CalcPercentageInt(results.Where(n => n.Date >= week && n.Date < week.AddDays(7) && n.Status == (int)SevenDaysConstants.CalendarStatus.Complete).Count(), total, 0);
                ChartEntry entry = new ChartEntry((float)complete)
                {
                    Label = week.ToString(LanguageHelper.DateFormat()),
                    ValueLabel = complete.ToString() + "%",
                    ValueLabelColor = SKColors.Gray
                };
                // Colours go in pairs of weeks, with the two newest weeks (i = 9 and 10) sharing
                // the first colour.
                if (i >= 9 && i <= 10) { entry.Color = SKColor.Parse("#787aff"); }
                else if (i >= 7 && i <= 8) { entry.Color = SKColor.Parse("#36BBE1"); }
                else if (i >= 5 && i <= 6) { entry.Color = SKColor.Parse("#28CD41"); }
                else if (i >= 3 && i <= 4) { entry.Color = SKColor.Parse("#FFDC28"); }
                else if (i >= 1 && i <= 2) { entry.Color = SKColor.Parse("#E15E0D"); }
                entries[i - 1] = entry;
                // Steps back one week after storing, so the next iteration buckets the preceding
                // Monday-to-Sunday range.
                week = week.AddDays(-7);
            }

            // Fixing the scale to 0–100 keeps weeks comparable instead of letting the chart
            // autoscale; labels are larger on displays 1500 or more pixels tall.
            LineChart chart = new LineChart
            {
                Entries = entries,
                LineSize = 10,
                MinValue = 0,
                MaxValue = 100,
                AnimationDuration = new TimeSpan(0, 0, 2),
                LabelTextSize = DeviceDisplay.MainDisplayInfo.Height >= 1500 ? 35 : 24,
                EnableYFadeOutGradient = false,
                ValueLabelOrientation = Orientation.Horizontal,
                BackgroundColor = SKColors.Transparent
            };
            ChartViewProgress.Chart = chart;
        }

        private void LoadStreaks()
        {
            // Today is truncated to midnight so date comparisons ignore the time of day.
            DateTime today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            List<Models.CalendarModel> allcomplete = App.Database.CalendarEntriesAtleastOneComplete();
            List<Models.CalendarModel> allincomplete = App.Database.CalendarEntriesAtleastOneIncomplete();
            // Earliest date to scan back to, taken from both the complete and the incomplete
            // entries.
            DateTime mindate = CalendarHelper.GetMinDate(today, allcomplete, allincomplete);
            LoadStreakDays(
                allcomplete,
                allincomplete,
                today,
                mindate,
                "Day",
                1,
                LabelCurrentStreakDays,
                LabelCurrentStreakDaysText,
                SFCircProgressDayStreak,
                LabelBestDayStreak);
            // Week streaks start from a Monday and drop entries on or after next Monday, so each
            // step of 7 days lines up with calendar weeks and future weeks are ignored.
            mindate = CalendarHelper.GetMonday(CalendarHelper.GetMinDate(today, allcomplete, allincomplete));
            LoadStreakDays(
                allcomplete.Where(n => n.Date < CalendarHelper.GetMonday(today).AddDays(7)).ToList(),
                allincomplete.Where(n => n.Date < CalendarHelper.GetMonday(today).AddDays(7)).ToList(),
                CalendarHelper.GetMonday(today),
                mindate,
                "Week",
                7,
                LabelCurrentStreakWeeks,
                LabelCurrentStreakWeeksText,
                SFCircProgressWeekStreak,
                LabelBestWeekStreak);
        }

        /// <summary>
        /// Delegates the counting to StatisticsHelper.CalcStreak and expects its result to carry
        /// "currentstreak" and "beststreak" keys, then writes the number, its unit word, a progress
        /// ring and the best-streak label.
        /// </summary>
        private void LoadStreakDays(List<Models.CalendarModel> complete, List<Models.CalendarModel> incomplete, DateTime today, DateTime start, string period, int days, Label labelStreak, Label labelStreakText, Syncfusion.XForms.ProgressBar.SfCircularProgressBar progressBar, Label labelBestStreak)
        {
            int currentstreak = 0;
            int beststreak = 0;
            List<Models.KeyValueModel> results = StatisticsHelper.CalcStreak(complete,incomplete, today, start, period, days);
            currentstreak = Convert.ToInt32(results.Where(n => n.Key == "currentstreak").FirstOrDefault().Value);
            beststreak = Convert.ToInt32(results.Where(n => n.Key == "beststreak").FirstOrDefault().Value);
            labelStreak.Text = currentstreak.ToString();
            // Only a count of exactly 1 is singular; 0 and 2 both show the plural, e.g. "Weeks".
            labelStreakText.Text = currentstreak == 1 ? period : period + "s";
            // The ring shows the current streak against the best; e.g. current 3 and best 6 pass 3
            // and 6 to CalcPercentageInt.
            progressBar.Progress = GeneralHelper.CalcPercentageInt(currentstreak, beststreak, 0);
            labelBestStreak.Text = BestStreakSubText + beststreak.ToString();
        }

        /// <summary>
        /// The IsBusy check sits before the try, so an ignored tap returns without the finally
        /// clearing a flag that another operation still holds.
        /// </summary>
        private async void IndividualHabitStreaks_Tapped(object sender, EventArgs e)
        {
            if (IsBusy) { return; }
            try
            {
                IsBusy = true;
                await Shell.Current.Navigation.PushAsync(new Views.StatisticsHabitStreaksPage());
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so the finally clears IsBusy while it is still on
                // screen.
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void IndividualHabitCompletion_Tapped(object sender, EventArgs e)
        {
            if (IsBusy) { return; }
            try
            {
                IsBusy = true;
                await Shell.Current.Navigation.PushAsync(new Views.StatisticsHabitCompletionPage());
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

        private async void IndividualHabitMetrics_Tapped(object sender, EventArgs e)
        {
            if (IsBusy) { return; }
            try
            {
                IsBusy = true;
                await Shell.Current.Navigation.PushAsync(new Views.StatisticsHabitMetricsPage());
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
        /// Builds twelve monthly buckets ending with the current month, using the same backwards
        /// fill and 0–100 scale as LoadProgress.
        /// </summary>
        private void LoadGoalCompletion()
        {
            ChartEntry[] entries = new ChartEntry[12];
            DateTime firstOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            List<Models.GoalModel> results = App.Database.GoalList();
            foreach (Models.GoalModel item in results)
            {
                // Goals without a specific date are placed on the first day of their Year and
                // MonthID, so every goal falls into some month bucket; this changes the in-memory
                // items only.
                if (item.SpecificDate == null) { item.SpecificDate = new DateTime(item.Year, item.MonthID, 1); }
            }
            int total = 0;
            int complete = 0;
            for (int i = 12; i >= 1; i--)
            {
                // Unlike the weekly chart, every goal in the month counts toward the total
                // whatever its status.
                total = results.Where(n => n.SpecificDate >= firstOfMonth && n.SpecificDate < firstOfMonth.AddMonths(1)).Count();
                complete = GeneralHelper.CalcPercentageInt(results.Where(n => n.SpecificDate >= firstOfMonth && n.SpecificDate < firstOfMonth.AddMonths(1) && n.Status == (int)GoalStatusEnum.Complete).Count(), total, 0);
                ChartEntry entry = new ChartEntry((float)complete)
                {
                    Label = firstOfMonth.ToString("MMM yyyy"),
                    ValueLabel = complete.ToString() + "%",
                    ValueLabelColor = SKColors.Gray
                };
                // The three newest months share the first colour and the next three share the
                // second, then the older months go in pairs.
                if (i >= 10 && i <= 12) { entry.Color = SKColor.Parse("#787aff"); }
                else if (i >= 7 && i <= 9) { entry.Color = SKColor.Parse("#36BBE1"); }
                else if (i >= 5 && i <= 6) { entry.Color = SKColor.Parse("#28CD41"); }
                else if (i >= 3 && i <= 4) { entry.Color = SKColor.Parse("#FFDC28"); }
                else if (i >= 1 && i <= 2) { entry.Color = SKColor.Parse("#E15E0D"); }
                entries[i - 1] = entry;
                // AddMonths moves back one calendar month and keeps the day at 1, so each bucket
                // covers a whole month.
                firstOfMonth = firstOfMonth.AddMonths(-1);
            }
            LineChart chart = new LineChart
            {
                Entries = entries,
                LineSize = 10,
                MinValue = 0,
                MaxValue = 100,
                AnimationDuration = new TimeSpan(0, 0, 2),
                LabelTextSize = DeviceDisplay.MainDisplayInfo.Height >= 1500 ? 35 : 24,
                EnableYFadeOutGradient = false,
                ValueLabelOrientation = Orientation.Horizontal,
                BackgroundColor = SKColors.Transparent
            };
            // Replaces the chart each time the page appears, so the figures reflect the current
            // database state.
            ChartViewGoalCompletion.Chart = chart;
        }
    }
}
