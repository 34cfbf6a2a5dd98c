/*
 * A modal contact page that prefills its fields from an optional preset message and the stored
 * user record. On submit it checks connectivity and that all four fields are non-blank, fills in
 * any blank name or email on the stored user, and posts the form through the API helper. A
 * successful send closes the modal, while failures and exceptions are shown as alerts.
 */
using System;
using Xamarin.Forms;
using SevenDays.Helpers;
using SevenDays.Models;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Extensions;

namespace SevenDays.Views
{
    public partial class ContactFormPage : ContentPage
    {
        /// <summary>
        /// The constructor always overwrites this field with its argument, so it is null when no
        /// preset is passed.
        /// </summary>
        string PresetMsg = "";

        public ContactFormPage(string presetMsg = null)
        {
            InitializeComponent();

            PresetMsg = presetMsg;

            if (!String.IsNullOrWhiteSpace(PresetMsg))
                EditorMessage.Text = PresetMsg;

            // Each entry is filled only when the stored value is non-blank, so whitespace-only
            // values leave the entry as it is.
            var user = App.Database.UserGet();
            if (!string.IsNullOrWhiteSpace(user.FirstName))
                EntryFirstName.Text = user.FirstName;

            if (!string.IsNullOrWhiteSpace(user.LastName))
                EntryLastName.Text = user.LastName;

            if (!string.IsNullOrWhiteSpace(user.Email))
                EntryEmail.Text = user.Email;
        }

        void ButtonCircleClose_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                this.IsBusy = true;
                // The pop is not awaited, so the finally block clears IsBusy before the modal
                // finishes closing.
                Shell.Current.Navigation.PopModalAsync();

            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                this.IsBusy = false;
            }

        }

        /// <summary>
        /// MailAddress throws FormatException on a malformed address, which gives false. Other
        /// exceptions, such as those for null or empty input, are not caught here.
        /// </summary>
        public bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        async void ButtonSave_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {

                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                // The email is only required to be non-blank here and is not format-checked.
                if (!String.IsNullOrWhiteSpace(EntryFirstName.Text)
                && !String.IsNullOrWhiteSpace(EntryLastName.Text)
                && !String.IsNullOrWhiteSpace(EntryEmail.Text)
                && !String.IsNullOrWhiteSpace(EditorMessage.Text))
                {
                    var formData = new ContactFormModel();
                    formData.FirstName = EntryFirstName.Text;
                    formData.LastName = EntryLastName.Text;
                    formData.Email = EntryEmail.Text;
                    formData.Message = EditorMessage.Text;

                    //Update user profile with name and email
                    var user = App.Database.UserGet();
                    // Only blank profile fields are filled, so a stored name or email is never
                    // overwritten by what was typed.
                    if (string.IsNullOrWhiteSpace(user.FirstName))
                        user.FirstName = EntryFirstName.Text;

                    if (string.IsNullOrWhiteSpace(user.LastName))
                        user.LastName = EntryLastName.Text;

                    if (string.IsNullOrWhiteSpace(user.Email))
                        user.Email = EntryEmail.Text;

                    // The profile is saved before the send, so it keeps these values even if the
                    // API call fails.
                    App.Database.UserUpdate(user);

                    var res = await APIHelper.ContactForm(formData);
                    if (res)
                    {
                        await DisplayAlert("Contact", "Message sent successfully.", "Close");
                        // The modal closes only on success, so after a failure the form stays open
                        // with its text for another try.
                        await Shell.Current.Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert("Contact", "An error occurred. Please try again.", "Close");
                    }

                }
                else
                {
                    await DisplayAlert("Contact", "Please complete the form and try again.", "Close");
                }
            }
            catch (Exception ex)
            {
                
                // The string returned by LogError becomes the alert message.
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

    }
}
