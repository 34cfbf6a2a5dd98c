/*
 * Shows the user's stored motivational messages in numbered entry fields and lets each one be
 * saved locally or sent to a friend. The constructor fills the fields from the local database,
 * using MessageEntry to turn a message number into its field. Each save or send button carries its
 * field number in ClassId. The handlers parse that number, find the field through the same
 * MessageEntry mapping, and then either upsert a MotivationMessageModel keyed by the number or
 * post a ChatMessageModel addressed to the friend given to the constructor. Sending closes the
 * modal page once the request finishes, while saving leaves it open.
 */
using Acr.UserDialogs;
using SevenDays.CustomElements;
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    public partial class FriendsMotivationalMessagesPage : ContentPage
    {
        /// <summary>
        /// The recipient of every sent message; the constructor sets it once and only the send
        /// handler reads it.
        /// </summary>
        long FriendUserID;

        /// <summary>
        /// Messages are matched to fields by number: a stored MsgID of N fills the field
        /// CustEntryN, so MsgID values must match the entries built in InitializeComponent.
        /// </summary>
        public FriendsMotivationalMessagesPage(long friendUserID)
        {
            // This must run before the fields are filled, because it builds the page and the
            // CustEntry fields that MessageEntry returns.
            InitializeComponent();

            FriendUserID = friendUserID;

            try
            {
                var list = App.Database.MotivationMessagesList();
                // A null or empty list leaves every field blank.
                if (list != null && list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        // If no entry has that number, the lookup yields null and setting Text
                        // throws; the catch below stops filling at that point, leaving later
                        // messages blank without any alert.
                        var textField = MessageEntry(item.MsgID);
                        textField.Text = item.Message;
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// The entry for a message number: 1 to 8, or 100 for the custom message; null for any
        /// other number.
        /// </summary>
        CustomEntryNoBorder MessageEntry(long msgID)
        {
            switch (msgID)
            {
                case 1: return CustEntry1;
                case 2: return CustEntry2;
                case 3: return CustEntry3;
                case 4: return CustEntry4;
                case 5: return CustEntry5;
                case 6: return CustEntry6;
                case 7: return CustEntry7;
                case 8: return CustEntry8;
                case 100: return CustEntry100;
                default: return null;
            }
        }

        //CLOSE MODAL
        void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                //Close Modal
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally { IsBusy = false; }
        }

        //SEND
        async void ImageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                //Check Internet
                if (GeneralHelper.HasInternetAccess() == false)
                {
                    // Returning here skips reading any field, and the finally block still clears
                    // IsBusy.
                    await DisplayAlert("Motivation", "You must be online to send a motivational message.", "Close");
                    return;
                }

                //GET PARAMS
                int.TryParse(((ImageButton)sender).ClassId, out int buttonID);
                // A ClassId that fails to parse leaves buttonID at 0 and reaches the else alert. A
                // positive number with no matching field makes MessageEntry return null, so
                // reading Text throws and the catch shows the logged error instead.
                if (buttonID > 0)
                {
                    //GET MESSAGE
                    var textField = MessageEntry(buttonID);
                    string text = textField.Text;
                    if (string.IsNullOrWhiteSpace(text) == false)
                    {
                        //SAVE
                        using (UserDialogs.Instance.Loading("Sending...", null, null, true, MaskType.Black))
                        {
                            var userAccount = App.Database.UserGet();
                            // The text is trimmed, so "  Go!  " is sent as "Go!", and Sent is
                            // recorded in UTC.
                            var model = new ChatMessageModel()
                            {
                                UserID = userAccount.UserID,
                                FriendUserID = FriendUserID,
                                Message = text.Trim(),
                                Sent = DateTime.UtcNow,
                            };
                            // This is awaited inside the using block so the loading overlay stays
                            // up until the request completes. The overlay is disposed before the
                            // modal closes.
                            await APIHelper.ChatMessageInsert(model, false);
                        }

                        //CLOSE MODAL
                        await Shell.Current.Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert("Save Message", "Please enter a message to save.", "Close");
                    }
                }
                else
                {
                    await DisplayAlert("Save Message", "Unable to save message. Please try again.", "Close");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally { IsBusy = false; }
        }

        //SAVE
        async void ImageButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                //GET PARAMS
                int.TryParse(((ImageButton)sender).ClassId, out int buttonID);
                if (buttonID > 0)
                {
                    //GET MESSAGE
                    var textField = MessageEntry(buttonID);
                    string text = textField.Text;
                    if (string.IsNullOrWhiteSpace(text) == false)
                    {
                        //SAVE
                        using (UserDialogs.Instance.Loading("Saved", null, null, true, MaskType.Black))
                        {
                            var userAccount = App.Database.UserGet();
                            // MsgID is the button number, so the upsert replaces the stored
                            // message for that field. For example, saving from button 3 updates
                            // the record the constructor puts back into CustEntry3 the next time
                            // the page opens.
                            var model = new MotivationMessageModel()
                            {
                                MsgID = buttonID,
                                Message = text.Trim(),
                                Saved = DateTime.UtcNow,
                                UserID = userAccount.UserID,
                            };
                            // Unlike sending, saving makes no connectivity check and leaves the
                            // page open so other messages can still be edited.
                            App.Database.MotivationMessageUpsert(model);
                        }
                    }
                    else
                    {
                        await DisplayAlert("Save Message", "Please enter a message to save.", "Close");
                    }
                }
                else
                {
                    await DisplayAlert("Save Message", "Unable to save message. Please try again.", "Close");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally { IsBusy = false; }
        }
    }
}
