using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SevenDays.Views
{
    /// <summary>
    /// One row per friend, newest conversation first, with the last message and the unread count.
    /// Tapping a row opens the conversation (ChatMessagesPage).
    /// </summary>
    public partial class ChatsPage : ContentPage
    {
        bool Loaded;
        public ObservableCollection<ChatsModel> Chats;

        public ChatsPage()
        {
            InitializeComponent();
            Chats = new ObservableCollection<ChatsModel>();
            CollectionViewChats.ItemsSource = Chats;

            // ChatMessagesPage sends this on leaving when a message was sent from it, so the last
            // message shown here is current again.
            MessagingCenter.Subscribe<object, object>(this, "ChatsUpdate", async (sender, args) =>
            {
                try
                {
                    await LoadChats();
                }
                catch (Exception ex)
                {
                    await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
                }
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (!Loaded)
                {
                    Loaded = true;
                    await LoadChats();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        /// <summary>
        /// A load asked for while one runs is dropped; the running one shows the same data.
        /// </summary>
        async Task LoadChats()
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;

                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                UserModel user = App.Database.UserGet();
                // Every friend is listed (not only those with messages), so a new chat can be
                // started from here.
                List<ChatsModel> chats = await APIHelper.Chats(false);

                Chats.Clear();
                foreach (ChatsModel chat in chats)
                {
                    chat.Name = chat.FirstName + " " + chat.LastName;

                    // Profile image, static resource if not set
                    if (string.IsNullOrWhiteSpace(chat.ProfileImage))
                        chat.ProfileImage = AppConstants.UserPictureUrl + "profile.png";
                    else
                        chat.ProfileImage = AppConstants.UserPictureUrl + chat.ProfileImage;

                    // Without a last message from the server, the newest one held on the device
                    // is shown.
                    if (string.IsNullOrWhiteSpace(chat.LastMessage))
                    {
                        ChatMessageModel last = App.Database.ChatLastMessage(user.UserID, chat.FriendUserID);
                        if (last != null)
                        {
                            chat.LastMsgID = last.MsgID;
                            chat.LastMessage = last.Message;
                            chat.LastSent = last.Sent;
                        }
                    }

                    chat.LastSentText = chat.LastSent == null ? "" : CalendarHelper.DaysAgo(chat.LastSent);
                    Chats.Add(chat);
                }
            }
            finally
            {
                IsBusy = false;
                RefreshViewChats.IsRefreshing = false;
            }
        }

        async void RefreshViewChats_Refreshing(object sender, EventArgs e)
        {
            try
            {
                await LoadChats();
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                RefreshViewChats.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Unread messages are marked read on the server before the conversation opens; the list is
        /// then reloaded behind the conversation so its count is cleared on return.
        /// </summary>
        async void Chat_Tapped(object sender, EventArgs e)
        {
            try
            {
                ChatsModel chat = (ChatsModel)((TappedEventArgs)e).Parameter;
                bool markedRead = chat.Unread > 0 && GeneralHelper.HasInternetAccess() && await APIHelper.ChatMessagesMarkRead(chat.FriendUserID, false);

                await Shell.Current.Navigation.PushAsync(new ChatMessagesPage(chat));

                if (markedRead)
                    await LoadChats();
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }
    }
}
