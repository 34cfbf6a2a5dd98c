/*
 * Lets the user edit the week page's display settings: three on/off switches and a habit sort
 * order. The constructor reads the stored user record and fills the switches and picker from it.
 * Saving reads the controls back into the record, stores it, and raises the app-wide
 * GlobalHabitTodoFilterChanged flag when any setting differs from what was stored. Closing
 * dismisses the modal without writing anything.
 */
using System;
using SevenDays.Helpers;
using SevenDays.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Linq;

namespace SevenDays.Views
{

    /// <summary>
    /// The main week settings page.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ContentPage" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeekSettingsPage : ContentPage
    {

        /// <summary>
        /// Each Key is the text form of the integer kept in SettingWeekPageSort. Saving turns the
        /// chosen Key back into that integer, so "1" is stored as 1.
        /// </summary>
        public List<KeyValueModel> Sorts;

        /// <summary>
        /// Initializes a new instance of the <see cref="WeekSettingsPage"/> class.
        /// </summary>
        public WeekSettingsPage()
        {
            InitializeComponent();

            UserModel user = App.Database.UserGet();
            SwitchCompletedHabits.IsToggled = user.SettingWeekPageShowCompletedHabits;
            SwitchFutureHabits.IsToggled = user.SettingWeekPageShowFutureHabits;
            SwitchCompleteFullWeek.IsToggled = user.SettingWeekPageCompletePercentageFullWeek;

            Sorts = new List<KeyValueModel>{
                new KeyValueModel() { Key = "0", Value = "Habit Name A-Z"} ,
                new KeyValueModel() { Key = "1", Value = "Category A-Z, then Habit A-Z"}
            };
            PickerHabitSort.ItemsSource = Sorts;
            PickerHabitSort.ItemDisplayBinding = new Binding("Value");
            // If the stored sort matches no Key (for example 2), FirstOrDefault returns null and
            // the picker shows no selection. Saving in that state throws when it reads Key, and
            // the catch shows the alert instead of saving.
            PickerHabitSort.SelectedItem = Sorts.Where(n => n.Key == user.SettingWeekPageSort.ToString()).FirstOrDefault();
        }

        /// <summary>
        /// Handles the Clicked event of the ButtonCircleClose control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                // The pop is not awaited, so the finally block clears IsBusy before the modal has
                // finished closing.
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
        private void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                UserModel user = App.Database.UserGet();
                // Read a second time to hold the stored values for the change check after the
                // update.
                UserModel userOld =App.Database.UserGet();

                user.SettingWeekPageShowCompletedHabits = SwitchCompletedHabits.IsToggled;
                user.SettingWeekPageShowFutureHabits = SwitchFutureHabits.IsToggled;
                user.SettingWeekPageCompletePercentageFullWeek = SwitchCompleteFullWeek.IsToggled;
                user.SettingWeekPageSort = Convert.ToInt32(((KeyValueModel)PickerHabitSort.SelectedItem).Key);

                App.Database.UserUpdate(user);

                // The flag is only ever set to true here. Saving unchanged values leaves any
                // earlier true value in place.
                if (user.SettingWeekPageShowCompletedHabits != userOld.SettingWeekPageShowCompletedHabits ||
                    user.SettingWeekPageShowFutureHabits != userOld.SettingWeekPageShowFutureHabits ||
                    user.SettingWeekPageCompletePercentageFullWeek != userOld.SettingWeekPageCompletePercentageFullWeek ||
                    user.SettingWeekPageSort != userOld.SettingWeekPageSort ) { 
                    ((App)Application.Current).GlobalHabitTodoFilterChanged = true;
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
