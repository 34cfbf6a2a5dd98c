/*
 * Code-behind for a modal guide page whose close button removes it from the current Shell's modal
 * stack and shows an alert if that fails.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SevenDays.Helpers;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuideFriendsPage : ContentPage
    {
        public GuideFriendsPage()
        {
            // Loads the controls and event wiring declared in the matching XAML.
            InitializeComponent();
        }

        void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                // The alert text is whatever ErrorHelper.LogError returns for the exception.
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                // Runs after both success and failure, so the page's busy flag is cleared either
                // way.
                IsBusy = false;
            }
        }
    }
}
