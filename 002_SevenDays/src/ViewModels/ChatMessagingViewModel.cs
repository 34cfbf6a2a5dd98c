/*
 * Runs the chat screen with one friend. The constructor shows up to 100 messages stored locally as
 * chat-control TextMessages. While the screen is visible, a timer polls the API for new messages,
 * first after 100 ms and then every 5 seconds, and stores and appends them. SendMessage posts text
 * to the API and saves the returned message locally but does not add it to Messages itself.
 * Showing decides whether the timer restarts after each tick. IsBusy, set during a send, makes a
 * tick skip its poll, and UpdateChats makes OnDisappearing broadcast "ChatsUpdate" after a
 * successful send.
 */
using Syncfusion.XForms.Chat;
using Plugin.LatestVersion;
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Linq;
using System.Timers;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace SevenDays.ViewModels
{
    public class ChatMessagingViewModel : BaseViewModel
    {
        ChatsModel Chat;
        Timer TimerChat;
        /// <summary>
        /// True between OnAppearing and OnDisappearing; the timer re-arms only while it is set.
        /// </summary>
        bool Showing;
        /// <summary>
        /// Set after a successful send and never cleared, so every later disappearance of this view
        /// model broadcasts the update.
        /// </summary>
        Boolean UpdateChats;

        private ObservableCollection<object> messages;
        public ObservableCollection<object> Messages
        {
            get { return messages; }
            set { messages = value; }
        }

        private Author currentUser;

        public Author CurrentUser
        {
            get { return currentUser; }
            set { currentUser = value; }
        }

        private Author recipient;

        public Author Recipient
        {
            get { return recipient; }
            set { recipient = value; }
        }

        public Command SendMessageCommand { get; }

        /// <summary>
        /// Any exception here is caught and ignored, leaving the view model with whatever was
        /// assigned before it.
        /// </summary>
        public ChatMessagingViewModel(ChatsModel chat)
        {
            try
            {
                Chat = chat;
                SendMessageCommand = new Command<object>(SendMessage);
                var user = App.Database.UserGet();

                Messages = new ObservableCollection<object>();

                CurrentUser = new Author()
                {
                    Name = user.FirstName
                };

                // Messages are given CurrentUser or Recipient by comparing the sender's UserID
                // with the local user's.
                Recipient = new Author()
                {
                    Name = Chat.FirstName
                };

                LoadLocalMessages();
            }
            catch { }
        }
        public async void OnAppearing()
        {
            try
            {
                Showing = true;
                // A new timer is created on each appearance. The 100 ms interval only delays the
                // first poll, and the handler then switches to 5000 ms.
                TimerChat = new System.Timers.Timer();
                TimerChat.Elapsed += OnTimedEvent;
                TimerChat.Interval = 100;
                TimerChat.Enabled = true;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        public void OnDisappearing()
        {
            try
            {
                Showing = false;
                // Stops polling; a tick already running will not re-arm because Showing is now
                // false.
                TimerChat.Enabled = false;
                if (UpdateChats)
                {
                    // Broadcasts "ChatsUpdate" through MessagingCenter with a null argument.
                    MessagingCenter.Send<object, object>(this, "ChatsUpdate", null);
                }
            }
            catch { }
        }
        private void LoadLocalMessages()
        {
            var user = App.Database.UserGet();
            var localMessages = App.Database.ChatMessagesList(user.UserID, Chat.FriendUserID);
            // With more than 100 stored messages, keeps the 100 with the highest MsgID. For
            // example, 250 stored messages leave IDs ranked 1 to 100 from the top, which are then
            // shown oldest Sent first.
            if (localMessages != null && localMessages.Count() > 100)
            {
                localMessages = localMessages.OrderByDescending(n => n.MsgID).Take(100).ToList();
            }
            localMessages = localMessages.OrderBy(n => n.Sent).ToList();
            foreach (ChatMessageModel item in localMessages)
            {
                Messages.Add(new TextMessage()
                {
                    Author = item.UserID == user.UserID ? CurrentUser : Recipient,
                    Text = item.Message,
                    DateTime = item.Sent,
                    Data = item.MsgID
                });
            }
        }
        /// <summary>
        /// The timer is disabled for the whole tick so that ticks do not overlap. The poll is
        /// skipped while IsBusy is set by a send, and the finally block re-arms the timer only if
        /// the screen is still showing. All exceptions are swallowed, so a failed poll simply waits
        /// for the next tick.
        /// </summary>
        private async void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                TimerChat.Enabled = false;
                TimerChat.Interval = 5000;
                if (!IsBusy)
                {   // check for web connection
                    var isConnected = GeneralHelper.HasInternetAccess();
                    if (isConnected)
                    {   // check for new messages
                        var user = App.Database.UserGet();
                        var localChatMessages = App.Database.ChatMessagesList(user.UserID, Chat.FriendUserID);

                        long lastMessageID = 0;
                        if (localChatMessages != null && localChatMessages.Count() > 0)
                        {
                            // Own messages are stored as soon as they are sent, so the poll starts
                            // after the friend's newest one.
                            var lastMessage = localChatMessages.Where(n => n.UserID != user.UserID).OrderByDescending(n => n.MsgID).FirstOrDefault();
                            // Falls back to 0 when there are no stored messages or none from the
                            // friend.
                            lastMessageID = lastMessage?.MsgID ?? 0;
                        }
                        var getMessages = await APIHelper.ChatMessages(Chat.FriendUserID, lastMessageID, false);
                        if (getMessages != null && getMessages.Count > 0)
                        {   // we have new messages
                            // Sorted by ascending MsgID so new messages are appended in ID order.
                            getMessages = getMessages.OrderBy(n => n.MsgID).ToList();
                            // System.Timers raises Elapsed on a thread-pool thread, so the
                            // database writes and changes to the bound collection are moved to the
                            // main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                foreach (ChatMessageModel item in getMessages)
                                {
                                    // Skips IDs already stored locally, so a message returned
                                    // again by a later poll is not added twice.
                                    if (localChatMessages != null && localChatMessages.Any(n => n.MsgID == item.MsgID))
                                        continue;
                                    item.SentText = CalendarHelper.DaysAgo(item.Sent);
                                    App.Database.ChatMessageUpsert(item);
                                    Messages.Add(new TextMessage()
                                    {
                                        Author = item.UserID == user.UserID ? CurrentUser : Recipient,
                                        Text = item.Message,
                                        DateTime = item.Sent,
                                        Data = item.MsgID
                                    });
                                }
                            });
                        }
                    }
                }
            }
            catch { }
            finally
            {
                TimerChat.Enabled = Showing;
            }
        }
        /// <summary>
        /// Sets IsBusy for the whole send, which pauses polling. Offline and blank text both return
        /// without sending, and the text is trimmed before posting. Only a returned message with a
        /// positive MsgID counts as sent, is stored locally and sets UpdateChats.
        /// </summary>
        private async void SendMessage(object obj)
        {
            try
            {
                IsBusy = true;
                SendMessageEventArgs messageArgs = obj as SendMessageEventArgs;
                // Handled is left false; the method itself never adds the typed message to
                // Messages.
                messageArgs.Handled = false;

                var isConnected = GeneralHelper.HasInternetAccess();
                if (!isConnected)
                {
                    await Application.Current.MainPage.DisplayAlert("New Message", "You must be online to send a message.", "Close");
                    return;
                }

                if (!string.IsNullOrWhiteSpace(messageArgs.Message.Text))
                {
                    UserModel user = App.Database.UserGet();
                    ChatMessageModel message = new ChatMessageModel()
                    {
                        UserID = user.UserID,
                        FriendUserID = Chat.FriendUserID,
                        Message = messageArgs.Message.Text.Trim(),
                        Sent = DateTime.Now
                    };

                    var result = await APIHelper.ChatMessageInsert(message);
                    if (result != null && result.MsgID > 0)
                    {
                        result.SentText = CalendarHelper.DaysAgo(result.Sent);
                        App.Database.ChatMessageUpsert(result);
                        UpdateChats = true;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Message Failure", "Your message failed to send. Please try again.", "Close");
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
