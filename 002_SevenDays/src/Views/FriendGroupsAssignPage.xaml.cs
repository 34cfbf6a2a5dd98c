/*
 * Shows a modal page where the user picks which friend groups one friend belongs to, with one
 * switch per group. The friend's current group IDs come in as a comma-separated string, and the
 * groups are loaded from the local database into a bound collection. The list reloads when a
 * "FriendGroupsAssignRefresh" message arrives with a newly created group ID, and that group starts
 * switched on. Each switch change is recorded on its model. Saving sends one API call per changed
 * group, broadcasts the friend's resulting groups as "FriendGroupsAssignChange", then closes the
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;

using SevenDays.Models;
using SevenDays.CustomElements;
using SevenDays.Helpers;

namespace SevenDays.Views
{
    public partial class FriendGroupsAssignPage : ContentPage
    {
        #region Class Variables.
        /// <summary>
        /// Bound as the collection view's item source, so clearing and adding in LoadFriendGroups
        /// updates the list on screen.
        /// </summary>
        public ObservableCollection<FriendsGroupModel> FriendGroups;
        private long FriendUserID;
        /// <summary>
        /// Comma-separated group IDs the friend is already in, for example "3,7"; null or empty
        /// means none.
        /// </summary>
        private string InGroups;
        #endregion

        #region Page Constructor.
        public FriendGroupsAssignPage(long friendUserID, string inGroups)
        {
            InitializeComponent();

            FriendUserID = friendUserID;
            InGroups = inGroups;

            FriendGroups = new ObservableCollection<FriendsGroupModel>();
            CollectionViewFriendGroups.ItemsSource = FriendGroups;

            // Passing zero as the created group ID means only the groups listed in InGroups start
            // switched on.
            LoadFriendGroups(0);

            // The message payload is the ID of a group created elsewhere; reloading with it also
            // switches that group on.
            MessagingCenter.Subscribe<System.Object, long>(this, "FriendGroupsAssignRefresh", (sender, args) => {
                try
                {
                    LoadFriendGroups(args);
                }
                catch { }
            });
        }
        #endregion

        #region Instance Methods.
        private void LoadFriendGroups(long createdGroupID)
        {
            List<long> inGroupsList = new List<long>();

            if (InGroups != null && InGroups.Length > 0)
            {
                // "3,7" becomes [3, 7]; long.Parse throws on any entry that is not a number.
                inGroupsList = InGroups.Split(new char[] { ',' }).Select(long.Parse).ToList();
            }

            List<FriendsGroupModel> c_FriendGroups = App.Database.FriendGroupsList();
            FriendGroups.Clear();
            foreach (FriendsGroupModel group in c_FriendGroups)
            {
                // A group starts switched on if it is in the parsed list or is the group that was
                // just created.
                if (inGroupsList.IndexOf(group.GroupID) != -1 || group.GroupID == createdGroupID)
                {
                    group.Toggled = true;
                }
                FriendGroups.Add(group);
            }

            // Save and Manage are shown only when at least one group exists.
            if (FriendGroups.Count > 0)
            {
                ButtonSave.IsVisible = true;
                ButtonManage.IsVisible = true;
            }
            else
            {
                ButtonSave.IsVisible = false;
                ButtonManage.IsVisible = false;
            }
        }
        #endregion

        #region Control Events.
        private async void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                await Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception exc)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(exc), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                Switch c_Sender = (Switch)sender;

                // Each switch carries its group ID in ClassId; if parsing fails, the ID becomes 0.
                long.TryParse(c_Sender.ClassId, out long c_GroupID);
                foreach (FriendsGroupModel group in FriendGroups)
                {
                    if (group.GroupID == c_GroupID)
                    {
                        // ChangedLocally marks the group for an API call on save.
                        group.ChangedLocally = true;
                        group.Toggled = c_Sender.IsToggled;
                    }
                }
            }
            catch (Exception exc)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(exc), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void ButtonManage_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Shell.Current.Navigation.PushModalAsync(new FriendGroupsPage(true));
            }
            catch (Exception exc)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(exc), "Close");
            }
        }

        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Checking the connection first means no API calls start when the device is
                // offline.
                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                IsBusy = true;

                bool c_HasToggled = false;
                List<long> inGroups = new List<long>();
                string c_InGroupsCSV = "";
                // Changed groups are sent one at a time and in order, and every switched-on group
                // is collected both as a list and as a CSV such as "3,7".
                foreach (FriendsGroupModel group in FriendGroups)
                {
                    if (group.ChangedLocally)
                    {
                        // Sends 1 to add the friend to the group and 0 to remove them.
                        await APIHelper.FriendsGroupAssign(FriendUserID, group.GroupID, group.Toggled ? 1 : 0);
                        c_HasToggled = true;
                    }

                    if (group.Toggled)
                    {
                        inGroups.Add(group.GroupID);
                        c_InGroupsCSV = GeneralHelper.AddToDelimitedString(c_InGroupsCSV, group.GroupID.ToString(), ",");
                    }
                }

                // Listeners are notified only when something changed, and the message carries the
                // full set of switched-on groups, not just the changes.
                if (c_HasToggled)
                {
                    UserGroupsModel item = new UserGroupsModel
                    {
                        UserID = FriendUserID,
                        GroupIDs = inGroups,
                        GroupIDsCSV = c_InGroupsCSV
                    };
                    MessagingCenter.Send<System.Object, System.Object>(this, "FriendGroupsAssignChange", item);
                }

                await Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception exc)
            {
                // If an API call throws, the loop stops there, so groups sent before it stay saved
                // while the page remains open.
                await DisplayAlert("7 Days", ErrorHelper.LogError(exc), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
