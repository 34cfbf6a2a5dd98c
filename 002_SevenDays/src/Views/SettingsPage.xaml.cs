/*
 * Code-behind for the settings screen: each time the page appears it shows the stored user's name,
 * email and profile picture, and its handlers route taps to other pages or act on local data. Most
 * handlers start a navigation without awaiting it and turn any caught exception into a logged
 * error alert. The rest reset the database, pick and upload a new profile picture, restore a
 * subscription expiry from the device store or the server, share the app link, or log out. The
 * local user record from App.Database is the shared state: OnAppearing reads it, while the picture
 * upload, purchase restore and logout write to it.
 */
using Acr.UserDialogs;
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            // The named XAML elements such as LabelVersion are only assigned here, so this call
            // has to come before the label is set.
            InitializeComponent();
            LabelVersion.Text = "App Version: " + DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Runs on every appearance rather than once in the constructor, so the labels and
                // image reflect the user row as it is stored at that moment.
                var user = App.Database.UserGet();
                // The placeholder prompt is shown only when email, first and last name are all
                // blank. Otherwise the fields are shown as stored, so a user with only a first
                // name gets that name followed by a space.
                if (string.IsNullOrWhiteSpace(user.Email) && string.IsNullOrWhiteSpace(user.FirstName) && string.IsNullOrWhiteSpace(user.LastName))
                {
                    LabelName.Text = "";
                    LabelEmail.Text = "Tap to update your profile";
                }
                else
                {
                    LabelEmail.Text = user.Email;
                    LabelName.Text = user.FirstName + " " + user.LastName;
                }

                // The picture URL is the base address plus a file key. A blank ProfileImage falls
                // back to "profile.png" under the same base. ImageProfile_Tapped stores a key in
                // this same form.
                var imageUrl = AppConstants.UserPictureUrl;

                if (string.IsNullOrWhiteSpace(user.ProfileImage) == true)
                {
                    imageUrl += "profile.png";
                }
                else
                {
                    imageUrl += user.ProfileImage;
                }

                ImageProfile.Source = imageUrl;

            }
            catch (Exception ex)
            {
                // OnAppearing is not async, so the alert task is discarded rather than awaited.
                // The alert still shows.
                _ = DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        private async void ButtonResetDatabase_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only the destructive "DELETE ALL DATA" choice returns true. Cancel leaves
                // everything untouched.
                if (await DisplayAlert("Reset All Data!", "The app will be fully reset and all data will be deleted. You cannot undo this action.", "DELETE ALL DATA", "Cancel"))
                {
                    // The user row is kept so the app stays signed in, as after "Delete All My Data".
                    App.Database.DatabaseReset(dropUserTable: false);

                    ((App)Application.Current).UpdateCalendar = true;
                    ((App)Application.Current).GlobalGoalsFilterChanged = true;
                }
            }
            catch (Exception ex)
            {
                // If DatabaseReset throws, the two App flags above are never set, and this alert
                // shows instead.
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The returned navigation task is discarded. Only exceptions thrown before it is
                // returned, such as from the page constructor, reach this catch.
                _ = Shell.Current.Navigation.PushModalAsync(new ProfileDetailsPage(showDeleteDataButton: true));
            }
            catch (Exception ex)
            {
                _ = DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void ImageProfile_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The connection is checked before IsBusy is raised, so an offline tap leaves the
                // busy state alone.
                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                Stream stream;
                IsBusy = true;
                // On iOS the picture comes from a platform IPicturePicker service. Every other
                // platform uses MediaPicker through LoadPhotoAsync. A cancelled pick yields a null
                // stream on either path.
                if (Device.RuntimePlatform == "iOS")
                {
                    //iOS logic
                    stream = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
                }
                else
                {
                    //Android/Windows Phone logic
                    var photo = await MediaPicker.PickPhotoAsync();
                    stream = await LoadPhotoAsync(photo);

                }

                if (stream == null)
                {
                    // A cancelled pick just returns, and the finally block clears IsBusy.
                    return;
                }
                else if (Device.RuntimePlatform == "Android" && stream != null)
                {
                    // On Android the stream goes to ImageEditorPage and this method stops, so the
                    // upload below runs only on the other platforms.
                    await Shell.Current.Navigation.PushModalAsync(new ImageEditorPage(stream, 1, "-", -1));
                    return;
                }

                // The loading dialog is disposed when the using block exits, which hides it on
                // success and when an exception escapes to the catch.
                using (UserDialogs.Instance.Loading("Saving Image...", null, null, true))
                {
                    var user = App.Database.UserGet();
                    // The image is saved under the user's ID in the "images" container, and the
                    // returned key becomes the URL suffix.
                    var blobKey = await ImageHelper.SaveImageToAzure(stream, "images", user.UserID, "-");
                    var imageUrl = AppConstants.UserPictureUrl + blobKey;

                    user.ProfileImage = blobKey;
                    // The new key is saved locally before the server update. If
                    // APIHelper.UserUpdate then throws, the local row already holds the new key,
                    // but the displayed image is not changed.
                    App.Database.UserUpdate(user);

                    await APIHelper.UserUpdate(user, showLoading: false);
                    ImageProfile.Source = imageUrl;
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

        /// <summary>
        /// Converts a MediaPicker result into a readable stream for ImageProfile_Tapped.
        /// </summary>
        async Task<Stream> LoadPhotoAsync(FileResult photo)
        {
            // canceled
            if (photo == null)
            {
                // A null FileResult means the pick was cancelled. Returning null lets the caller
                // treat it as a cancel.
                return null;
            }

            return await photo.OpenReadAsync();
        }

        void Backup_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Unlike most handlers, this pushes onto the Shell navigation stack instead of
                // opening a modal.
                _ = Shell.Current.Navigation.PushAsync(new BackupRestorePage());
            }
            catch (Exception ex)
            {
                _ = DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        void Groups_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Opens the groups page modally; the constructor arguments are passed through as
                // they stand.
                _ = Shell.Current.Navigation.PushModalAsync(new GroupsPage(0, 0, true));
            }
            catch (Exception ex)
            {
                _ = DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        void FriendGroups_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Opens the friend groups page modally with its single flag set to false.
                _ = Shell.Current.Navigation.PushModalAsync(new FriendGroupsPage(false));
            }
            catch (Exception ex)
            {
                _ = DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        void Metrics_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                _ = Shell.Current.Navigation.PushModalAsync(new MetricsPage(0, true));
            }
            catch (Exception ex)
            {
                _ = DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        void Contact_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The contact form opens modally with a null argument.
                _ = Shell.Current.Navigation.PushModalAsync(new ContactFormPage(null));
            }
            catch (Exception ex)
            {
                _ = DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        void PurchaseSubscription_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Opens the subscription purchase page modally. Restoring existing purchases is
                // handled separately by RestorePurchases_Tapped.
                _ = Shell.Current.Navigation.PushModalAsync(new SubscriptionPage());
            }
            catch (Exception ex)
            {
                _ = DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        async void RestorePurchases_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                bool foundValidPurchases = false;

                // The server details and the device purchase are both fetched before either check,
                // so both calls run even when the device purchase alone would do.
                var userDetails = await APIHelper.UserDetails();
                var devicePurchase = await PaymentHelper.GetMostRecentPurchase(AppConstants.MonthlySubscriptionName());
                var user = App.Database.UserGet();

                // Check device purchases first
                if (devicePurchase != null && devicePurchase.TransactionDateUtc.AddDays(40) > DateTime.UtcNow)
                {
                    // A device purchase counts while its transaction time plus 40 days is still in
                    // the future. For example, one made 30 days ago is stored with an expiry 10
                    // days ahead, while one made 45 days ago falls through to the server check.
                    user.SubscriptionExpires = devicePurchase.TransactionDateUtc.AddDays(40);
                    App.Database.UserUpdate(user);
                    foundValidPurchases = true;
                }
                // Then check API user details
                else if (userDetails != null &&
                         userDetails.SubscriptionExpires.HasValue &&
                         userDetails.SubscriptionExpires.Value > DateTime.Now)
                {
                    // The server value is copied only when it exists and is later than
                    // DateTime.Now.
                    user.SubscriptionExpires = userDetails.SubscriptionExpires;
                    App.Database.UserUpdate(user);
                    foundValidPurchases = true;
                }

                // The log call runs whether or not a purchase was found, but it is skipped by the
                // offline return and by any exception raised earlier.
                await GeneralHelper.Logs("102|");

                if (foundValidPurchases)
                {
                    await DisplayAlert("7 Days", "Purchases restored successfully.", "Close");
                }
                else
                {
                    await DisplayAlert("7 Days", "No purchases found to restore.", "Close");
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

        void Quote_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                _ = Shell.Current.Navigation.PushAsync(new QuoteManagementPage());
            }
            catch (Exception ex)
            {
                _ = DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        async void Share_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The share URL comes from the API's Value and is handed to the system share
                // sheet. Any failure in either step ends in the error alert.
                var appShare = await APIHelper.AppShareUrl();

                await Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest
                {
                    Uri = appShare.Value,
                    Title = "7 Days App"
                });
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

        async void ButtonLogout_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Only SettingCompletedIntro is cleared. The rest of the user row stays in the
                // database.
                var user = App.Database.UserGet();
                user.SettingCompletedIntro = false;
                App.Database.UserUpdate(user);
                // Replacing MainPage with a new NavigationPage around LoginPage discards the
                // current Shell and its navigation stack. The updated row is saved first, so the
                // flag is stored before the page changes.
                Application.Current.MainPage = new NavigationPage(new LoginPage());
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

        void Terms_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Uses this page's own Navigation rather than Shell.Current, and unlike the others
                // has no finally to reset IsBusy.
                _ = Navigation.PushModalAsync(new WebPage("Privacy Policy and Terms"));
            }
            catch (Exception ex)
            {
                _ = DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        void ManageHabits_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Pushes HabitsPage onto this page's own navigation stack, with the same
                // discarded-task error handling as Terms_Tapped.
                _ = Navigation.PushAsync(new HabitsPage());
            }
            catch (Exception ex)
            {
                _ = DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }
    }
}
