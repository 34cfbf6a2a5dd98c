/*
 * Shows a fixed list of twelve habit-name suggestions for one habit. Tapping one loads that habit
 * from App.Database, renames it to the tapped text, saves it and broadcasts HabitPageRefresh
 * before closing the modal page. The close button dismisses the modal without changing anything.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HabitIdeasPage : ContentPage
    {
        private int HabitID;

        public HabitIdeasPage(int habitID)
        {
            InitializeComponent();

            HabitID = habitID;

            CollectionViewIdeas.ItemsSource = new List<string>
            {
                "Drink 8 glasses of water",
                "Exercise for 30 minutes",
                "Read for 20 minutes",
                "Meditate",
                "Walk 10,000 steps",
                "Eat fruit and vegetables",
                "Go to bed before 11pm",
                "Write a journal",
                "Learn a new language",
                "Practise an instrument",
                "Tidy up for 10 minutes",
                "Call a friend or family member"
            };
        }

        /// <summary>
        /// Stores the tapped idea as the habit's name and lets HabitPage reload it.
        /// </summary>
        private async void Idea_Tapped(object sender, EventArgs e)
        {
            try
            {
                // IsBusy drops a second tap while the first is still saving or closing; finally
                // clears it even after an error.
                if (IsBusy)
                    return;
                IsBusy = true;

                HabitModel habit = App.Database.HabitGet(HabitID);
                if (habit != null)
                {
                    // The sender's BindingContext is the tapped entry, a string from the
                    // ItemsSource list set in the constructor.
                    habit.Name = (string)((View)sender).BindingContext;
                    App.Database.HabitUpdate(habit);

                    MessagingCenter.Send<object, object>(this, "HabitPageRefresh", null);
                }

                // Closes even when no habit with HabitID exists, in which case nothing was
                // changed.
                await Shell.Current.Navigation.PopModalAsync();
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
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }
    }
}
