/*
 * Shows the user's friend groups from the local database and lets the user create, recolour, edit
 * or delete them. Local edits mark a group's ChangedLocally flag, and closing the page sends the
 * flagged groups to the API. Colour choices come back from ColourPage through MessagingCenter:
 * "FriendGroupColourID" sets the colour for a new group and "FriendGroupUpdateColourID" sets the
 * colour of an existing group. When opened from the assign page, the list is hidden. In that case,
 * saving a new group sends "FriendGroupsAssignRefresh" with the new ID and closes the modal.
 */
namespace SevenDays.Views;

using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SevenDays.CustomElements;
using SevenDays.Helpers;
using SevenDays.Models;
using Services;
using SevenDays.Converters;
using System.Collections.ObjectModel;


/// <summary>
/// FriendGroupsPage UI class
/// </summary>
public partial class FriendGroupsPage : ContentPage
{
    /// <summary>
    /// Friend Groups
    /// </summary>
    public ObservableCollection<FriendsGroupModel> FriendGroups;

    /// <summary>
    /// If page has been loaded
    /// </summary>
    private bool _loaded = false;

    /// <summary>
    /// If the page is being called from the Assign To page
    /// </summary>
    private bool FromAssignPage;

    /// <summary>
    /// If the forms has been changed
    /// </summary>
    private bool TriggerRefresh;

    /// <summary>
    /// FriendGroupsPage UI constructor
    /// </summary>
    /// <param name="fromAssignPage">If the page is being called from the Assign To page</param>
    public FriendGroupsPage(bool fromAssignPage = false)
    {
        this.InitializeComponent();

        this.LabelColour.Text = LanguageHelper.LngColour(true);

        this.FromAssignPage = fromAssignPage;

        // The collection is bound once here, and later code changes its contents rather than
        // replacing it, so the CollectionView keeps tracking the same instance.
        this.FriendGroups = new ObservableCollection<FriendsGroupModel>();
        this.CollectionViewFriendGroups.ItemsSource = this.FriendGroups;

        // The list is loaded and existing-group colour changes are handled only in normal mode.
        // From the assign page, only the new-group form is shown.
        if (!this.FromAssignPage)
        {
            this.LoadFriendGroups();

            MessagingCenter.Subscribe<object, object>(this, "FriendGroupUpdateColourID", (sender, args) =>
            {
                try
                {
                    // The message is expected as "groupID:colourID". For example, "12:3" gives
                    // groupID 12 and colourID 3. A failed parse leaves 0, and a message without a
                    // colon throws, which the empty catch swallows.
                    var argsArray = args.ToString().Split(':').ToList();

                    long.TryParse(argsArray[0], out long groupID);
                    int.TryParse(argsArray[1], out int colourID);

                    foreach (var friendGroup in this.FriendGroups)
                    {
                        // Picking the colour a group already has changes nothing, so the group is
                        // not marked for upload.
                        if (friendGroup.GroupID == groupID && friendGroup.ColourID != colourID)
                        {
                            // A new model replaces the old one at the same index. The list then
                            // reports a replacement and the item is redrawn. ChangedLocally makes
                            // the close handler send it to the API.
                            var updated = new FriendsGroupModel()
                            {
                                Name = friendGroup.Name,
                                ColourID = colourID,
                                GroupID = friendGroup.GroupID,
                                UserID = friendGroup.UserID,
                                ChangedLocally = true
                            };

                            App.Database.FriendGroupUpsert(updated);
                            var idx = this.FriendGroups.IndexOf(friendGroup);
                            this.FriendGroups[idx] = updated;

                            // Only the first group with a matching ID is updated.
                            break;
                        }
                    }
                }
                catch { }
            });
        }
        else
        {
            this.StackLayoutGroupList.IsVisible = false;
        }

        this.LoadColour();
        // This subscription is active in both modes. It only recolours the new-group button, and
        // the chosen colour is used when the group is saved.
        MessagingCenter.Subscribe<object, object>(this, "FriendGroupColourID", (sender, args) =>
        {
            try
            {
                this.ButtonColourID = Convert.ToInt32(args);
                this.LoadColour();
            }
            catch { }
        });

        // Set last, so edit events raised while the constructor fills the list are ignored by
        // CustomEntryNoBorder_TextChanged.
        this._loaded = true;
    }

