/*
 * Shows every habit as display rows built by HabitsHelper.GroupHabits in one observable
 * collection. OnAppearing loads only the first time, and later loads come from pull-to-refresh or
 * a "HabitsPageRefresh" message. IsBusy and IsRefreshing drop any load requested while another is
 * running. A tapped row opens HabitPage for its HabitID. The new-habit command opens
 * SubscriptionPage or a blank HabitPage depending on PaymentHelper.ShowPaymentRequired.
 */
using Acr.UserDialogs;
using SevenDays.Enums;
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SevenDays.ViewModels
{
    public class HabitsViewModel : BaseViewModel
    {
        #region Variables
        /// <summary>
        /// Set to true on the first appearance and never cleared here. Later reloads therefore
        /// depend on the refresh command or the refresh message.
        /// </summary>
        private bool _Loaded = false;
        #endregion

        #region Properties
        public ObservableCollection<HabitsDisplayModel> Habits { get; set; }
        public Command OnRefreshCommand { get; set; }
        public Command LoadItemsCommand { get; }
        public Command<HabitsDisplayModel> ItemTapped { get; }
        public Command OnNewHabitCommand { get; }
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

        public HabitsViewModel()
        {
            Habits = new ObservableCollection<HabitsDisplayModel>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            OnRefreshCommand = new Command(RefreshTapped);
            ItemTapped = new Command<HabitsDisplayModel>(OnItemSelected);
            OnNewHabitCommand = new Command(OnNewHabit);
            // Any sender of this message causes a full reload, and errors are shown as an alert.
            MessagingCenter.Subscribe<object, object>(this, "HabitsPageRefresh", async (obj, item) =>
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
            });
        }

        public async void OnAppearing()
        {
            try
            {
                if (!_Loaded)
                {
                    _Loaded = true;
                    await ExecuteLoadItemsCommand();
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days",
                    Helpers.ErrorHelper.LogError(ex), "Close");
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
        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                // A load already in progress makes this call return without clearing or refilling
                // the list.
                if (IsBusy || IsRefreshing)
                    return;
                IsBusy = true;
                IsRefreshing = true;

                //Load Data
                Habits.Clear();
                List<HabitModel> habits = App.Database.HabitList();
                List<HabitsDisplayModel> habitGroups = HabitsHelper.GroupHabits(habits);
                foreach (HabitsDisplayModel group in habitGroups)
                {
                    Habits.Add(group);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days",
                    Helpers.ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }
        async void OnItemSelected(HabitsDisplayModel item)
        {
            if (item == null)
                return;
            await Shell.Current.Navigation.PushModalAsync(new HabitPage(item.HabitID));
        }
        async void OnNewHabit(object obj)
        {
            UserModel user = App.Database.UserGet();
            // When ShowPaymentRequired returns true, the subscription page opens instead of the
            // habit editor.
            if (PaymentHelper.ShowPaymentRequired())
                await Shell.Current.Navigation.PushModalAsync(new SubscriptionPage());
            else
                await Shell.Current.Navigation.PushModalAsync(new HabitPage());
        }
    }
}
