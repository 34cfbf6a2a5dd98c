/*
 * Lets the user list, add, rename and delete metrics, and can attach a newly created metric to a
 * habit. The constructor loads metrics from App.Database into the collection view. Saving adds a
 * custom metric; when a habit ID above zero was given, it assigns that metric to the habit, sends
 * "HabitPageRefresh" and closes the modal, and otherwise it reloads the list. Deleting is refused
 * while any habit uses the metric. Edits made in the list's entries are written back to the
 * database as they happen.
 */
using Acr.UserDialogs;
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class MetricsPage : ContentPage
    {
        private int HabitID;
        private List<MetricModel> Metrics;
        /// <summary>
        /// Stays false until the constructor has loaded the list, so the entry handler ignores
        /// change events raised while the list is first bound.
        /// </summary>
        private bool _loaded = false;

        public MetricsPage(int habitID = 0, bool showExistingMetrics = true)
        {
            InitializeComponent();
            HabitID = habitID;
            StackLayoutExistingMetrics.IsVisible = showExistingMetrics;
            LoadMetrics();
            _loaded = true;
        }

        private void LoadMetrics()
        {
            Metrics = App.Database.MetricList();
            // Drops metrics with ID 0 and sorts the rest by name. The result is kept in Metrics so
            // the rename handler can find items by ID.
            Metrics = Metrics.Where(n => n.MetricID != 0).OrderBy(n => n.Name).ToList();
            CollectionViewMetrics.ItemsSource = Metrics;
        }


        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                // The pop is not awaited, so IsBusy is reset as soon as the pop starts, and errors
                // raised later by the pop are not caught here.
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

        private void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                if (String.IsNullOrWhiteSpace(EntryMetricName.Text))
                {
                    DisplayAlert("Metric", "Please enter a metric name.", "Close");

                }
                else
                {
                    var metricName = EntryMetricName.Text.Trim();
                    var newMetric = new MetricModel
                    {
                        Name = metricName,
                        Group = Models.Enums.GroupType.Custom
                    };

                    App.Database.MetricAdd(newMetric);

                    var metrics = App.Database.MetricList();

                    if (HabitID > 0)
                    {
                        var habit = App.Database.HabitGet(HabitID);
                        // MetricAdd's result is not used, so the new metric's ID is found by
                        // matching the trimmed name. If several metrics share that name, the first
                        // in MetricList order is taken.
                        habit.MetricID = metrics.Where(n => n.Name == metricName).FirstOrDefault().MetricID;

                        App.Database.HabitUpdate(habit);

                        MessagingCenter.Send<object, object>(this, "HabitPageRefresh", null);
                    }
                    IsBusy = false;

                    // Clear out the metric entry
                    EntryMetricName.Text = "";

                    // Refresh the ui
                    if (HabitID > 0)
                    {
                        // Go back to habitPage
                        Shell.Current.Navigation.PopModalAsync();
                    }
                    else
                    {
                        // With no habit to return to, the page stays open and the list is reloaded
                        // so the new metric appears in sorted position.
                        LoadMetrics();
                    }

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


        public void OnDelete(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                int metricID;

                // The metric ID comes from the button's ClassId. If it does not parse, metricID
                // stays 0 and both the habit count and the delete run against ID 0.
                int.TryParse(((Button)sender).ClassId, out metricID);

                var habitCount = App.Database.HabitList()
                    .Where(n => n.MetricID == metricID).Count();

                // Deletion only proceeds when no habit references the metric. For example, two
                // habits using it give habitCount 2, and the alert is shown instead.
                if (habitCount == 0)
                {
                    App.Database.MetricDelete(metricID);
                    LoadMetrics();
                }
                else
                {
                    DisplayAlert("Delete Metric", "You cannot delete a metric assigned to 1 or more habits.", "Close");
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

        private void CustomEntryNoBorder_TextChanged(object sender, FocusEventArgs e)
        {
            try
            {
                if (!_loaded)
                {
                    return;
                }

                var entry = (CustomElements.CustomEntryNoBorder)sender;
                int metricID;
                int.TryParse(entry.ClassId, out metricID);
                string metricName = entry.Text;

                var metric = Metrics.Where(n => n.MetricID == metricID).FirstOrDefault();
                // Empty text is not saved, so clearing an entry leaves the stored name unchanged.
                // Any other change updates the in-memory item and calls MetricUpdate on every
                // keystroke.
                if (metric != null && metricName.Length > 0)
                {
                    metric.Name = metricName;
                    App.Database.MetricUpdate(metric);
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
    }
}
