/*
 * Lets the user choose how the friends page is shown: a sort order, a group filter, and whether
 * they appear on it themselves. The constructor loads the stored user, shows their profile
 * picture, and preselects the pickers and switch from the saved settings. Save writes the chosen
 * picker keys back as integers, sets a friends refresh flag on the App when any setting changed,
 * and closes the modal. Close dismisses the page without saving.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FriendsSettingsPage : ContentPage
    {
        /// <summary>
        /// Sort options whose Key is the string form of the integer stored in
        /// SettingFriendsPageSort, for example "3" for Most Recently Updated.
        /// </summary>
        public List<KeyValueModel> Sorts;
        /// <summary>
        /// Filter options: three fixed entries with keys 0 to 2, followed by the user's friend
        /// groups keyed by their GroupID.
        /// </summary>
        public List<KeyValueModel> FilterGroups;

        public FriendsSettingsPage()
        {
            InitializeComponent();

            var user = App.Database.UserGet();


            var profileImageUrl = AppConstants.UserPictureUrl;
            // A user with no stored image gets a default picture name appended to the same base
            // URL.
            if (string.IsNullOrWhiteSpace(user.ProfileImage))
            {
                profileImageUrl += "profile.png";
            }
            else
            {
                profileImageUrl += user.ProfileImage;
            }

            ImageProfile.Source = profileImageUrl;

            //Me on Page
            if (user.SettingFriendsPageMe)
            {
                SwitchMe.IsToggled = true;
            }
            else
            {
                SwitchMe.IsToggled = false;
            }

            //Sort
            Sorts = new List<KeyValueModel>()
            {
                new KeyValueModel(){ Key = "0", Value = "First Name A-Z"},
                new KeyValueModel(){ Key = "1", Value = "Last Name A-Z"},
                new KeyValueModel(){ Key = "2", Value = "Group Names A-Z" },
                new KeyValueModel(){ Key = "3", Value = "Most Recently Updated" },
                new KeyValueModel(){ Key = "4", Value = "Week Complete Percentage" },
                new KeyValueModel(){ Key = "5", Value = "Active Streak" },
                new KeyValueModel(){ Key = "6", Value = "Joint Streak" },

            };
            PickerFriendsSort.ItemsSource = Sorts;
            PickerFriendsSort.ItemDisplayBinding = new Binding("Value");

            // Finds the saved integer by comparing its string form with each Key. If no key
            // matches, the picker starts with no selection.
            PickerFriendsSort.SelectedItem = Sorts.Where(n => n.Key == user.SettingFriendsPageSort.ToString()).FirstOrDefault();

            //Filter
            FilterGroups = new List<KeyValueModel>()
            {
                new KeyValueModel(){ Key = "0", Value = "All Friends"},
                new KeyValueModel(){ Key = "1", Value = "No Groups"},
                new KeyValueModel(){ Key = "2", Value = "Multiple Groups"},
            };

            var groups = App.Database.FriendGroupsList();
            if(groups != null && groups.Count > 0)
            {
                // Groups are sorted by name so they appear alphabetically after the fixed entries.
                groups = groups.OrderBy(n => n.Name).ToList();
                foreach (var grp in groups)
                {
                    FilterGroups.Add(new KeyValueModel() { Key = grp.GroupID.ToString(), Value = grp.Name });
                }
            }

            PickerFriendsGroup.ItemsSource = FilterGroups;
            PickerFriendsGroup.ItemDisplayBinding = new Binding("Value");

            // Uses the same string-key lookup as the sort picker, so a saved value of 2 selects
            // Multiple Groups.
            PickerFriendsGroup.SelectedItem = FilterGroups.Where(n => n.Key == user.SettingFriendsPageGroups.ToString()).FirstOrDefault();
        }

        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {

            try
            {
                IsBusy = true;   
                // The pop is not awaited, so the finally block clears IsBusy as soon as the pop
                // has started.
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
                this.IsBusy = true;

                UserModel userNew = App.Database.UserGet();

                // A second read of the stored settings, taken before the update, serves as the
                // baseline for detecting changes.
                UserModel userOld = App.Database.UserGet();

                // Keys are parsed back to int. If a picker has no selection, reading Key throws,
                // and the catch shows the logged error in an alert.
                userNew.SettingFriendsPageSort = Convert.ToInt32(((KeyValueModel)PickerFriendsSort.SelectedItem).Key);
                userNew.SettingFriendsPageGroups = Convert.ToInt32(((KeyValueModel)PickerFriendsGroup.SelectedItem).Key);
                userNew.SettingFriendsPageMe = SwitchMe.IsToggled;

                // The update is written before the comparison, so the refresh flag is set only
                // after the new settings are stored.
                App.Database.UserUpdate(userNew);

                // FriendsViewModel clears the refresh flag when it reloads. Saving with no changes
                // leaves it as it was.
                if(userNew.SettingFriendsPageGroups != userOld.SettingFriendsPageGroups || userNew.SettingFriendsPageSort != userOld.SettingFriendsPageSort || userNew.SettingFriendsPageMe != userOld.SettingFriendsPageMe)
                {
                    ((App)Application.Current).GlobalUpdateFriends = true;
                }

                // This is not awaited, so IsBusy is reset right after the modal starts closing.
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
