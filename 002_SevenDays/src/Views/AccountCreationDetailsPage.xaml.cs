/*
 * Collects the name, email and password for a new account; the country ID is chosen on an earlier
 * page and passed into the constructor. Tapping Finished runs checks in order: connectivity, name
 * and email format, country, password rules, then a server check that the email is not taken. Only
 * then does it create the account under a loading dialog and swap the app's root page for
 * AppShell. The Finished button stays disabled while this runs.
 */
using SevenDays.CustomElements;
using SevenDays.Helpers;
using Acr.UserDialogs;
using Plugin.InAppBilling;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountCreationDetailsPage : ContentPage
    {
        /// <summary>
        /// Zero means no country was chosen; the Finished handler rejects it and sends the user
        /// back.
        /// </summary>
        private int CountryID;

        public AccountCreationDetailsPage(int countryID)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            CountryID = countryID;
        }

        private void ButtonBack_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        private void Terms_Tapped(object sender, EventArgs e)
        {
            try
            {
                Navigation.PushModalAsync(new WebPage("Terms/Privacy Policy"));
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        private async void ButtonFinished_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Disabling first stops repeated taps from starting a second account creation
                // while awaits are pending. Every early return still passes through finally, which
                // re-enables the button.
                DisableButtons();

                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                if (string.IsNullOrWhiteSpace(EntryFirstName.Text) ||
                    string.IsNullOrWhiteSpace(EntryLastName.Text) ||
                    string.IsNullOrWhiteSpace(EntryEmail.Text) ||
                    !EntryEmail.Text.Contains("@") ||
                    !EntryEmail.Text.Contains("."))
                {
                    await DisplayAlert("7 Days", "Please complete your name and email address so we can provide support when needed.", "Close");
                    return;
                }

                if (CountryID == 0)
                {
                    await DisplayAlert("7 Days", "Please return to the previous page and select your country.", "Close");
                    return;
                }

                // Length counts untrimmed text, and any space rejects the password; "abc 1234"
                // fails even though it has eight characters.
                if (string.IsNullOrWhiteSpace(EntryPassword.Text) || EntryPassword.Text.Length < 6 || EntryPassword.Text.Contains(" "))
                {
                    await DisplayAlert("7 Days", "Your password must be at least 6 characters excluding spaces.", "Close");
                    return;
                }

                // The server lookup comes after all local checks, so invalid input never triggers
                // a request.
                if (await APIHelper.UserEmailExists(EntryEmail.Text, 0))
                {
                    await DisplayAlert("7 Days", "An account already exists with this email address.", "Close");
                    return;
                }

                // The using block closes the loading dialog before the root page is replaced, and
                // also when CreateAccount throws.
                using (UserDialogs.Instance.Loading("Creating account...", null, null, true, MaskType.Gradient))
                {
                    // Names and email are trimmed, but the password is passed exactly as typed.
                    await LoginHelper.CreateAccount(EntryFirstName.Text.Trim(), EntryLastName.Text.Trim(), EntryEmail.Text.Trim(), EntryPassword.Text, null, CountryID);
                }

                // Replacing MainPage discards this navigation stack, so the user cannot go back to
                // the sign-up pages.
                Application.Current.MainPage = new AppShell();
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                EnableButtons();
            }
        }

        private void DisableButtons()
        {
            ButtonFinished.IsEnabled = false;
        }

        private void EnableButtons()
        {
            ButtonFinished.IsEnabled = true;
        }
    }
}
