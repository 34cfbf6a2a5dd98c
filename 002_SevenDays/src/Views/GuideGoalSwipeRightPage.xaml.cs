/*
 * A guide page that slides the hand image rightward when it appears and closes itself as a modal
 * from its close button, showing any error in an alert.
 */
using System;

using SevenDays.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuideGoalSwipeRightPage : ContentPage
    {
        public GuideGoalSwipeRightPage()
        {
            InitializeComponent();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Moves the image 180 units right of its layout position over 2500 ms; it runs
                // again on each appearance.
                await this.ImageHand.TranslateTo(180, 0, 2500, null);
            }
            catch(Exception exception)
            {
                // The alert shows the text that ErrorHelper.LogError returns for the exception.
                await this.DisplayAlert("7 Days", ErrorHelper.LogError(exception), "Close");
            }
        }
        async void ButtonCircleClose_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                await Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception exception)
            {
                await this.DisplayAlert("7 Days", ErrorHelper.LogError(exception), "Close");
            }
            finally
            {
                // Clears IsBusy whether or not the pop succeeded.
                this.IsBusy = false;
            }
        }
    }
}
