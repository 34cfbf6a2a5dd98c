using Acr.UserDialogs;
using SevenDays.Controller;
using SevenDays.Model;
using SevenDays.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class FrequencyPage : ContentPage
    {
        #region Global variables

        string incrementValue;
        string goalValue;


        List<string> weekDays;
        List<string> incrementList;
        List<string> targetTypeList;

        public string IncrementValue { get => incrementValue; set => incrementValue = value; }
        public string GoalValue { get => goalValue; set => goalValue = value; }
        #endregion

        #region Init
        public FrequencyPage()
        {
            InitializeComponent();
        }
        #endregion

        #region OnAppearing
        protected override void OnAppearing()
        {
            //Water increment value
            incrementList = new List<string>
            {
                "150ml",
                "200ml",
                "250ml"
            };
            PickerIncrement.ItemsSource = incrementList;



            // The increment and goal controls are shown only when the page is opened from the
            // water-intake screen. For any other origin they are hidden, and IncrementValue and
            // GoalValue keep whatever value they already had.
            if (UserPreferences.Instance.OriginalScreen == AppConstants.WaterIntakeUnit)
            {
                //Set the default increment value.
                int defaultValue = LocalStorageService.Instance.GetValueFromKeyDB<UserPreferences, int>(AppConstants.DefaultIncrementValue, UserPreferences.Instance.SelectedHabit);

                // A stored value of zero or less counts as "not set", and the constant default is
                // used in its place.
                if (defaultValue > 0)
                {
                    IncrementValue = defaultValue.ToString();
                }
                else
                {

                    //Default water increment value
                    IncrementValue = AppConstants.IncrementValue;
                }

                // Selects the picker item whose text contains the numeric value, so "250" matches
                // "250ml". If nothing matches, FindIndex returns -1 and the picker is left with no
                // selection.
                PickerIncrement.SelectedIndex = incrementList.FindIndex(x => x.Contains(IncrementValue));


                BoxViewIncrement.IsVisible = true;
                LabelIncrement.IsVisible = true;
                PickerIncrement.IsVisible = true;



                //Goal picker TargetType
                targetTypeList = new List<string>
                {
                    AppConstants.TargetType40ml,
                    AppConstants.TargetType30ml,
                    AppConstants.TargetType35ml
                };
                PickerGoal.ItemsSource = targetTypeList;


                //Default water goal
                GoalValue = AppConstants.TargetType35ml;
                //Get the default target type
                var targetType = LocalStorageService.Instance.GetValueFromKeyDB<UserPreferences, string>(AppConstants.TargetType, UserPreferences.Instance.SelectedHabit);
                // Only a stored value that matches one of the three known target types replaces
                // the 35ml default. Anything else, including null, keeps the default.
                if (targetType == AppConstants.TargetType30ml || targetType == AppConstants.TargetType40ml || targetType == AppConstants.TargetType35ml)
                {
                    GoalValue = targetType;
                }

                // Matching uses Contains rather than equality, so the first entry whose text
                // includes GoalValue is selected.
                PickerGoal.SelectedIndex = targetTypeList.FindIndex(x => x.Contains(GoalValue));
                LabelGoalPer.IsVisible = true;
                PickerGoal.IsVisible = true;
            }
            else
            {
                BoxViewIncrement.IsVisible = false;
                LabelIncrement.IsVisible = false;
                PickerIncrement.IsVisible = false;
                LabelGoalPer.IsVisible = false;
                PickerGoal.IsVisible = false;
            }



            //Check if a weekday sequence is passed
            if (UserPreferences.Instance.VCWeekDaysSequence != null)
            {
                weekDays = UserPreferences.Instance.VCWeekDaysSequence.ToList();


                foreach (string weekDay in weekDays)
                {
                    // Matching is exact against the day constants, so a differently cased entry
                    // falls through to default and leaves its switch off. Save writes the days in
                    // lower case, so this matters when that data comes back here.
                    switch (weekDay)
                    {
                        case AppConstants.TheDayMonday:

                            SwitchMonday.IsToggled = true;
                            break;
                        case AppConstants.TheDayTuesday:

                            SwitchTuesday.IsToggled = true;
                            break;
                        case AppConstants.TheDayWednesday:

                            SwitchWednesday.IsToggled = true;
                            break;
                        case AppConstants.TheDayThursday:

                            SwitchThursday.IsToggled = true;
                            break;
                        case AppConstants.TheDayFriday:

                            SwitchFriday.IsToggled = true;
                            break;
                        case AppConstants.TheDaySaturday:

                            SwitchSaturday.IsToggled = true;
                            break;
                        case AppConstants.TheDaySunday:

                            SwitchSunday.IsToggled = true;
                            break;
                        default:

                            break;
                    }
                }
            }

            //Picker Frequency
            var frequency = new List<Frequency>
            {
                new Frequency { Key = 1, Value = AppConstants.Daily },
                new Frequency { Key = 2, Value = AppConstants.Weekly },
                new Frequency { Key = 3, Value = AppConstants.Custom }
            };

            PickerFrequency.ItemsSource = frequency;



            // Find returns null when no entry has the stored frequency key, and IndexOf(null) then
            // gives -1, which leaves the picker unselected. Setting SelectedIndex raises
            // PickerFrequency_SelectedIndexChanged, so the confirmation flow runs as part of
            // appearing.
            var frequencyPosition = frequency.IndexOf(frequency.Find(k => k.Key.Equals(UserPreferences.Instance.VCFrequencyType)));



            PickerFrequency.SelectedIndex = frequencyPosition;


            base.OnAppearing();
        }
        #endregion

        #region OnDisappearing
        protected override void OnDisappearing()
        {

            base.OnDisappearing();
        }
        #endregion

        #region Events

        #region Button Close Click
        async void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            ButtonCircleClose.IsEnabled = false;
            // Coming from the new-habit flow, the modal is closed. Otherwise the step state is
            // reset and the app navigates back to the stored origin route.
            if (UserPreferences.Instance.OriginalScreen == AppConstants.StartNewFrequency)
            {
                await Navigation.PopModalAsync(false);
            }
            else
            {
                UserPreferences.Instance.StartNewHabitStep = AppConstants.FrequencyStep;
                UserPreferences.Instance.StartNewHabitIdentityType = AppConstants.IdentityHabit;
                await Shell.Current.GoToAsync(UserPreferences.Instance.OriginalScreen);
            }
            ButtonCircleClose.IsEnabled = true;
        }
        #endregion

        #region Label tap
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            // If any day is on, all days are cleared after the dialog is awaited. The dialog's
            // result is not checked, so the days are cleared either way. If no day is on, all days
            // are turned on.
            if (SwitchMonday.IsToggled || SwitchTuesday.IsToggled || SwitchWednesday.IsToggled || SwitchThursday.IsToggled ||
                            SwitchFriday.IsToggled || SwitchSaturday.IsToggled || SwitchSunday.IsToggled)
            {
                await AreYouSureModal();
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
                SwitchMonday.IsToggled = true;
                SwitchTuesday.IsToggled = true;
                SwitchWednesday.IsToggled = true;
                SwitchThursday.IsToggled = true;
                SwitchFriday.IsToggled = true;
                SwitchSaturday.IsToggled = true;
                SwitchSunday.IsToggled = true;
            }
        }
        #endregion

        #region Picker
        async void PickerFrequency_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedItem = (Frequency)PickerFrequency.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }
            // Keys 1 and 2 (daily and weekly) always go through confirmation. Key 3 goes through
            // confirmation only when the habit is not already custom; otherwise a toast is shown
            // and the picker is forced back.
            if (selectedItem.Key <= 2 || !IsFrequencyTypeCustom)
            {
                var _continue = await AreYouSureFrequency(selectedItem.Value);
                if (_continue)
                {
                    // Weekly turns on all seven switches, while daily and custom clear them all.
                    // Custom therefore starts empty and needs the user to pick days.
                    if (selectedItem.Key == 2)
                    {
                        SwitchMonday.IsToggled = true;
                        SwitchTuesday.IsToggled = true;
                        SwitchWednesday.IsToggled = true;
                        SwitchThursday.IsToggled = true;
                        SwitchFriday.IsToggled = true;
                        SwitchSaturday.IsToggled = true;
                        SwitchSunday.IsToggled = true;
                    }
                    else
                    {
                        SwitchMonday.IsToggled = false;
                        SwitchTuesday.IsToggled = false;
                        SwitchWednesday.IsToggled = false;
                        SwitchThursday.IsToggled = false;
                        SwitchFriday.IsToggled = false;
                        SwitchSaturday.IsToggled = false;
                        SwitchSunday.IsToggled = false;
                    }

                    UserPreferences.Instance.VCFrequencyType = selectedItem.Key;
                }
                else
                {
                    // Picker positions are key minus 1 (key 1 is index 0), so this restores the
                    // saved frequency when the user declines. Setting the index raises this
                    // handler again.
                    PickerFrequency.SelectedIndex = (int)UserPreferences.Instance.VCFrequencyType - 1;
                }
            }
            else
            {
                await MobileMessaging.Instance.ShowToast(UserMessages.NotAllowedChangeFrequency);
                // The cast value of FrequencyType.Custom is used directly as a picker index, so it
                // must equal the custom entry's position in the list.
                PickerFrequency.SelectedIndex = (int)FrequencyType.Custom;
            }
        }
        #endregion

        #region Button
        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled while the save awaits, to block repeat taps, and is turned
            // back on at the end on every path.
            ButtonSave.IsEnabled = false;
            weekDays = new List<string>();
            // && binds tighter than ||, so the Custom check applies only to the Monday switch. Any
            // of Tuesday to Sunday being on lets the save through whatever the frequency type.
            if ((UserPreferences.Instance.VCFrequencyType == (int)FrequencyType.Custom && SwitchMonday.IsToggled || SwitchTuesday.IsToggled || SwitchWednesday.IsToggled || SwitchThursday.IsToggled ||
                SwitchFriday.IsToggled || SwitchSaturday.IsToggled || SwitchSunday.IsToggled) || UserPreferences.Instance.VCFrequencyType == (int)FrequencyType.Daily || UserPreferences.Instance.VCFrequencyType == (int)FrequencyType.Weekly)
            {
               
                
                // Only custom frequency records weekdays. For daily and weekly an empty sequence
                // is stored.
                if(UserPreferences.Instance.VCFrequencyType == (int)FrequencyType.Custom)
                {
                    if (SwitchMonday.IsToggled == true)
                    {
                        weekDays.Add(AppConstants.TheDayMonday.ToLower());
                    }
                    if (SwitchTuesday.IsToggled == true)
                    {
                        weekDays.Add(AppConstants.TheDayTuesday.ToLower());
                    }
                    if (SwitchWednesday.IsToggled == true)
                    {
                        weekDays.Add(AppConstants.TheDayWednesday.ToLower());
                    }
                    if (SwitchThursday.IsToggled == true)
                    {
                        weekDays.Add(AppConstants.TheDayThursday.ToLower());
                    }
                    if (SwitchFriday.IsToggled == true)
                    {
                        weekDays.Add(AppConstants.TheDayFriday.ToLower());
                    }
                    if (SwitchSaturday.IsToggled == true)
                    {
                        weekDays.Add(AppConstants.TheDaySaturday.ToLower());
                    }
                    if (SwitchSunday.IsToggled == true)
                    {
                        weekDays.Add(AppConstants.TheDaySunday.ToLower());
                    }
                }
                





                // Stores the choice in one of two ways. From the new-habit flow it goes into the
                // StartNewHabit fields and the modal is closed. From the water-intake screen it is
                // written to local storage and the app navigates back. Any other origin saves
                // nothing and stays on the page.
                switch (UserPreferences.Instance.OriginalScreen)
                {
                    case AppConstants.StartNewFrequency:
                    case AppConstants.FrequencyStep:
                        UserPreferences.Instance.StartNewHabitFrequencyWeekDaySequence = weekDays.ToArray();
                        UserPreferences.Instance.StartNewHabitFrequency = (int)UserPreferences.Instance.VCFrequencyType;
                        
                        //Goal and Increment value
                        UserPreferences.Instance.StartNewHabitIncrement = Convert.ToInt32(IncrementValue);
                        UserPreferences.Instance.StartNewHabitTargetType = GoalValue;

                        await Navigation.PopModalAsync(false);
                        break;
                    case AppConstants.WaterIntakeUnit:

                        //Update Db with new value.
                        //Frequency
                        LocalStorageService.Instance.UpdateValue<UserPreferences>(AppConstants.VCFrequencyType, UserPreferences.Instance.VCFrequencyType, UserPreferences.Instance.SelectedHabit);
                        LocalStorageService.Instance.UpdateValue<UserPreferences>(AppConstants.VCFrequencyTypeWeekDaySequence, weekDays.ToArray(), UserPreferences.Instance.SelectedHabit);
                        
                        //Target type
                        LocalStorageService.Instance.UpdateValue<UserPreferences>(AppConstants.TargetType, GoalValue, UserPreferences.Instance.SelectedHabit);


                        UserPreferences.Instance.StartNewHabitStep = AppConstants.FrequencyStep;
                        UserPreferences.Instance.StartNewHabitIdentityType = AppConstants.IdentityHabit;
                        
                        // The refresh flag is set before UpdateSocialCue is called, and both
                        // happen before navigation, so the habits view reloads with the values
                        // just written.
                        ViewHabitsController.IsRefreshing = true;
                        ViewHabitsController.UpdateSocialCue();
                        
                        await Shell.Current.GoToAsync(UserPreferences.Instance.OriginalScreen);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                await MobileMessaging.Instance.ShowToast(UserMessages.AtLeastOneOption);
            }

            ButtonSave.IsEnabled = true;
        }
        #endregion

        #region Picker
        async void PickerIncrement_SelectedIndexChanged(object sender, EventArgs e)
        {

            var _continue = await AreYouSureDefaultIncrement();
            if (_continue)
            {
                var newValue = PickerIncrement.SelectedItem.ToString();
                // Only items ending in "ml" are accepted. The unit is stripped so that only the
                // number is stored, for example "200ml" becomes "200".
                if(newValue.Contains("ml")){

                    //Update the model object
                    IncrementValue = newValue.Replace("ml", "");

                    //Update Db with new value.
                    LocalStorageService.Instance.UpdateValue<UserPreferences>(AppConstants.DefaultIncrementValue, IncrementValue, UserPreferences.Instance.SelectedHabit);
                    // The same increment is stored both as the default increment and as the
                    // current goal value, in the second case as an integer.
                    LocalStorageService.Instance.UpdateValue<UserPreferences>(AppConstants.CurrentGoalValue, Convert.ToInt32(IncrementValue), UserPreferences.Instance.SelectedHabit);
                }
            }
            else
            {
                //Revert to the original item.
                PickerIncrement.SelectedIndex = incrementList.FindIndex(x => x.Contains(IncrementValue));
            }
        }

		async void PickerGoal_SelectedIndexChanged(object sender, EventArgs e)
		{

			// Setting SelectedIndex in OnAppearing also triggers this handler, so opening the page
			// from the water-intake screen asks for confirmation once.
			var _continue = await AreYouSureTargetType();
			if (_continue)
			{
				var newValue = PickerGoal.SelectedItem.ToString();
                GoalValue = newValue;
				//Update Db with new value.
				
				LocalStorageService.Instance.UpdateValue<UserPreferences>(AppConstants.TargetType, GoalValue, UserPreferences.Instance.SelectedHabit);
			}
			else
			{
				//Revert to the original item.
				PickerGoal.SelectedIndex = targetTypeList.FindIndex(x => x.Contains(GoalValue));
			}
		}
		#endregion

		#region Help button increment
		async void ButtonHelpIncrement_Clicked(object sender, EventArgs e)
        {
            ButtonHelpIncrement.IsEnabled = false;

            var myAction = await UserDialogs.Instance.ActionSheetAsync(
                            title: AppConstants.Information,
                            cancel: AppConstants.Close,
                            destructive: null,
                            buttons: new[] { AppConstants.Change });

            if(myAction == AppConstants.Change)
            {
                // Marks the new-habit flow as changing the selected habit at its title step as a
                // water identity. Closing or saving then returns by way of StartNewFrequency.
                UserPreferences.Instance.OriginalScreen = AppConstants.StartNewFrequency;
                UserPreferences.Instance.StartNewHabitIndex = UserPreferences.Instance.SelectedHabit;
                UserPreferences.Instance.ChangingHabit = true;
                UserPreferences.Instance.StartNewHabitStep = AppConstants.TitleStep;
                UserPreferences.Instance.StartNewHabitIdentityType = AppConstants.IdentityWater;
                await Shell.Current.GoToAsync(AppConstants.StartNewStepIdentityPost);
            }
            ButtonHelpIncrement.IsEnabled = true;
        }
        #endregion

        #endregion
    }
}
