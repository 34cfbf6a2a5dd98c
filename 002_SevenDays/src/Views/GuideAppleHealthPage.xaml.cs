/*
 * Modal guide page that, when its close button is tapped, marks the Apple Health guide as seen in
 * the stored user record and then closes itself.
 */
using System;
using SevenDays.Helpers;
using SevenDays.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuideAppleHealthPage : ContentPage
    {
        public GuideAppleHealthPage()
        {
            InitializeComponent();
        }

        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                // If reading or saving the user throws, the pop is skipped, so the page stays open
                // and the logged error is shown in an alert instead.
                UserModel user = App.Database.UserGet();
                user.SettingSeenGuideAppleHealth = true;
                App.Database.UserUpdate(user);
                Shell.Current.Navigation.PopModalAsync();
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
    }
}