    /// <summary>
    /// Load friend groups
    /// </summary>
    private void LoadFriendGroups()
    {
        // Get the friend groups
        var friendGroups = App.Database.FriendGroupsList();

        // Clearing and refilling keeps the bound instance, so the view shows the database's
        // current list without rebinding.
        this.FriendGroups.Clear();
        foreach (var friendGroup in friendGroups)
        {
            this.FriendGroups.Add(friendGroup);
        }
    }

    /// <summary>
    /// The colour ID for the colour to be assigned to the new group
    /// </summary>
    private int ButtonColourID = 7;

    /// <summary>
    /// Load colour as specified by the ButtonColourID
    /// </summary>
    private void LoadColour()
    {
        // Maps the colour ID to a display colour for the new-group button.
        this.ButtonColour.BackgroundColor = Constants.ColourListColour(this.ButtonColourID);
    }

    /// <summary>
    /// Show the colour picker on pushing the button
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Arguments</param>
    private async void ButtonColour_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Stops repeated taps from opening more than one colour picker.
            if (this.IsBusy) { return; }

            this.IsBusy = true;

            // The colours of all existing groups are passed to ColourPage. This call passes true
            // and group 0, while Button_Clicked passes false and a real group ID.
            var currentColourList = new List<int>();
            foreach (var friendGroup in this.FriendGroups)
            {
                currentColourList.Add(friendGroup.ColourID);
            }

            await Shell.Current.Navigation.PushModalAsync(new ColourPage(currentColourList, 0, 0, true, 0));

