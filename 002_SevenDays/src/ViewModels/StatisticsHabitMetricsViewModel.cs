/*
 * Builds one row per habit that has a metric, ordered by habit name, each showing the metric's
 * name and a chart from MicroChartHelper.CreateHabitMetricChart. Each load clears the list and
 * rebuilds it, and a habit whose chart comes back null gets no row.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SevenDays.ViewModels
{
    public class StatisticsHabitMetricsViewModel : BaseViewModel
    {
        public ObservableCollection<StatisticsHabitMetricsModel> StatsModel { get; }
        public Command LoadItemsCommand { get; }

        public StatisticsHabitMetricsViewModel()
        {
            StatsModel = new ObservableCollection<StatisticsHabitMetricsModel>();


            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        public async void OnAppearing()
        {
            await ExecuteLoadItemsCommand();
        }

        private async Task ExecuteLoadItemsCommand()
        {

            try
            {
                IsBusy = true;

                // Only habits with a MetricID above zero are charted, so a habit with MetricID 0
                // is left out.
                List<HabitModel> habitList = App.Database.HabitList().Where(n => n.MetricID > 0).OrderBy(n => n.Name).ToList();
                List<MetricModel> metricList = App.Database.MetricList();

                StatisticsHabitMetricsModel stat = null;

                StatsModel.Clear();

                foreach (HabitModel h in habitList)
                {
                    stat = new StatisticsHabitMetricsModel
                    {
                        MetricName = metricList.Where(n => n.MetricID == h.MetricID).FirstOrDefault().Name,
                        Name = h.Name,
                        StatLineChart = MicroChartHelper.CreateHabitMetricChart(h)
                    };

                    // A null chart means there is nothing to draw, so the row is left out.
                    if (stat.StatLineChart != null)
                    {
                       StatsModel.Add(stat);
                    }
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

    }
}
