using System;
using System.Collections.Generic;
using System.Linq;
using SevenDays.Models;
using Xamarin.Forms;

namespace SevenDays.Helpers
{
    public static class FriendsHelper
    {
        #region Methods

        /// <summary>
        /// Cleans display fields on every record, filters by group, sorts, then optionally moves
        /// the current user to the top with a rank. Mutates the passed records; returns a new list
        /// whenever any filter, sort or showMe runs.
        /// </summary>
        public static List<FriendsStatsModel> FriendsStatsCleanAndSort(List<FriendsStatsModel> friendsStats, int sort, int groupFilter, bool showMe)
        {
            // Null or empty input goes back unchanged, so callers get null back for null.
            if (friendsStats == null || friendsStats.Count == 0) { return friendsStats; }

            // Get the current user. Works offline
            var user = App.Database.UserGet();

            // Build a list of groupIds so they can later be matched to the current filter
            var groupIDs = new List<KeyValueModel>();

            // Clean up the data a little
            foreach (var fs in friendsStats)
            {
                // Concat the first and last name
                fs.Name = fs.FirstName + " " + fs.LastName;

                // Get the profile image, static resource if not set
                if (string.IsNullOrWhiteSpace(fs.ProfileImage))
                {
                    fs.ProfileImage = AppConstants.UserPictureUrl + "profile.png";
                }
                else
                {
                    fs.ProfileImage = AppConstants.UserPictureUrl + fs.ProfileImage;
                }

                // Days ago
                fs.LastActionDaysAgo = CalendarHelper.DaysAgo(fs.LastAction);

                // Colour
                fs.LastActionColour = CalendarHelper.DaysAgoColour(fs.LastAction);

                // Week complete
                fs.WeekCompleteText = Convert.ToInt32(fs.WeekComplete) + "%";

                // Best week complete %
                fs.BestWeekCompleteText = "Best: " + Convert.ToInt32(fs.BestWeekComplete) + "%";

                // Best day streak
                fs.DayStreakBestText = "Best: " + fs.DayStreakBest + " days";

                // Best team day streak
                fs.TeamDayStreakBestText = "Best: " + fs.TeamDayStreakBest + " days";

                // Day streak %
                fs.DayStreakPercentage = GeneralHelper.CalcPercentageInt(fs.DayStreak, fs.DayStreakBest, 0);

                // Team Day streak %
                fs.TeamDayStreakPercentage = GeneralHelper.CalcPercentageInt(fs.TeamDayStreak, fs.TeamDayStreakBest, 0);

                // Groups
                if (string.IsNullOrWhiteSpace(fs.GroupIDs))
                {
                    fs.GroupName = "No groups";
                    fs.GroupColourID = 12;
                    fs.GroupCount = 0;
                }
                else if (fs.GroupIDs.Contains(","))
                {
                    // Every part must be an integer; an empty or non-numeric part such as a
                    // trailing comma throws here.
                    var groups = fs.GroupIDs.Split(',').Select(int.Parse).ToList();
                    fs.GroupName = groups.Count + " groups";
                    fs.GroupColourID = 7;
                    fs.GroupCount = groups.Count;

                    foreach (var i in groups)
                    {
                        // One entry per user and group pair, keyed by user id, so the
                        // specific-group filter can match a user belonging to several groups.
                        groupIDs.Add(new KeyValueModel { Key = fs.UserID.ToString(), Value = i.ToString() });
                    }
                }
                else
                {
                    // An unparseable value leaves groupID at 0 and falls through to the "No
                    // groups" branch.
                    long.TryParse(fs.GroupIDs, out var groupID);
                    if (groupID > 0)
                    {
                        // Get the details of the group
                        var gs = App.Database.FriendGroupsList();
                        // A group id that is not in the local group list gives no name and the
                        // no-group colour.
                        fs.GroupName = gs.Where(n => n.GroupID == groupID).FirstOrDefault()?.Name;
                        fs.GroupColourID = gs.Where(n => n.GroupID == groupID).FirstOrDefault()?.ColourID ?? 12;
                        fs.GroupCount = 1;

                        groupIDs.Add(new KeyValueModel { Key = fs.UserID.ToString(), Value = groupID.ToString() });
                    }
                    else
                    {
                        fs.GroupName = "No groups";
                        fs.GroupColourID = 12;
                        fs.GroupCount = 0;
                    }
                }

                // Enable friend actions if not self. Determines if the icons are shown
                if (fs.UserID != user.UserID)
                {
                    fs.FriendButtonsEnabled = true;
                    fs.IsMe = false;
                }
                else
                {
                    fs.FriendButtonsEnabled = false;
                    fs.IsMe = true;
                }
            }

            // Filter by group
            if (groupFilter == 1)
            {
                // No group
                friendsStats = friendsStats.Where(n => n.GroupCount == 0).ToList();
            }
            else if (groupFilter == 2)
            {
                // Multiple groups
                friendsStats = friendsStats.Where(n => n.GroupCount > 1).ToList();
            }
            else if (groupFilter >= 10)
            {
                // Specific group(s)
                var subGroup = groupIDs.Where(n => n.Value == groupFilter.ToString()).ToList();
                // Keeps only users who have an entry for the chosen group. Users with exactly one
                // group are also added above, so they match too.
                friendsStats = friendsStats.Where(n => subGroup.Any(j => j.Key == n.UserID.ToString())).ToList();
            }

            // Sort the data into the dropdown selection
            if (sort == 0) // A-Z
            {
                friendsStats = friendsStats.OrderBy(n => n.Name).ToList();
            }
            else if (sort == 1) // Last, First
            {
                friendsStats = friendsStats.OrderBy(n => n.LastName).ThenBy(n => n.FirstName).ToList();
            }
            else if (sort == 2) // Group then name
            {
                friendsStats = friendsStats.OrderBy(n => n.GroupName).ThenBy(n => n.Name).ToList();
            }
            else if (sort == 3) // Last Action
            {
                // Newest action first; ties fall back to name so equal values keep a stable,
                // readable order.
                friendsStats = friendsStats.OrderByDescending(n => n.LastAction).ThenBy(n => n.Name).ToList();
            }
            else if (sort == 4) // Week complete (week%)
            {
                friendsStats = friendsStats.OrderByDescending(n => n.WeekComplete).ThenBy(n => n.Name).ToList();
            }
            else if (sort == 5) // Current day streak
            {
                friendsStats = friendsStats.OrderByDescending(n => n.DayStreak).ThenBy(n => n.Name).ToList();
            }
            else if (sort == 6) // Current TEAM day streak
            {
                friendsStats = friendsStats.OrderByDescending(n => n.TeamDayStreak).ThenBy(n => n.Name).ToList();
            }

            if (showMe)
            {
                // Get the "me" record, ensure it's at the top
                var me = friendsStats.Where(n => n.UserID == user.UserID).FirstOrDefault();

                // Skipped when the filter removed the current user, so no rank is set in that
                // case.
                if (me != null && me.UserID == user.UserID)
                {
                    // Calculate the user's rank from top, by day streak then week complete
                    var friendsOrderedToRank = friendsStats
                        .GroupBy(c => new { c.DayStreak, c.WeekComplete }).Select(gcs => new FriendsStatsModel
                        {
                            DayStreak = gcs.Key.DayStreak,
                            WeekComplete = gcs.Key.WeekComplete
                        }).OrderByDescending(n => n.DayStreak).ThenByDescending(n => n.WeekComplete).ToList();

                    // Removed before reinsertion at index 0, so the user appears once regardless
                    // of the chosen sort.
                    friendsStats.Remove(me);

                    // Dense rank over distinct (DayStreak, WeekComplete) pairs. Users with the
                    // same pair share a rank. Example: pairs (9,80), (9,80), (5,100), (5,50) give
                    // ranks 1, 1, 2, 3.
                    var friendsRank = 1;
                    foreach (var fs in friendsOrderedToRank)
                    {
                        if (fs.DayStreak == me.DayStreak && fs.WeekComplete == me.WeekComplete)
                        {
                            break;
                        }

                        friendsRank = friendsRank + 1;
                    }

                    // Example: rank 2 gives "2nd", rank 11 gives "11th".
                    me.FriendsRank = friendsRank + GeneralHelper.IntPostfix(friendsRank);
                    friendsStats.Insert(0, me);
                }
            }

            return friendsStats;
        }

