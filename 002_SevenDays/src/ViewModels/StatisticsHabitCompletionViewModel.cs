/*
 * Builds one row per habit from the local database, ordered by habit name, each showing the
 * habit's group name and a chart from MicroChartHelper.CreateHabitChart. Each load, whether on
 * appearance or through LoadItemsCommand, clears and rebuilds the whole list.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SevenDays.ViewModels
{
    public class StatisticsHabitCompletionViewModel : BaseViewModel
    {
        public ObservableCollection<StatisticsHabitCompletionModel> StatsModel { get; }
        public Command LoadItemsCommand { get; }

        public StatisticsHabitCompletionViewModel()
        {
            StatsModel = new ObservableCollection<StatisticsHabitCompletionModel>();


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
                // Groups are read once so that each habit's group name is looked up in memory.
                List<GroupModel> groupList = App.Database.GroupGetList().OrderBy(n => n.Name).ToList();
                List<HabitModel> habitList = App.Database.HabitList().OrderBy(n => n.Name).ToList();

                StatsModel.Clear();

                foreach (HabitModel h in habitList)
                {
                    StatsModel.Add(new StatisticsHabitCompletionModel
                    {
                        GroupName = groupList.Where(n => n.GroupID == h.GroupID).FirstOrDefault().Name,
                        Name = h.Name,
                        StatLineChart = MicroChartHelper.CreateHabitChart(h)
                    });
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
