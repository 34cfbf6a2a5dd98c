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
    /// <summary>
    /// The friends leaderboard. The list reloads from the server whenever App.GlobalUpdateFriends
    /// is set (connect, disconnect, group delete, settings change) and on pull-to-refresh; the
    /// user's sort, group filter and "Include Me" settings are applied by FriendsHelper.
    /// </summary>
    public class FriendsViewModel : BaseViewModel
    {
        #region Properties
        public ObservableCollection<FriendsStatsModel> FriendsStats { get; set; }
        public Command OnRefreshCommand { get; set; }
        public Command LoadItemsCommand { get; }
        public Command<FriendsStatsModel> ItemTapped { get; }
        public Command<FriendsStatsModel> OnMessageCommand { get; }
        public Command OnConnectCommand { get; }
        public Command OnFilterCommand { get; }
        public Command OnChatsCommand { get; }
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
        /// <summary>
        /// False until a load finds no friends, so the connect card does not flash up while the
        /// list is still loading.
        /// </summary>
        private bool noFriendsMessageVisible;
        public bool NoFriendsMessageVisible
        {
            get { return noFriendsMessageVisible; }
            set { SetProperty(ref noFriendsMessageVisible, value); }
        }
        /// <summary>
        /// The chats icon; a second icon shows while the server reports unread messages.
        /// </summary>
        private string messageIcon = "icons8chat96.png";
        public string MessageIcon
        {
            get { return messageIcon; }
            set { SetProperty(ref messageIcon, value); }
        }
        #endregion

        public FriendsViewModel()
        {
            FriendsStats = new ObservableCollection<FriendsStatsModel>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            OnRefreshCommand = new Command(RefreshTapped);
            ItemTapped = new Command<FriendsStatsModel>(OnItemSelected);
            OnMessageCommand = new Command<FriendsStatsModel>(OnMessage);
            OnConnectCommand = new Command(OnConnect);
            OnFilterCommand = new Command(OnFilter);
            OnChatsCommand = new Command(OnChats);

            // A friend's groups changed on FriendGroupsAssignPage: their badge and the group
            // filter need the server's list again on the next appearance.
            MessagingCenter.Subscribe<object, object>(this, "FriendGroupsAssignChange", (sender, args) =>
            {
                ((App)Application.Current).GlobalUpdateFriends = true;
            });
        }

        #region Methods
        /// <summary>
        /// The flag is cleared only once a load has started online, so an offline visit leaves it
        /// set and the next visit tries again.
        /// </summary>
        public async void OnAppearing()
        {
            try
            {
                App app = (App)Application.Current;
                if (!GeneralHelper.HasInternetAccess())
                {
                    if (app.GlobalUpdateFriends)
                        await Application.Current.MainPage.DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                if (app.GlobalUpdateFriends)
                {
                    app.GlobalUpdateFriends = false;
                    await ExecuteLoadItemsCommand();
                }
                else
                {
                    await LoadMessageIcon();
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
                if (!GeneralHelper.HasInternetAccess())
                {
                    IsRefreshing = false;
                    await Application.Current.MainPage.DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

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
            // IsBusy stops loads from overlapping; the finally block always clears both flags.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                IsRefreshing = true;

                //Load Data
                UserModel user = App.Database.UserGet();
                List<FriendsStatsModel> friends = await APIHelper.FriendsListWithStats(user.SettingFriendsPageMe ? 1 : 0, false);
                List<FriendsStatsModel> friendsStats = FriendsHelper.FriendsStatsCleanAndSort(friends, user.SettingFriendsPageSort, user.SettingFriendsPageGroups, user.SettingFriendsPageMe);

                FriendsStats.Clear();
                if (friendsStats != null)
                {
                    foreach (FriendsStatsModel fs in friendsStats)
                    {
                        FriendsStats.Add(fs);
                    }
                }

                // Judged on the unfiltered list: a group filter that matches nobody shows an empty
                // list, not the connect card. The user's own row does not count as a friend.
                NoFriendsMessageVisible = friends == null || !friends.Any(n => !n.IsMe);

                await LoadMessageIcon();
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
        async Task LoadMessageIcon()
        {
            if (await APIHelper.ChatsHasUnread(false))
                MessageIcon = "icons8chatunread96.png";
            else
                MessageIcon = "icons8chat96.png";
        }
        /// <summary>
        /// The user's own row has no friend page: there is nothing to disconnect from.
        /// </summary>
        async void OnItemSelected(FriendsStatsModel item)
        {
            if (item == null || item.IsMe)
                return;
            await Shell.Current.Navigation.PushAsync(new FriendPage(item));
        }
        async void OnMessage(FriendsStatsModel item)
        {
            if (item == null || item.IsMe)
                return;
            await Shell.Current.Navigation.PushModalAsync(new FriendsMotivationalMessagesPage(item.UserID.Value));
        }
        async void OnConnect(object obj)
        {
            await Shell.Current.Navigation.PushModalAsync(new FriendsConnectPage());
        }
        async void OnFilter(object obj)
        {
            await Shell.Current.Navigation.PushModalAsync(new FriendsSettingsPage());
        }
        async void OnChats(object obj)
        {
            await Shell.Current.Navigation.PushAsync(new ChatsPage());
        }
        #endregion
    }
}
