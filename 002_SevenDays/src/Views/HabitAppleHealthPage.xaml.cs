/*
 * Lets the user link one habit to a single Apple Health target (a step count, active calories,
 * minutes of a chosen workout type) or to no target at all. The constructor fills the picker,
 * OnAppearing preselects the habit's stored target, and the picker handler shows the matching
 * input frame. Save checks the choice, writes it through HealthUpdateSave, sends
 * "HabitPageRefresh" and closes the modal. Picker IDs act as markers: 0 means no choice yet, -1
 * steps, -2 calories, -3 not required, and any positive ID is a database workout type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SevenDays.Helpers;
using SevenDays.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace SevenDays.Views
{
    public partial class HabitAppleHealthPage : ContentPage
    {
        /// <summary>
        /// Picker source: the two marker entries come first, then database workout types together
        /// with the steps and calories entries, sorted by name.
        /// </summary>
        public List<WorkoutActivityTypeModel> Activities;
        /// <summary>
        /// The habit is fetched again from the database on every load and save rather than kept as
        /// an object.
        /// </summary>
        int HabitID;

        public HabitAppleHealthPage(int habitID)
        {
            InitializeComponent();

            this.HabitID = habitID;

            Activities = new List<WorkoutActivityTypeModel>();

            // These two entries stay on top because they are added before the sorted range is
            // appended.
            Activities.Add(new WorkoutActivityTypeModel { ID = 0, Name = "-- Please select your activity --" });
            Activities.Add(new WorkoutActivityTypeModel { ID = -3, Name = "Apple Health not required" });

            var dbItems = App.Database.WorkoutActivityTypeList();
            // Steps and calories go into the list before sorting, so they appear alphabetically
            // among workout types rather than pinned at the top.
            dbItems.Add(new WorkoutActivityTypeModel { ID = -1, Name = "Steps taken" });
            dbItems.Add(new WorkoutActivityTypeModel { ID = -2, Name = "Active calories burned" });

            foreach (var item in dbItems.OrderBy(n => n.Name).ToList())
            {
                Activities.Add(item);
            }

            PickerActivities.ItemsSource = Activities;
            PickerActivities.ItemDisplayBinding = new Binding("Name");
            // Starts on the placeholder; OnAppearing may replace this with the habit's saved
            // target.
            PickerActivities.SelectedItem = Activities.Where(n => n.ID == 0).FirstOrDefault();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                IsBusy = true;

                var habit = App.Database.HabitGet(HabitID);
                if (habit != null)
                {
                    // Checks run in a fixed order: AppleHealth off selects the placeholder
                    // whatever the other fields hold, then a step count wins over calories, which
                    // wins over a workout.
                    if (!habit.AppleHealth)
                    {
                        PickerActivities.SelectedItem = Activities.Where(n => n.ID == 0).FirstOrDefault();
                    }
                    else if (habit.HealthStepCount != null)
                    {
                        PickerActivities.SelectedItem = Activities.Where(n => n.ID == -1).FirstOrDefault();
                        EntrySteps.Text = habit.HealthStepCount.ToString();
                    }
                    else if (habit.HealthActiveEnergyBurned != null)
                    {
                        PickerActivities.SelectedItem = Activities.Where(n => n.ID == -2).FirstOrDefault();
                        EntryCalories.Text = habit.HealthActiveEnergyBurned.ToString();
                    }
                    else if (habit.HealthWorkout != null)
                    {
                        if (habit.HealthWorkoutMinutes != null)
                        {
                            // Finds the entry whose WorkoutActivityType equals the stored workout,
                            // then selects the entry with that entry's ID.
                            PickerActivities.SelectedItem = Activities.Where(n => n.ID == Activities.Where(c => c.WorkoutActivityType == habit.HealthWorkout).FirstOrDefault().ID).FirstOrDefault();
                            EntryMinutes.Text = habit.HealthWorkoutMinutes.ToString();
                        }
                    }
                }

                // Runs after preselection, also when no habit was found for HabitID.
                var service = DependencyService.Get<IHealthKitIntegration>();
                service.ValidateAuthorization();
            }
            catch (Exception ex)
            {
                // The alert text is whatever ErrorHelper.LogError returns for the exception.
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

                // Only -3 passes this goal check, so with Goal 2 even the placeholder (ID 0) gets
                // this alert instead of "Please select an activity".
                if (App.Database.HabitGet(HabitID).Goal > 1 && PickerActivities.SelectedItem != null && ((WorkoutActivityTypeModel)PickerActivities.SelectedItem).ID != -3)
                {
                    DisplayAlert("Apple Health", "You cannot use Apple Health with habits that need to be completed more than once per day. Please set Apple Health to 'Not required' or update this habit to only be required once per day.", "OK");
                }
                else if (PickerActivities.SelectedItem != null && ((WorkoutActivityTypeModel)PickerActivities.SelectedItem).ID != 0)
                {
                    var workoutActivityType = (WorkoutActivityTypeModel)PickerActivities.SelectedItem;

                    // A failed parse leaves 0, so empty or non-numeric text, for example "abc",
                    // counts as 0 and ends in the "1 or higher" alert.
                    int.TryParse(EntrySteps.Text, out int steps);
                    int.TryParse(EntryCalories.Text, out int calories);
                    int.TryParse(EntryMinutes.Text, out int minutes);

                    // Each branch saves exactly one target and passes null for the others, which
                    // clears any earlier target.
                    if (workoutActivityType.ID == -1 && steps > 0)
                    {
                        HealthUpdateSave(true, null, steps, null, null);
                        MessagingCenter.Send<object, object>(this, "HabitPageRefresh", null);
                        Shell.Current.Navigation.PopModalAsync();
                    }
                    else if (workoutActivityType.ID == -2 && calories > 0)
                    {
                        HealthUpdateSave(true, null, null, calories, null);
                        MessagingCenter.Send<object, object>(this, "HabitPageRefresh", null);
                        Shell.Current.Navigation.PopModalAsync();
                    }
                    else if (workoutActivityType.ID > 0 && minutes > 0)
                    {
                        // The workout string comes from a fresh database list looked up by ID, not
                        // from the selected picker entry's own field.
                        var workoutActivityTypes = App.Database.WorkoutActivityTypeList();
                        HealthUpdateSave(true, workoutActivityTypes.Where(n => n.ID == workoutActivityType.ID).FirstOrDefault().WorkoutActivityType, null, null, minutes);
                        MessagingCenter.Send<object, object>(this, "HabitPageRefresh", null);
                        Shell.Current.Navigation.PopModalAsync();
                    }
                    else if (workoutActivityType.ID == -3)
                    {
                        // Choosing "not required" turns AppleHealth off and clears every Health
                        // field; no value is needed.
                        HealthUpdateSave(false, null, null, null, null);
                        MessagingCenter.Send<object, object>(this, "HabitPageRefresh", null);
                        Shell.Current.Navigation.PopModalAsync();
                    }
                    else
                        DisplayAlert("7 Days", "Please enter a value of 1 or higher.", "Close");
                }
                else
                {
                    DisplayAlert("7 Days", "Please select an activity.", "Close");
                }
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

        /// <summary>
        /// Loads the habit, overwrites all five Health fields together, then writes it back.
        /// Callers must pass null for fields that should not stay set.
        /// </summary>
        void HealthUpdateSave(bool appleHealth, string workout, int? steps, int? calories, int? minutes)
        {
            var habit = App.Database.HabitGet(HabitID);
            habit.AppleHealth = appleHealth;
            habit.HealthWorkout = workout;
            habit.HealthStepCount = steps;
            habit.HealthActiveEnergyBurned = calories;
            habit.HealthWorkoutMinutes = minutes;
            App.Database.HabitUpdate(habit);
        }

        /// <summary>
        /// Closes without saving and without sending the refresh message.
        /// </summary>
        void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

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

        void PickerActivities_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                if (PickerActivities.SelectedItem != null)
                {
                    var workoutActivityType = (WorkoutActivityTypeModel)PickerActivities.SelectedItem;

                    // The placeholder and "not required" hide every input. Hidden entries keep
                    // their text, but Save reads only the entry that matches the selected ID.
                    if (workoutActivityType.ID == 0 || workoutActivityType.ID == -3)
                    {
                        FrameSteps.IsVisible = false;
                        FrameCalories.IsVisible = false;
                        FrameDuration.IsVisible = false;
                    }
                    else if (workoutActivityType.ID == -1)
                    {
                        FrameSteps.IsVisible = true;
                        FrameCalories.IsVisible = false;
                        FrameDuration.IsVisible = false;
                    }
                    else if (workoutActivityType.ID == -2)
                    {
                        FrameSteps.IsVisible = false;
                        FrameCalories.IsVisible = true;
                        FrameDuration.IsVisible = false;
                    }
                    else if (workoutActivityType.ID > 0)
                    {
                        FrameSteps.IsVisible = false;
                        FrameCalories.IsVisible = false;
                        FrameDuration.IsVisible = true;
                    }
                }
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