            this.IsBusy = false;
        }
        catch (Exception ex)
        {
            this.IsBusy = false;
            await this.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
        }
        finally
        {
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Close modal and push refresh if required
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Arguments</param>
    private async void ButtonCircleClose_Clicked(object sender, EventArgs e)
    {
        try
        {
            this.IsBusy = true;

            // Without internet, nothing is sent and the modal still closes. Flagged groups keep
            // their ChangedLocally flag.
            if (GeneralHelper.HasInternetAccess())
            {
                foreach (var friendGroup in this.FriendGroups)
                {
                    if (friendGroup.ChangedLocally)
                    {
                        // Each locally changed group is upserted one at a time. TriggerRefresh may
                        // already be true from an earlier save or delete.
                        await APIHelper.FriendsGroupUpsert(friendGroup);
                        this.TriggerRefresh = true;
                    }
                }

                if (this.TriggerRefresh)
                {
                    // The local table is replaced from the API list only when something changed,
                    // so the IDs and values match the server.
                    App.Database.FriendGroupsUpdate(await APIHelper.FriendGroupsList(true));
                }

                if (this.FromAssignPage && this.TriggerRefresh)
                {
                    // Sends 0 instead of a group ID, because several groups may have changed and
                    // the assign page only needs to reload.
                    MessagingCenter.Send<object, long>(this, "FriendGroupsAssignRefresh", 0);
                }
            }

            await Shell.Current.Navigation.PopModalAsync();
        }
        catch (Exception ex)
        {
            await this.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
        }
        finally
        {
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Save record
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Arguments</param>
    private async void ButtonSave_Clicked(object sender, EventArgs e)
    {
        try
        {
            // The internet check comes first, because the new group must get its ID from the API
            // before it is stored locally.
            if (!GeneralHelper.HasInternetAccess()) { await this.DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close"); return; }

            this.IsBusy = true;

            // Blank or whitespace-only names are rejected. The finally block still clears IsBusy
            // after this return.
            if (string.IsNullOrWhiteSpace(this.EntryGroupName.Text))
            {
                await this.DisplayAlert("Group", "Please enter a group name.", "Close"); return;
            }

            string name = this.EntryGroupName.Text.Trim();

            // No GroupID is set here. The model returned by the API carries the assigned ID, and
            // that model is what gets stored locally.
            var friendGroup = new FriendsGroupModel()
            {
                Name = name,
                ColourID = this.ButtonColourID,
                UserID = ((App)Application.Current).GlobalUser.UserID,
            };
            friendGroup = await APIHelper.FriendsGroupUpsert(friendGroup);
            App.Database.FriendGroupUpsert(friendGroup);

            this.EntryGroupName.Text = "";

            // In normal mode, the list is reloaded so the new group appears. From the assign page,
            // the new ID is sent back so that page can pick it, and the modal closes.
            if (!this.FromAssignPage)
            {
                this.LoadFriendGroups();
                this.TriggerRefresh = true;
            }
            else
            {
                MessagingCenter.Send<object, long>(this, "FriendGroupsAssignRefresh", friendGroup.GroupID);
                await Shell.Current.Navigation.PopModalAsync();
            }
        }
        catch (Exception ex)
        {
            await this.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
        }
        finally
        {
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Display confirmation alert to delete the friend group
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Arguments</param>
    private async void OnDelete(object sender, EventArgs e)
    {
        try
        {
            if (!GeneralHelper.HasInternetAccess()) { await this.DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close"); return; }

            this.IsBusy = true;

            // The button's ClassId holds the group ID. A failed parse gives 0.
            int.TryParse((sender as Button).ClassId, out int groupID);

            bool answer = await this.DisplayAlert("Are You Sure?", "If you delete the group, it will also remove anyone from the group.", "Delete Group", "Cancel");
            if (answer)
            {
                // The group is removed from the view and the local database only after the API
                // reports a successful delete.
                bool response = await APIHelper.FriendsGroupDelete(groupID);

                if (response)
                {
                    ((App)Application.Current).GlobalUpdateFriends = true;

                    // Finds the in-memory model, because both the list removal and the database
                    // delete need the object, not just its ID.
                    var friendGroup = FriendGroups.Where(n => n.GroupID == groupID).FirstOrDefault();
                    this.FriendGroups.Remove(friendGroup);
                    App.Database.FriendGroupDelete(friendGroup);

                    this.TriggerRefresh = true;
                }
                else { await this.DisplayAlert("7 Days", AppConstants.MsgDefaultError, "Close"); }
            }
        }
        catch (Exception ex)
        {
            await this.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
        }
        finally
        {
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Triggered when edit event is completed
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Arguments</param>
    private void CustomEntryNoBorder_TextChanged(object sender, FocusEventArgs e)
    {
        try
        {
            // Ignores events raised before the constructor has finished.
            if (!this._loaded) { return; }

            var customEntry = (CustomEntryNoBorder)sender;
            int.TryParse(customEntry.ClassId, out int groupID);
            var value = customEntry.Text;

            var friendGroup = FriendGroups.Where(n => n.GroupID == groupID).FirstOrDefault();
            // Only non-empty text flags the group for upload when the page closes.
            if (friendGroup != null && value.Length > 0)
            {
                friendGroup.ChangedLocally = true;
            }
        }
        catch (Exception ex)
        {
            this.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
        }
        finally 
        {
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Show the colour picker on pushing the button for a specific group
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Arguments</param>
    private async void Button_Clicked(object sender, EventArgs e)
    {
        try
        {
            this.IsBusy = true;

            int.TryParse((sender as Button).ClassId, out int groupID);
            // A failed ClassId parse gives 0, and in that case no picker is opened.
            if (groupID > 0)
            {
                var currentColourList = new List<int>();
                // The group's own colour is left out of the used colours, so its current colour
                // does not count as taken.
                foreach (var friendGroup in FriendGroups.Where(n => n.GroupID != groupID))
                {
                    currentColourList.Add(friendGroup.ColourID);
                }

                // The chosen colour returns through the "FriendGroupUpdateColourID" subscription
                // set up in the constructor.
                await Shell.Current.Navigation.PushModalAsync(new ColourPage(currentColourList, 0, 0, false, groupID));
            }
        }
        catch (Exception ex)
        {
            await this.DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
        }
        finally
        {
            this.IsBusy = false;
        }
    }
}
