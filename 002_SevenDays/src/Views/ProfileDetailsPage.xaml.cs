/*
 * Profile editing page shown modally: each time it appears, it fills the name, email, country
 * picker and date picker from the locally stored user. Its buttons close the page, save the edited
 * fields, or delete the account. Saving and deleting both need internet access, write to the local
 * database through App.Database and to the server through APIHelper, and then pop the modal page.
 * Errors in every handler go through ErrorHelper.LogError and are shown in an alert.
 */
using SevenDays.CustomElements;
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileDetailsPage : ContentPage
    {
        /// <summary>
        /// Reloaded on each appearance and used as the picker's item source, so the selected item
        /// is always looked up from this same list.
        /// </summary>
        List<CountryModel> Countries;

        /// <summary>
        /// The delete button is visible only when the caller passes true.
        /// </summary>
        public ProfileDetailsPage(bool showDeleteDataButton)
        {
            InitializeComponent();
            ButtonDelete.IsVisible = showDeleteDataButton;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Runs on every appearance, so returning to the page resets the form to the stored
                // user and drops unsaved edits.
                Countries = App.Database.CountryGetList();

                PickerCountry.ItemsSource = Countries;
                PickerCountry.ItemDisplayBinding = new Binding("Name");

                UserModel user = App.Database.UserGet();

                // Interpolation turns a null name or email into an empty string rather than null.
                EntryFirstName.Text = $"{user.FirstName}";
                EntryLastName.Text = $"{user.LastName}";
                EntryEmail.Text = $"{user.Email}";

                // A missing or non-positive CountryID falls back to the country with ID 186. If no
                // list entry matches the ID, FirstOrDefault leaves the selection null.
                if (user.CountryID == null || user.CountryID <= 0)
                {
                    PickerCountry.SelectedItem = Countries.Where(n => n.CountryID == 186).FirstOrDefault();
                }

                else
                {
                    PickerCountry.SelectedItem = Countries.Where(n => n.CountryID == user.CountryID).FirstOrDefault();
                }

                if (user.DateOfBirth != null)
                {
                    PickerDateOfBirth.Date = (DateTime)user.DateOfBirth;
                }

                else
                {
                    // Today's date stands for an unset birth date, and saving turns any date in
                    // the current year back into null.
                    PickerDateOfBirth.Date = DateTime.Now;
                }
            }

            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                Xamarin.Forms.Shell.Current.Navigation.PopModalAsync();
            }

            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }

            finally
            {
                IsBusy = false;
            }
        }

        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");

                    return;
                }

                IsBusy = true;

                UserModel user = App.Database.UserGet();

                if (string.IsNullOrWhiteSpace(EntryFirstName.Text) || string.IsNullOrWhiteSpace(EntryLastName.Text) || string.IsNullOrWhiteSpace(EntryEmail.Text) || !EntryEmail.Text.Contains("@") || !EntryEmail.Text.Contains(".") || EntryEmail.Text.Trim().Length <= 7)
                {
                    await DisplayAlert("Profile", "Please complete all fields.", "Close");

                    return;
                }

                // Asks the server whether the email is already taken, passing the current user's
                // ID. The untrimmed text is sent here, before it is lowercased below.
                if (await APIHelper.UserEmailExists(EntryEmail.Text, user.UserID))
                {
                    await DisplayAlert("7 Days", "An account already exists with this email address.", "Close");

                    return;
                }

                user.FirstName = EntryFirstName.Text.Trim();
                user.LastName = EntryLastName.Text.Trim();
                user.Email = EntryEmail.Text.Trim().ToLower();
                // Needs a selected country: a null SelectedItem makes the property access throw,
                // and the catch reports it.
                user.CountryID = ((CountryModel)PickerCountry.SelectedItem).CountryID;
                user.Country = ((CountryModel)PickerCountry.SelectedItem).Name.ToString();

                // Pairs with the OnAppearing default: an untouched picker holds today, so any
                // current-year date is saved as no birth date.
                if (PickerDateOfBirth.Date.Year == DateTime.Now.Year)
                {
                    user.DateOfBirth = null;
                }

                else
                {
                    user.DateOfBirth = PickerDateOfBirth.Date;
                }

                // The local copy is written first, so if the server update throws, the local
                // change remains and the page stays open behind the error alert.
                App.Database.UserUpdate(user);

                await APIHelper.UserUpdate(user, true);

                await Xamarin.Forms.Shell.Current.Navigation.PopModalAsync();
            }

            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }

            finally
            {
                IsBusy = false;
            }
        }

        private async void ButtonDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");

                    return;
                }

                if (await DisplayAlert("Are You Sure?", "All of your personal and habit/goal tracking data will be deleted. You cannot undo this action.", "Delete", "Cancel"))
                {
                    // A repeated tap that is confirmed while a delete is still running returns
                    // here without calling the API again.
                    if (IsBusy)
                    {
                        return;
                    }

                    IsBusy = true;

                    if (await APIHelper.UserDelete())
                    {
                        // Only after the server reports success are the personal and subscription
                        // fields cleared locally. Then DatabaseReset(false) runs, and the App
                        // flags request a calendar and goals filter refresh.
                        UserModel user = App.Database.UserGet();
                        user.Email = null;
                        user.FirstName = null;
                        user.LastName = null;
                        user.ProfileImage = null;
                        user.NotificationHubInstallationID = null;
                        user.SubscriptionExpires = null;
                        App.Database.UserUpdate(user);

                        App.Database.DatabaseReset(false);

                        ((App)Application.Current).UpdateCalendar = true;
                        ((App)Application.Current).GlobalGoalsFilterChanged = true;
                    }

                    else
                    {
                        await DisplayAlert("7 Days", AppConstants.MsgDefaultError, "Close");
                    }

                    IsBusy = false;

                    // The page closes whether or not the deletion succeeded, once any failure
                    // alert has been dismissed.
                    await Xamarin.Forms.Shell.Current.Navigation.PopModalAsync();
                }
            }

            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }

            finally
            {
                IsBusy = false;
            }
        }
    }
}
