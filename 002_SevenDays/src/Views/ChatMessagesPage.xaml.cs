using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace SevenDays.Views
{
    public partial class ChatMessagesPage : ContentPage
    {
        ChatsModel Chat;
        bool UpdateChats = false;
        Timer TimerChat;
        bool Showing;
        public ObservableCollection<ChatMessageModel> ChatMessages;

        public ChatMessagesPage(ChatsModel chat)
        {
            InitializeComponent();
            ChatMessages = new ObservableCollection<ChatMessageModel>();

            CollectionViewChatMessages.ItemsSource = ChatMessages;
            Chat = chat;
            Title = Chat.Name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                await LoadMessages();

                //Periodically check and post message updates.
                Showing = true;
                TimerChat = new Timer();
                TimerChat.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                TimerChat.Interval = 5000;
                TimerChat.Enabled = true;
            }
            catch (Exception ex) { await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close"); }
        }

        /// <summary>
        /// The empty catch covers TimerChat being null when OnAppearing failed before creating it.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                //Stop periodically checking and posting message updates.
                Showing = false;
                TimerChat.Enabled = false;

                // Sent only after the timer stops, so the chat list refreshes once the user
                // leaves.
                if (UpdateChats) { MessagingCenter.Send<object, object>(this, "ChatsUpdate", null); }
            }
            catch { }
        }

        async Task LoadMessages()
        {

            //Load local messages, if any.
            UserModel User = App.Database.UserGet();
            var localMessages = App.Database.ChatMessagesList(User.UserID, Chat.FriendUserID);

            //Only need the most recent 100 messages.
            if (localMessages != null && localMessages.Count > 100)
            {
                // Keeps the 100 highest MsgIDs; display order is restored by Sent below.
                localMessages = localMessages.OrderByDescending(n => n.MsgID).Take(100).ToList();
            }

            // Zero means no local messages, so the server is asked for everything after ID 0.
            long localMsgID = 0;
            if (localMessages != null && localMessages.Count > 0)
            {
                localMsgID = localMessages.OrderByDescending(n => n.MsgID).FirstOrDefault().MsgID;
            }


            //Load new messages, if any.
            var newMessages = await APIHelper.ChatMessages(Chat.FriendUserID, localMsgID);
            if (newMessages != null && newMessages.Count > 0)
            {
                localMessages.AddRange(newMessages);

                //Save new messages to the local SQLite database.
                foreach (var message in newMessages)
                {
                    App.Database.ChatMessageUpsert(message);
                }
            }

            
            // Local and fetched messages are merged, then shown oldest first so KeepLastItemInView
            // lands on the newest.
            localMessages = localMessages.OrderBy(n => n.Sent).ToList();


            // Clearing before refilling stops duplicates when the page appears again.
            ChatMessages.Clear();
            foreach (var message in localMessages)
            {
                message.SentText = CalendarHelper.DaysAgo(message.Sent);
                ChatMessages.Add(message);
            }
        }

        async void ImageButtonSend_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Disabled to block double sends while awaiting; the finally re-enables it even on
                // the offline early return.
                ImageButtonSend.IsEnabled = false;
                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("New Message", "You must be online to send a message.", "Close");
                    return;
                }

                if (!string.IsNullOrWhiteSpace(EditorMessage.Text))
                {
                    //Create message model, and get the values that can be collected locally.
                    UserModel User = App.Database.UserGet();
                    var message = new ChatMessageModel()
                    {
                        UserID = User.UserID,
                        FriendUserID = Chat.FriendUserID,
                        Message = EditorMessage.Text.Trim(),
                        Sent = DateTime.Now,
                    };

                    //Save message through the API.
                    message = await APIHelper.ChatMessageInsert(message);

                    // No message back (a failed call) or a MsgID of zero or less means the server
                    // did not store the message, so the typed text is kept for retry.
                    if (message != null && message.MsgID > 0)
                    {
                        message.SentText = CalendarHelper.DaysAgo(message.Sent);

                        //Update the user interface.
                        EditorMessage.Text = "";

                        // The next tick fires almost at once to pull the sent message back from
                        // the server; the tick handler restores the 5 second interval.
                        TimerChat.Interval = 100; //Why wait 5 seconds before rechecking for new messages?
                        // Read in OnDisappearing, which sends "ChatsUpdate" only when something
                        // was sent from this page.
                        UpdateChats = true; //The chats page needs to refresh after this page's OnDisappearing method.
                    }
                    else
                    {
                        await DisplayAlert("Message Failure", "Your message failed to send. Please try again.", "Close");
                    }
                }
            }
            catch (Exception ex) { await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close"); }
            finally { ImageButtonSend.IsEnabled = true; }
        }

        async void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                // Disabling first keeps ticks from overlapping while the fetch awaits; the finally
                // re-enables it while the page is shown. Resetting to 5000 undoes the 100 ms fast
                // recheck set after sending.
                TimerChat.Enabled = false;
                TimerChat.Interval = 5000;

                if (!IsBusy && GeneralHelper.HasInternetAccess())
                {
                    //Check for new local messages, if any.
                    UserModel User = App.Database.UserGet();
                    var localMessages = App.Database.ChatMessagesList(User.UserID, Chat.FriendUserID);
                    long localMsgID = 0;
                    if (localMessages != null && localMessages.Count > 0)
                    {
                        localMsgID = localMessages.OrderByDescending(n => n.MsgID).FirstOrDefault().MsgID;
                    }


                    //Load new messages, if any.
                    var newMessages = await APIHelper.ChatMessages(Chat.FriendUserID, localMsgID);
                    // Appended in MsgID order because the live view only adds to the end and is
                    // not re-sorted by Sent here.
                    newMessages = newMessages.OrderBy(n => n.MsgID).ToList();

                    // System.Timers.Timer raises Elapsed off the UI thread, so the bound
                    // collection must be changed on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (var message in newMessages)
                        {
                            message.SentText = CalendarHelper.DaysAgo(message.Sent);

                            //Save new messages to the local SQLite database.
                            App.Database.ChatMessageUpsert(message);


                            ChatMessages.Add(message);
                        }
                    });

                }
            }
            catch {}
            finally
            {
                TimerChat.Enabled = Showing;
            }
        }

    }
}
