/*
 * Signs a user in by checking the email and password fields, calling APIHelper, or using Apple
 * sign-in on iOS. A successful result goes to Login, which saves the user in the local database
 * and replaces the app's main page with AppShell. The page also starts account creation and
 * forgotten-password requests. Every handler clears IsBusy when it finishes, but only
 * ButtonCreate_Clicked sets IsBusy or checks it.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.CustomElements;

namespace SevenDays.Views
{

    public partial class LoginPage : ContentPage
    {

        public LoginPage()
        {
            InitializeComponent();
            // The Apple sign-in frame is shown only on iOS and is hidden on every other platform.
            if (Device.RuntimePlatform == "iOS")
            {
                FrameAppleLogin.IsVisible = true;
            }
            else
            {
                FrameAppleLogin.IsVisible = false;
            }
            // Hides the bar for this page when it is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private async void ButtonLogin_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Both fields must be non-blank, and the email check is loose: any text containing
                // an "@" and a "." passes, so "a@b." is accepted.
                if (String.IsNullOrWhiteSpace(EntryEmail.Text) || String.IsNullOrWhiteSpace(EntryPassword.Text)
                        || !EntryEmail.Text.Contains("@") || !EntryEmail.Text.Contains("."))
                {
                    await DisplayAlert("7 Days", "Please enter a valid username and password.", "Close");
                }
                else
                {
                    UserModel user = await APIHelper.UserLogin(EntryEmail.Text, EntryPassword.Text);
                    // A login succeeds only when a user comes back non-null with a positive
                    // UserID. Otherwise the password field is cleared so it must be typed again.
                    if (user != null && user.UserID > 0)
                    {
                        this.Login(user);
                    }
                    else
                    {
                        EntryPassword.Text = "";
                        await DisplayAlert("7 Days", "Invalid login. Please try again.", "Close");
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void ButtonCreate_Clicked(object sender, System.EventArgs e)
        {
            // Ignores a second tap while the first PushAsync is still being awaited, so the
            // creation page cannot be pushed twice.
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                // A null account starts the email sign-up path. The Apple path below passes its
                // account instead.
                await Navigation.PushAsync(new AccountCreationCountryPage(null));
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void Forgotten_Tapped(object sender, System.EventArgs e)
        {

            try
            {
                // Uses the same email test as the login button, without checking the password
                // field.
                if (String.IsNullOrWhiteSpace(EntryEmail.Text) || !EntryEmail.Text.Contains("@") || !EntryEmail.Text.Contains("."))
                {
                    await DisplayAlert("7 Days", "Please enter a valid email address.", "Close");
                }
                else
                {
                    // The result is discarded, and the alert below is the same whatever the server
                    // returns.
                    _ = await APIHelper.UserForgottenPassword(EntryEmail.Text);
                    await DisplayAlert("7 Days", "If you have an account, you will be emailed your password within 60 seconds.", "Close");
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }

        }

        private async void FrameAppleLogin_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                AppleAccount appleAcc = await DependencyService.Get<IAppleSignInService>().SignInAsync();
                // Continues only when the Apple account has a non-empty UserId.
                if (appleAcc != null && appleAcc.UserId != null && appleAcc.UserId.Length > 0)
                {
                    UserModel user = await APIHelper.UserSocialLogin(appleAcc.UserId, 1);
                    if (user != null && user.UserID > 0)
                    {
                        Login(user);
                    }
                    else
                    {
                        // No matching account exists, so account creation starts with the Apple
                        // account passed into it.
                        await Navigation.PushAsync(new AccountCreationCountryPage(appleAcc));
                    }
                }
                else
                {
                    await DisplayAlert("7 Days", "Apple login unavailable at this time. Please try again.", "Close");
                }

            }
            catch (Exception ex)
            {
                IsBusy = false;
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Handles three cases. If the same user is already stored, that record is kept. If a
        /// different user is stored, the database is reset and the new user is inserted with
        /// default settings. If nobody is stored, the new user is simply inserted with default
        /// settings.
        /// </summary>
        private void Login(UserModel user)
        {
            UserModel existingUser = App.Database.UserGet();
            if (existingUser != null && existingUser.UserID == user.UserID)
            {
                // Reloads the stored record instead of using the server's copy, so settings saved
                // on the device are kept. Only the intro flag is set.
                user = App.Database.UserGet();
                user.SettingCompletedIntro = true;
                App.Database.UserUpdate(user);
                Application.Current.MainPage = new AppShell();
                return;
            }
            else if (existingUser != null && existingUser.UserID != user.UserID)
            {
                // A different stored user causes a database reset before the new user is inserted
                // below.
                App.Database.DatabaseReset(true);
            }

            // These are the starting settings for a new local record. The guide and
            // payment-warning flags start false, and the intro is marked complete.
            user.SettingWeekPageShowFutureHabits = true;
            user.SettingWeekPageShowCompletedHabits = false;
            user.SettingWeekPageCompletePercentageFullWeek = true;
            user.SettingGoalsPageShowCompletedGoals = true;
            user.SettingGoalsPageCompletePercentageFullYear = true;
            user.SettingLastAskedToUpdate = DateTime.Now;
            user.SettingSeenGuideGoalSwipeRight = false;
            user.SettingSeenGuideHabits = false;
            user.SettingSeenGuideGoals = false;
            user.SettingPaymentSeenWarning = false;
            user.SettingCompletedIntro = true;

            App.Database.UserInsert(user);
            // Setting MainPage replaces the whole navigation stack, so the login page cannot be
            // reached with back navigation.
            Application.Current.MainPage = new AppShell();
        }
    }
}
