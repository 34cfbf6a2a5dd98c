/*
 * Opens a modal HabitAppleHealthPage for the current HabitID when tapped, using IsBusy to block
 * repeat taps and showing any thrown error in an alert.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SevenDays.Helpers;
using SevenDays.Services;
using Acr.UserDialogs;

namespace SevenDays.Views
{
    public partial class HabitPage : ContentPage
    {
        private void AppleHealth_Tapped(object sender, EventArgs e)
        {
            try
            {
                // A tap that arrives while IsBusy is set returns without opening another page.
                if (IsBusy) return;
                IsBusy = true;
                Shell.Current.Navigation.PushModalAsync(new HabitAppleHealthPage(HabitID));
            }
            catch (Exception ex)
            {
                // The string returned by ErrorHelper.LogError is shown as the alert text.
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
