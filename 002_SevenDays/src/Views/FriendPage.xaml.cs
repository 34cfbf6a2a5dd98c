/*
 * Shows one friend's stats from a FriendsStatsModel, filling labels and progress bars once in the
 * constructor. The friend's group chips live in an observable collection bound to a stack layout.
 * LoadGroups rebuilds that collection from the comma-separated GroupIDs on the stats object, both
 * at construction and whenever a "FriendGroupsAssignChange" message arrives. The weekly progress
 * chart is requested only on the first appearance and only when online. Disconnecting and opening
 * group assignment both require internet, and any exception they raise is shown in an alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using SevenDays.Helpers;
using SevenDays.Models;

namespace SevenDays.Views
{
    public partial class FriendPage : ContentPage
    {
        #region Private Properties

        /// <summary>
        /// Held for the page's lifetime; its GroupIDs is overwritten by the message handler, so
        /// LoadGroups and the assignment page both see the latest assignment.
        /// </summary>
        FriendsStatsModel Stats;

        #endregion

        #region Public Properties

        /// <summary>
        /// Bound once as the items source of StackLayoutGroupsList; LoadGroups clears and refills
        /// this same instance rather than replacing it, so the binding keeps working.
        /// </summary>
        public ObservableCollection<FriendsGroupModel> FriendGroups;

        #endregion

        #region Constructor

        /// <summary>
        /// Guards OnAppearing so the chart request happens at most once per page instance, even
        /// when the page appears again.
        /// </summary>
        bool Loaded;
        public FriendPage(FriendsStatsModel stats)
        {
            InitializeComponent();
            Stats = stats;

            //Data
            ImageFriend.Source = stats.ProfileImage;
            LabelName.Text = stats.Name;
            LabelLastAction.Text = stats.LastActionDaysAgo;
            LabelCountry.Text = stats.Country;
            // LastActionColour must be a hex colour string that Color.FromHex can parse.
            FrameLastActionDot.BackgroundColor = Color.FromHex(stats.LastActionColour);

            //Group Complete
            ProgressBarWeekComplete.Progress = (double)Stats.WeekComplete;
            LabelWeekCompleteText.Text = Stats.WeekCompleteText;
            LabelBestWeekCompleteText.Text = Stats.BestWeekCompleteText;

            //Day Streak
            ProgressBarDayStreak.Progress = Stats.DayStreakPercentage;
            LabelDayStreak.Text = Stats.DayStreak.ToString();
            LabelDayStreakBestText.Text = Stats.DayStreakBestText;

            //Joint Streak 
            ProgressBarJointStreak.Progress = Stats.TeamDayStreakPercentage;
            LabelJointStreak.Text = Stats.TeamDayStreak.ToString();
            LabelTeamDayStreakBestText.Text = Stats.TeamDayStreakBestText;

            //Groups
            FriendGroups = new ObservableCollection<FriendsGroupModel>();
            // The source is attached before LoadGroups runs, so the chips added there are picked
            // up through collection change notifications.
            BindableLayout.SetItemsSource(StackLayoutGroupsList, FriendGroups);
            LoadGroups();

            //Update when the person is added to a group
            MessagingCenter.Subscribe<object, object>(this, "FriendGroupsAssignChange", (sender, args) =>
            {
                try
                {
                    // A payload that is not a UserGroupsModel, or any exception from LoadGroups,
                    // is dropped by the empty catch below.
                    var req = (UserGroupsModel)args;
                    Stats.GroupIDs = req.GroupIDsCSV;
                    LoadGroups();
                }
                catch { }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (Loaded == false)
                {
                    // Set before the internet check, so an offline first appearance leaves this
                    // page instance without a chart.
                    Loaded = true;
                    if (GeneralHelper.HasInternetAccess())
                        LoadProgressChart();
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }
        #endregion

        #region Events

        async void Disconnect_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                // The two-button DisplayAlert returns true only when "Disconnect" is chosen.
                if (await DisplayAlert("Are You Sure?", $"Once you disconnect from {Stats.Name} you will no longer be able to see each others progress.", "Disconnect", "Cancel"))
                {
                    //Disconnect
                    if (await APIHelper.FriendsDisconnect(Stats.UserID.Value))
                    {
                        App app = (App)App.Current;
                        // The app-wide flag is set before popping back, so the next screen can
                        // learn that the friend list changed.
                        app.GlobalUpdateFriends = true;

                        await Shell.Current.Navigation.PopAsync();
                    }
                    else
                        await DisplayAlert("7 Days", AppConstants.MsgDefaultError, "Close");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        async void FriendGroups_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!GeneralHelper.HasInternetAccess())
                {
                    await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
                    return;
                }

                //Get the latest
                App.Database.FriendGroupsUpdate(await APIHelper.FriendGroupsList(true));

                // Local friend groups are refreshed from the API first, so the modal lists current
                // groups; UserID.Value throws if UserID is null, and the catch below turns that
                // into an alert.
                await Shell.Current.Navigation.PushModalAsync(new FriendGroupsAssignPage(Stats.UserID.Value, Stats.GroupIDs));
            }
            catch (Exception ex)
            {
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }

        #endregion

        #region Private methods

        void LoadGroups()
        {
            //Load current list
            FriendGroups.Clear();

            if (!String.IsNullOrWhiteSpace(Stats.GroupIDs))
            {
                // For example, "3,7" becomes [3, 7]; long.Parse throws on any non-numeric item,
                // such as the empty one produced by a trailing comma.
                var groupIDs = Stats.GroupIDs.Split(',').Select(long.Parse).ToList();

                var groups = App.Database.FriendGroupsList();
                var user = App.Database.UserGet();

                // Each ID is looked up in the locally stored group list. An ID with no matching
                // local group, such as one not yet fetched on this phone, is skipped.
                foreach (var groupID in groupIDs)
                {
                    if (!groups.Any(n => n.GroupID == groupID))
                        continue;
                    FriendsGroupModel newModel = new FriendsGroupModel()
                    {
                        GroupID = groupID,
                        Name = groups.Where(n => n.GroupID == groupID).FirstOrDefault().Name,
                        ColourID = groups.Where(n => n.GroupID == groupID).FirstOrDefault().ColourID,
                        UserID = user.UserID
                    };
                    FriendGroups.Add(newModel);
                }
            }
            else
            {
                //Not assigned to any group
                FriendsGroupModel newModel = new FriendsGroupModel()
                {
                    GroupID = 0,
                    Name = "Not assigned to any groups. Tap to assign.",
                    ColourID = 12,
                    UserID = 0
                };
                // This placeholder, with GroupID 0, appears only when no IDs are stored; if IDs
                // are stored but none match a local group, the list stays empty.
                FriendGroups.Add(newModel);
            }
        }

        /// <summary>
        /// Runs fire-and-forget from OnAppearing; the chart is assigned once the stats request for
        /// this friend completes.
        /// </summary>
        async void LoadProgressChart()
        {
            var list = await APIHelper.HeadlineStatsList(Stats.UserID.Value, 12);
            ChartViewWeekCompletion.Chart = MicroChartHelper.FriendProgressChart(list);
        }

        #endregion
    }
}
