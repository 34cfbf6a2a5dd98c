/*
 * A modal friends-connection page. On its first appearance it shows a one-time friends guide. Its
 * buttons close the page, submit a friend's 8-character code to the server, or share the user's
 * own code with an app link. OnAppearing marks the guide as seen in the stored user before pushing
 * it. The connect and send handlers check connectivity first and report every outcome through
 * alerts.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FriendsConnectPage : ContentPage
    {
        public FriendsConnectPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                var user = App.Database.UserGet();

                // The guide is offered only while the stored user's setting is still false.
                if (!user.SettingSeenGuideFriends)
                {
                    // Polls the main page's modal stack up to 21 times (loops 20 down to 0), 100
                    // ms apart, for roughly 2.1 seconds, until some page is on it. If none
                    // appears, the guide is skipped and the setting stays false, so the next
                    // appearance tries again.
                    int loops = 20;
                    var _navigation = Application.Current.MainPage.Navigation;
                    var lastPage = _navigation.ModalStack.LastOrDefault();

                    while (loops >= 0)
                    {
                        if (lastPage != null)
                        {
                            // The setting is saved before the push, so a later OnAppearing reads
                            // the guide as already seen and does not push it a second time.
                            user.SettingSeenGuideFriends = true;

                            App.Database.UserUpdate(user);

                            await Shell.Current.Navigation.PushModalAsync(new GuideFriendsPage());
                            return;
                        }
                        lastPage = _navigation.ModalStack.LastOrDefault();

                        await Task.Delay(100);
                        loops--;
                    }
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
                // The pop is not awaited, so the catch only receives exceptions thrown before the
                // returned task starts running.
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

        private async void ButtonConnect_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                // A null, empty or whitespace-only entry is rejected before any length check or
                // server call.
                if (string.IsNullOrWhiteSpace(EntryCode.Text))
                {
                    await DisplayAlert("7 Days", "Please enter your friends connection code.", "Close");
                    return;
                }

                // Length is measured after trimming, and the same trimmed text is sent, so "
                // AB12CD34 " passes as 8 characters.
                if (EntryCode.Text.Trim().Length != 8)
                {
                    await DisplayAlert("7 Days", "You have entered an incorrect connection code. All codes are 8 characters/digits long.", "Close");
                    return;
                }

                // The integer result selects the message: 0 is a server error, 1 or 2 an invalid
                // code, 3 the user's own code and 10 success. Any other value shows no alert.
                int res = await APIHelper.FriendsConnect(EntryCode.Text.Trim());

                if (res == 0)//server error
                {
                    await DisplayAlert("7 Days", "An error occurred. Please try again.", "Close");
                    return;
                }

                if (res == 1 || res == 2)//incorrect
                {
                    await DisplayAlert("7 Days", "The code entered is invalid. Please double check the code and ensure your friend has not updated their code.", "Close");
                    return;
                }

                if (res == 3)//users code
                {
                    await DisplayAlert("7 Days", "You have entered your own connection code. Please enter your friends code.", "Close");
                    return;
                }

                if (res == 10)//success
                {
                    // The entry is cleared only on success, so a rejected code stays visible for
                    // correction.
                    EntryCode.Text = "";

                    var _main = (App)Xamarin.Forms.Application.Current;
                    // The flag is set on the running App instance cast from Application.Current.
                    _main.GlobalUpdateFriends = true;

                    await DisplayAlert("7 Days", "Connection successful.", "Close");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        private async void ButtonSend_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                // The user's own code and the share link are both fetched before the code is
                // checked. Sharing proceeds only when a non-blank code came back.
                var code = await APIHelper.FriendsConnectCode();
                var url = await APIHelper.AppShareUrl();

                if (string.IsNullOrWhiteSpace(code))
                {
                    await DisplayAlert("7 Days", "Unable to retrieve your connection code. Please try again.", "Close");
                    return;
                }

                // The shared text combines the code with the Value of the fetched link object,
                // split over three lines.
                string text = "Hi! My 7 Days app connection code is: " + code + ". " + Environment.NewLine +
                              "Go to the Friends page, tap Connect, and enter my code. " + Environment.NewLine +
                             "You can download the 7 Days app here: " + url.Value;

                await Share.RequestAsync(new ShareTextRequest
                {
                    Title = "7 Days | Friend request",
                    Text = text
                });
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                // IsBusy is reset whether sharing succeeded, returned early or threw.
                this.IsBusy = false;
            }
        }
    }
}
