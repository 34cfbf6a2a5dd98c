/*
 * A modal page lets the user pick one of twenty colours and applies the choice to whichever target
 * the constructor was given. The constructor colours the buttons and ticks the colours already in
 * use. On a tap, the chosen number is saved to a habit or goal through App.Database with a refresh
 * message sent, or passed on by MessagingCenter for friend groups, and then the modal closes.
 * IsBusy keeps a second tap from running while the first is still in progress.
 */
using System;
using System.Collections.Generic;
using SevenDays.Models;
using SevenDays.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColourPage : ContentPage
    {
        /// <summary>
        /// These are checked in order (habit, goal, new friend group, existing friend group) and
        /// the first one set wins, so habitID 3 with goalID 5 updates only the habit; with all
        /// defaults the page just closes.
        /// </summary>
        int HabitID;
        int GoalID;
        bool FriendGroup;
        long FriendGroupID;

        public ColourPage(List<int> usedColours, int habitID = 0, int goalID = 0, bool friendGroup = false, long friendGroupID = 0)
        {
            InitializeComponent();

            HabitID = habitID;
            GoalID = goalID;
            FriendGroup = friendGroup;
            FriendGroupID = friendGroupID;

            // Buttons are found by name, so the XAML must define ButtonColour1 to ButtonColour20;
            // a missing one makes FindByName return null and the property set throws.
            for (int i = 1; i <= 20; i++)
            {
                ((ImageButton)FindByName("ButtonColour" + i.ToString())).BackgroundColor = Constants.ColourListColour(i);
            
                if (usedColours.IndexOf(i) != -1)
                {
                    ((ImageButton)FindByName("ButtonColour" + i.ToString())).Source = "tickwhite.png";
                    ((ImageButton)FindByName("ButtonColour" + i.ToString())).Padding = 18;
                }
            }

            LabelModalTitle.Text = LanguageHelper.LngColour(true);
            LabelColInUse.Text = LanguageHelper.LngColour(true) + " in use";
        }

        private async void ButtonColour_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (IsBusy)
                    return;
                IsBusy = true;

                // The ClassId of the tapped button becomes the colour number; a non-numeric
                // ClassId throws here and ends in the error alert.
                int value = Convert.ToInt32(((Xamarin.Forms.ImageButton)sender).ClassId);

                if (HabitID > 0)
                {
                    HabitModel habit = App.Database.HabitGet(HabitID);
                    habit.ColourID = value;
                    App.Database.HabitUpdate(habit);

                    //Let the HabitPage know to refresh
                    MessagingCenter.Send<object, object>(this, "HabitPageRefresh", null);
                }
                else if (GoalID > 0)
                {
                    GoalModel goal = App.Database.GoalGet(GoalID);
                    goal.ColourID = value;
                    App.Database.GoalUpdate(goal);

                    //Let the GoalPage know to refresh
                    MessagingCenter.Send<object, object>(this, "GoalPageRefresh", null);
                }
                else if (FriendGroup)
                {
                    MessagingCenter.Send<object, object>(this, "FriendGroupColourID", value);
                }
                else if (FriendGroupID > 0)
                {
                    // The payload packs both values as "group:colour", for example "42:7", for the
                    // receiver to split.
                    MessagingCenter.Send<object, object>(this, "FriendGroupUpdateColourID", FriendGroupID + ":" +  value);
                }

                await Shell.Current.Navigation.PopModalAsync();
                IsBusy = false;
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

        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                // PopModalAsync is not awaited, so finally resets IsBusy before the pop completes.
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