        /// <summary>
        /// Throws on a null string or any non-numeric part, including an empty string. The Count
        /// check cannot fail, because Split always returns at least one part.
        /// </summary>
        public static UserGroupsModel UserGroupCSVtoModel(long userID, string groupIDs)
        {
            var ug = new UserGroupsModel { UserID = userID };
            var ids = groupIDs.Split(',').Select(long.Parse).ToList();
            if (ids != null && ids.Count > 0)
            {
                ug.GroupIDs = ids;
            }

            return ug;
        }

        /// <summary>
        /// Converts the IDs of the group(s) in the FriendsModel to names and colour
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static FriendsStatsModel GroupUpdateFromIDs(FriendsStatsModel fs)
        {
            // Groups
            if (string.IsNullOrWhiteSpace(fs.GroupIDs))
            {
                fs.GroupName = "No groups";
                fs.GroupColourID = 12;
                fs.GroupCount = 0;
            }
            else if (fs.GroupIDs.Contains(","))
            {
                var groups = fs.GroupIDs.Split(',').Select(int.Parse).ToList();
                fs.GroupName = groups.Count + " groups";
                fs.GroupColourID = 7;
                fs.GroupCount = groups.Count;
            }
            else
            {
                long.TryParse(fs.GroupIDs, out var groupID);
                if (groupID > 0)
                {
                    var gs = App.Database.FriendGroupsList();
                    // An id that is not in the local group list gives no name. Mirrors the group
                    // logic in FriendsStatsCleanAndSort, which must be kept in step.
                    fs.GroupName = gs.Where(n => n.GroupID == groupID).FirstOrDefault()?.Name;
                    fs.GroupColourID = gs.Where(n => n.GroupID == groupID).FirstOrDefault()?.ColourID ?? 12;
                    fs.GroupCount = 1;
                }
                else
                {
                    fs.GroupName = "No groups";
                    fs.GroupColourID = 12;
                    fs.GroupCount = 0;
                }
            }

            return fs;
        }
        #endregion
    }
}
