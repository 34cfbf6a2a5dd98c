/*
 * Lets the user pick an icon for one goal. The tapped button's ClassId is written into the goal's
 * ImageUrl, the goal is saved, GoalPageRefresh is broadcast and the modal page closes. The close
 * button dismisses it without saving.
 */
using System;
using SevenDays.Models;
using SevenDays.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconSelectorPage : ContentPage
    {
        int GoalID;

        public IconSelectorPage(int goalID)
        {
            InitializeComponent();

            GoalID = goalID;
        }

        private async void ButtonIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy)
                    return;
                // IsBusy drops further taps until the save and close finish; it is cleared on both
                // the success path and the error path.
                IsBusy = true;

                // ClassId holds the icon's file name.
                GoalModel goal = App.Database.GoalGet(GoalID);
                goal.ImageUrl = ((ImageButton)sender).ClassId;
                App.Database.GoalUpdate(goal);

                //Let the GoalPage know to refresh
                MessagingCenter.Send<object, object>(this, "GoalPageRefresh", null);

                await Shell.Current.Navigation.PopModalAsync();
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }
    }
}
