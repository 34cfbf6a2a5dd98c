/*
 * Lets the user choose a country during account creation, either through six image buttons that
 * each pass a fixed country ID or through a picker filled from the local database. Every choice
 * ends in SelectCountry. With no Apple account, it opens the details page for that country. With
 * an Apple account, it checks whether the email is already registered. If it is not, it creates
 * the account with a random six-digit password and replaces the main page with the app shell.
 */
using Acr.UserDialogs;
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountCreationCountryPage : ContentPage
    {
        /// <summary>
        /// Picker source: the database list with a placeholder entry inserted at index 0.
        /// </summary>
        List<CountryModel> Countries;
        /// <summary>
        /// Null when the user is not signing up through an Apple account, which sends SelectCountry
        /// down the details-page path.
        /// </summary>
        AppleAccount AppleAcc;

        public AccountCreationCountryPage(AppleAccount appleAcc)
        {
            InitializeComponent();

            AppleAcc = appleAcc;

            NavigationPage.SetHasNavigationBar(this, false);

            Countries = App.Database.CountryGetList();
            // The placeholder has CountryID -1 and sits at index 0, which the unfocus handler
            // skips, so -1 never reaches SelectCountry from the picker.
            Countries.Insert(0, new CountryModel
            {
                CountryID = -1,
                Name = "Other - Please select"
            });

            PickerCountry.ItemsSource = Countries;
            PickerCountry.ItemDisplayBinding = new Binding(nameof(CountryModel.Name));
            // Starting on the placeholder means leaving the picker untouched selects nothing.
            PickerCountry.SelectedIndex = 0;
        }

        /// <summary>
        /// Shared by every button and the picker, so all paths create or continue the account the
        /// same way for a given ID.
        /// </summary>
        async System.Threading.Tasks.Task SelectCountry(int countryID)
        {
            if (AppleAcc == null)
            {
                await Navigation.PushAsync(new AccountCreationDetailsPage(countryID));
            }
            else
            {
                if (await APIHelper.UserEmailExists(AppleAcc.Email, 0))
                {
                    await DisplayAlert("7 Days", "An account already exists with this email address.", "Close");
                }
                else
                {

                    // The loading dialog is disposed when the block exits, including when
                    // CreateAccount throws, so it never stays on screen; the exception then
                    // reaches the calling handler.
                    using (UserDialogs.Instance.Loading("Creating account..."))
                    {
                        byte[] randomBytes = new byte[4];
                        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                        {
                            rng.GetBytes(randomBytes);
                        }
                        // The value modulo 899999 lies in 0..899998, so adding 100000 gives
                        // 100000..999998, always six digits; for example 1000000 % 899999 =
                        // 100001, giving 200001.
                        String passwordRandom = (100000 + (int)(BitConverter.ToUInt32(randomBytes, 0) % 899999)).ToString();
                        await LoginHelper.CreateAccount(AppleAcc.FirstName, AppleAcc.LastName, AppleAcc.Email, passwordRandom, AppleAcc, countryID);
                    }

                    // Setting a new main page drops the whole navigation stack, so Back cannot
                    // return to sign-up.
                    Application.Current.MainPage = new AppShell();
                }
            }
        }

        /// <summary>
        /// Each handler is async void, so errors are caught here and shown, since the framework
        /// would not observe them otherwise.
        /// </summary>
        async void ImageButtonAustralia_Clicked(object sender, EventArgs e)
        {
            try
            {
                await SelectCountry(9);
            }
            catch (Exception ex)
            {
                // LogError returns the message that the alert shows.
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex, null), "Close");
            }
        }

        async void ImageButtonCanada_Clicked(object sender, EventArgs e)
        {
            try
            {
                await SelectCountry(33);
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex, null), "Close");
            }
        }

        async void ImageButtonIreland_Clicked(object sender, EventArgs e)
        {
            try
            {
                await SelectCountry(82);
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex, null), "Close");
            }
        }

        async void ImageButtonNewZealand_Clicked(object sender, EventArgs e)
        {
            try
            {
                await SelectCountry(124);
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex, null), "Close");
            }
        }

        async void ImageButtonUnitedKingdom_Clicked(object sender, EventArgs e)
        {
            try
            {
                await SelectCountry(186);
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex, null), "Close");
            }
        }

        async void ImageButtonUSA_Clicked(object sender, EventArgs e)
        {
            try
            {
                await SelectCountry(187);
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex, null), "Close");
            }
        }

        async void PickerCountry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // Index 0 is the placeholder and -1 means no selection, so both are ignored and
                // the user can leave the picker without choosing.
                if (PickerCountry.SelectedIndex > 0)
                {
                    CountryModel selected = (CountryModel)PickerCountry.SelectedItem;
                    await SelectCountry(selected.CountryID);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex, null), "Close");
            }
        }

        async void ButtonBack_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex, null), "Close");
            }
        }
    }
}
