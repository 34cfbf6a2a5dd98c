/*
 * Code-behind for a modal guide page whose close button pops the top modal page off the Shell
 * navigation stack and shows an alert if that call throws.
 */
using SevenDays.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuideHabitsPage : ContentPage
    {
        public GuideHabitsPage()
        {
            InitializeComponent();
        }

        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                // The string returned by ErrorHelper.LogError becomes the alert's message text.
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                // Runs whether or not the pop succeeded, so IsBusy is always cleared.
                IsBusy = false;
            }
        }
    }
}
