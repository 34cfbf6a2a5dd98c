/*
 * Lets the user edit how often one habit is tracked: which weekdays, a per-day goal and a default
 * increment. The constructor fills the pickers with fixed options. OnAppearing loads the habit by
 * HabitID and maps its stored values onto the picker indices and day switches. ButtonSave_Clicked
 * validates the inputs, turns the single frequency option plus the goal into a stored frequency,
 * writes the days, goal and increment, saves the habit, sends "HabitPageRefresh" and closes the
 * modal. Changing either the frequency or the goal picker re-runs ShowIncrement, which shows the
 * increment controls only when they apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SevenDays.Models;
using SevenDays.Helpers;

namespace SevenDays.Views
{
    public partial class FrequencyPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor. Both OnAppearing and save use it to re-read the habit, so
        /// save edits a fresh copy from the database, not one held by the page.
        /// </summary>
        private int HabitID;
        /// <summary>
        /// Holds the single combined option with ID 100, which exists only on this page.
        /// OnAppearing maps stored Daily or Weekly to it, and save maps it back to one of them.
        /// </summary>
        private List<FrequencyModel> frequencies = new List<FrequencyModel>();

        public FrequencyPage(int habitID)
        {
            InitializeComponent();

            HabitID = habitID;

            //Add the frequency options
            frequencies.Add(new FrequencyModel { FrequencyID = 100, Name = "Daily / Weekly" });          

            //Bind the data to the picker
            PickerFrequency.ItemsSource = frequencies;
            // The picker shows each model's Name while SelectedItem stays the FrequencyModel,
            // which save and ShowIncrement cast back.
            PickerFrequency.ItemDisplayBinding = new Binding("Name");

            //Add the goals and goal increments
            for (int i = 1; i <= 101; i++)
            {
                // Index i-1 holds the value i, so SelectedIndex + 1 is the chosen number. For
                // example, index 9 means 10, and the range is 1 to 101.
                PickerGoal.Items.Add(i.ToString());
                PickerIncrement.Items.Add(i.ToString());
            }
        }

        // ********** 
        // PAGE EVENTS
        // **********
        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Any failure from the load or from the index settings below falls to the catch
                // and is shown as an alert.
                var habit = App.Database.HabitGet(HabitID);

                //Set the frequency picker to the correct value
                if(habit.FrequencyID == (int)SevenDaysConstants.FrequencyList.Daily || habit.FrequencyID == (int)SevenDaysConstants.FrequencyList.Weekly)
                {
                    // Daily and Weekly both show as the one combined option.
                    PickerFrequency.SelectedItem = frequencies.Where(n => n.FrequencyID == 100).FirstOrDefault();
                }
                else
                {
                    // Any other ID is looked up in the list. With only ID 100 in it,
                    // FirstOrDefault returns null and nothing is selected.
                    PickerFrequency.SelectedItem = frequencies.Where(n => n.FrequencyID == habit.FrequencyID).FirstOrDefault();
                }                

                //Set the goal picker to the correct value
                PickerGoal.SelectedIndex = habit.Goal - 1;

                //Set the goal increment picker to the correct value
                PickerIncrement.SelectedIndex = habit.GoalIncrement - 1;

                // Runs after the pickers are set, so the switches reflect the stored days last.
                LoadDayToggles(habit.DaysArray);
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so OnAppearing returns while it is open.
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // Stops a second tap from starting another save while the alerts or the navigation
            // below are being awaited.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;

                var frequencyItem = (FrequencyModel)PickerFrequency.SelectedItem;
                var habit = App.Database.HabitGet(HabitID);

                // The checks run in order and only the first failing one is shown. With goal index
                // 4 (goal 5) and increment index 9 (10), the increment check rejects the save.
                // Goal index 0 skips the increment check because the increment is forced to 1
                // below.
                if(frequencyItem.FrequencyID == 100 && SwitchMonday.IsToggled == false && SwitchTuesday.IsToggled == false && SwitchWednesday.IsToggled == false && SwitchThursday.IsToggled == false && SwitchFriday.IsToggled == false && SwitchSaturday.IsToggled == false && SwitchSunday.IsToggled == false)
                {
                    await DisplayAlert("Frequency", "Please select which days you want to track your habit.", "OK");
                }
                else if (PickerGoal.SelectedIndex >= 1 && PickerIncrement.SelectedIndex > PickerGoal.SelectedIndex)
                {
                    await DisplayAlert("Frequency", "The default increment cannot be more than the daily goal.", "OK");
                }
                else if(PickerGoal.SelectedIndex >= 1 && habit.AppleHealth)
                {
                    // Apple Health is allowed only when the goal is 1 per day.
                    await DisplayAlert("Apple Health", "You cannot use Apple Health with habits that need to be completed more than once per day. Please set Apple Health to 'Not required' for this habit.", "OK");
                }
                else
                {
                    // A goal of 1 is stored as Weekly and any larger goal as Daily. For example,
                    // goal index 2 (goal 3) gives Daily.
                    if(frequencyItem.FrequencyID == 100 && PickerGoal.SelectedIndex == 0)
                    {
                        habit.FrequencyID = (int)SevenDaysConstants.FrequencyList.Weekly;
                    }
                    else
                    {
                        habit.FrequencyID = (int)SevenDaysConstants.FrequencyList.Daily;
                    }
                    
                    // Both the array and the label are built from the new FrequencyID and the
                    // seven switch states in Monday-to-Sunday order. LoadDayToggles later reads
                    // DaysArray back as comma-separated day numbers.
                    habit.DaysArray = CalendarHelper.DaysArray(habit.FrequencyID, SwitchMonday.IsToggled, SwitchTuesday.IsToggled, SwitchWednesday.IsToggled, SwitchThursday.IsToggled, SwitchFriday.IsToggled, SwitchSaturday.IsToggled, SwitchSunday.IsToggled);
                    habit.Days = CalendarHelper.DaysLabel(habit.FrequencyID, SwitchMonday.IsToggled, SwitchTuesday.IsToggled, SwitchWednesday.IsToggled, SwitchThursday.IsToggled, SwitchFriday.IsToggled, SwitchSaturday.IsToggled, SwitchSunday.IsToggled);
                    // Inverse of the picker index mapping, so index 0 stores a goal of 1.
                    habit.Goal = PickerGoal.SelectedIndex + 1;
                    //If habit has a daily goal greater than 1, get the selected increment - otherwise set increment to 1
                    habit.GoalIncrement = (habit.FrequencyID == (int)SevenDaysConstants.FrequencyList.Daily && habit.Goal > 1) ? PickerIncrement.SelectedIndex + 1 : 1;

                    // The habit is saved before the refresh message is sent, so listeners re-read
                    // the updated record, and then the modal is closed.
                    App.Database.HabitUpdate(habit);

                    MessagingCenter.Send<object, object>(this, "HabitPageRefresh", null);

                    await Shell.Current.Navigation.PopModalAsync();
                }
                // The finally block resets IsBusy as well, including the paths that only show a
                // validation alert.
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // The busy flag is cleared before awaiting the alert, so the button is usable
                // again while the error is shown.
                IsBusy = false;
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Counts the day switches that are on, giving a result from 0 to 7.
        /// </summary>
        private int NumDaysToggledOn()
        {
            int num = 0;

            if (SwitchMonday.IsToggled)
            {
                num = num + 1;
            }

            if (SwitchTuesday.IsToggled)
            {
                num = num + 1;
            }

            if (SwitchWednesday.IsToggled)
            {
                num = num + 1;
            }

            if (SwitchThursday.IsToggled)
            {
                num = num + 1;
            }

            if (SwitchFriday.IsToggled)
            {
                num = num + 1;
            }

            if (SwitchSaturday.IsToggled)
            {
                num = num + 1;
            }

            if (SwitchSunday.IsToggled)
            {
                num = num + 1;
            }

            return num;
        }

        /// <summary>
        /// All switches are cleared first so no state from an earlier showing survives. A null or
        /// blank string leaves every day off.
        /// </summary>
        private void LoadDayToggles(string daysArray)
        {
            //Turn all off initially
            SwitchMonday.IsToggled = false;
            SwitchTuesday.IsToggled = false;
            SwitchWednesday.IsToggled = false;
            SwitchThursday.IsToggled = false;
            SwitchFriday.IsToggled = false;
            SwitchSaturday.IsToggled = false;
            SwitchSunday.IsToggled = false;

            if (string.IsNullOrWhiteSpace(daysArray))
                return;

            //Separate it into array
            var arr = daysArray.Split(',');

            // Tokens are compared exactly, so " 3" with a space matches nothing. Unknown tokens
            // are ignored and duplicates are harmless. For example, "2,4,6" turns on Monday,
            // Wednesday and Friday, and "1" means Sunday.
            foreach(var day in arr)
            {
                if(day == "2")
                {
                    SwitchMonday.IsToggled = true;
                }
                else if(day == "3")
                {
                    SwitchTuesday.IsToggled = true;
                }
                else if(day == "4")
                {
                    SwitchWednesday.IsToggled = true;
                }
                else if(day == "5")
                {
                    SwitchThursday.IsToggled = true;
                }
                else if(day == "6")
                {
                    SwitchFriday.IsToggled = true;
                }
                else if(day == "7")
                {
                    SwitchSaturday.IsToggled = true;
                }
                else if(day == "1")
                {
                    SwitchSunday.IsToggled = true;
                }
            }
        }

        private void PickerFrequency_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The label text is the same whatever option is chosen.
            LabelGoalPer.Text = "Number Per Day";

            // The increment controls depend on both pickers, so both change handlers re-evaluate
            // them.
            ShowIncrement();
        }

        private void PickerGoal_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowIncrement();
        }

        private void ShowIncrement()
        {
            var frequencyItem = (FrequencyModel)PickerFrequency.SelectedItem;

            // The controls are visible only for the combined option with a goal above 1 (index >
            // 0). This matches save, which keeps the picked increment only for a Daily habit.
            if(frequencyItem.FrequencyID == 100 && PickerGoal.SelectedIndex > 0)
            {
                LabelIncrement.IsVisible = true;
                PickerIncrement.IsVisible = true;
                BoxViewIncrement.IsVisible = true;
                ButtonHelpIncrement.IsVisible = true;
            }
            else
            {
                LabelIncrement.IsVisible = false;
                PickerIncrement.IsVisible = false;
                BoxViewIncrement.IsVisible = false;
                ButtonHelpIncrement.IsVisible = false;
            }
        }

        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                // The pop is not awaited, so the finally block clears IsBusy before the modal has
                // closed.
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

        private void ButtonHelpIncrement_Clicked(object sender, EventArgs e)
        {
            // Explains that the increment is the step added each time progress is recorded on the
            // habit.
            DisplayAlert("Default Increment", "When you update your habit and increase the number you have completed, this is the number it will increase by. For example, if your goal is to do 100 press-ups per day and you always do 10 at a time, you would set the default increment to 10.", "Close");
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                //If switches already toggled on, toggle them off
                if (SwitchMonday.IsToggled && SwitchTuesday.IsToggled && SwitchWednesday.IsToggled && SwitchThursday.IsToggled && SwitchFriday.IsToggled && SwitchSaturday.IsToggled && SwitchSunday.IsToggled)
                {
                    SwitchMonday.IsToggled = false;
                    SwitchTuesday.IsToggled = false;
                    SwitchWednesday.IsToggled = false;
                    SwitchThursday.IsToggled = false;
                    SwitchFriday.IsToggled = false;
                    SwitchSaturday.IsToggled = false;
                    SwitchSunday.IsToggled = false;
                }
                else
                {
                    //Otherwise toggle them all on
                    SwitchMonday.IsToggled = true;
                    SwitchTuesday.IsToggled = true;
                    SwitchWednesday.IsToggled = true;
                    SwitchThursday.IsToggled = true;
                    SwitchFriday.IsToggled = true;
                    SwitchSaturday.IsToggled = true;
                    SwitchSunday.IsToggled = true;
                }
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so the finally block runs right away.
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
