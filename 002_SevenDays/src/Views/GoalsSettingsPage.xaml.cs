/*
 * Shows the goals page settings in a modal page: the constructor copies the stored user's two
 * switch values and sort choice into the controls, and Save writes the controls back to the
 * database. Save compares the new values against a second, unedited copy of the user and sets the
 * app-wide goals filter flag only when something differs, then closes the modal. Both buttons
 * report exceptions in an alert through ErrorHelper.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SevenDays.Models;
using SevenDays.Helpers;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoalsSettingsPage : ContentPage
    {
        /// <summary>
        /// Sort options whose Key is the user's integer sort code written as text and whose Value
        /// is the label the picker shows.
        /// </summary>
        public List<KeyValueModel> Sorts;

        public GoalsSettingsPage()
        {
            InitializeComponent();

            var user = App.Database.UserGet();
            SwitchCompletedGoals.IsToggled = user.SettingGoalsPageShowCompletedGoals;
            SwitchCompleteFullYear.IsToggled = user.SettingGoalsPageCompletePercentageFullYear;

            Sorts = new List<KeyValueModel> {
                          new KeyValueModel { Key="0", Value = "Goal Name A-Z"},
                          new KeyValueModel { Key="1", Value = "Category A-Z, then Goal A-Z"},
                          new KeyValueModel { Key="2", Value = "Due Date, then Goal A-Z"}
            };

            PickerGoalSort.ItemsSource = Sorts;
            PickerGoalSort.ItemDisplayBinding = new Binding("Value");
            // Selects the option whose Key equals the stored sort code as a string, so 1 matches
            // "1"; if none matches, nothing is selected.
            PickerGoalSort.SelectedItem = (from n in Sorts where n.Key == user.SettingGoalsPageSort.ToString() select n).FirstOrDefault();
        }

        void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                // Closes the modal without saving, so any changes made to the controls are
                // dropped.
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

        void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                // Get user details
                var user = App.Database.UserGet();
                // Read a second time so that currentUser keeps the stored values for the change
                // check below while user is edited.
                var currentUser = App.Database.UserGet();

                user.SettingGoalsPageShowCompletedGoals = SwitchCompletedGoals.IsToggled;
                user.SettingGoalsPageCompletePercentageFullYear = SwitchCompleteFullYear.IsToggled;
                // Turns the selected Key back into the stored integer, so "2" becomes 2 for the
                // due date sort.
                user.SettingGoalsPageSort = Convert.ToInt32(((KeyValueModel)PickerGoalSort.SelectedItem).Key);

                // Update user in the database
                App.Database.UserUpdate(user);

                // Set global filter changed if changed
                if ((user.SettingGoalsPageShowCompletedGoals != currentUser.SettingGoalsPageShowCompletedGoals) ||
                    (user.SettingGoalsPageCompletePercentageFullYear != currentUser.SettingGoalsPageCompletePercentageFullYear) ||
                    (user.SettingGoalsPageSort != currentUser.SettingGoalsPageSort))
                {
                    ((App)Application.Current).GlobalGoalsFilterChanged = true;
                }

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
