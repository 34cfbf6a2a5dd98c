/*
 * Lists the reminders of the habit held in Habit, which must be set before a load because
 * ExecuteLoadItemsCommand reads Habit.HabitID. Loads run on appearing, on pull-to-refresh and
 * whenever a "HabitRemindersPageRefresh" message arrives, with IsBusy and IsRefreshing dropping
 * any call made while a load is running. Tapping a row opens HabitReminderPage modally with that
 * reminder and the habit, and the new command opens it with null instead. Cancel pops the top
 * modal page.
 */
using Acr.UserDialogs;
using SevenDays.Models;
using SevenDays.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SevenDays.ViewModels
{
    public class HabitRemindersViewModel : BaseViewModel
    {
        #region Properties
        public ObservableCollection<HabitReminderModel> Reminders { get; }
        public Command LoadItemsCommand { get; }
        public Command OnRefreshCommand { get; set; }
        public Command<HabitReminderModel> ItemTapped { get; }
        public Command OnNewReminderCommand { get; }
        public Command OnCancelCommand { get; }
        public HabitModel habit;
        public HabitModel Habit
        {
            get { return habit; }
            set { SetProperty(ref habit, value); }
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

        public HabitRemindersViewModel()
        {
            Reminders = new ObservableCollection<HabitReminderModel>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            OnRefreshCommand = new Command(RefreshTapped);
            ItemTapped = new Command<HabitReminderModel>(OnItemSelected);
            OnNewReminderCommand = new Command(OnNewReminder);
            OnCancelCommand = new Command(OnCancel);
            // The subscription is made per instance in the constructor, and a message from any
            // sender triggers a reload. Errors from the reload are shown as an alert.
            MessagingCenter.Subscribe<object, object>(this, "HabitRemindersPageRefresh", async (obj, item) =>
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
                if (IsBusy || IsRefreshing)
                    return;
                IsBusy = true;
                IsRefreshing = true;
                Reminders.Clear();
                // If Habit has not been set, reading HabitID throws inside the try, and the
                // exception is shown as an alert.
                List<HabitReminderModel> habitReminders = App.Database.HabitReminderList(Habit.HabitID);
                foreach (HabitReminderModel item in habitReminders)
                {
                    // Copies the parent habit's ColourID onto each reminder before adding it to
                    // the list.
                    item.HabitColourID = Habit.ColourID;
                    Reminders.Add(item);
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
        public async void OnAppearing()
        {
            await ExecuteLoadItemsCommand();
        }

        async void OnItemSelected(HabitReminderModel item)
        {
            if (item == null)
                return;
            await Shell.Current.Navigation.PushModalAsync(new HabitReminderPage(item, Habit));
        }
        async void OnNewReminder(object obj)
        {
            // Passes null where OnItemSelected passes the tapped reminder.
            await Shell.Current.Navigation.PushModalAsync(new HabitReminderPage(null, Habit));
        }
        async void OnCancel(object obj)
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.Navigation.PopModalAsync();
        }
    }
}
