/*
 * One row of friends statistics: a person's identity and country, their friend groups, when they
 * last acted, and their own and team week and day streaks, with most numbers paired with a text or
 * colour field for display.
 */
using SQLite;
using System;

namespace SevenDays.Models
{
    public class FriendsStatsModel
    {
        /// <summary>
        /// UserID is nullable here, unlike in most of these models, so a row can exist without one.
        /// </summary>
        public long? UserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public int CountryID { get; set; }
        public string Country { get; set; }
        public string ProfileImage { get; set; }
        /// <summary>
        /// Group ids are kept as one string, beside a single group name and colour and a GroupCount
        /// number.
        /// </summary>
        public string GroupIDs { get; set; }
        public string GroupName { get; set; }
        public int GroupColourID { get; set; }
        public int GroupCount { get; set; }
        public DateTime? LastAction { get; set; }
        public string LastActionDaysAgo { get; set; }
        public string LastActionColour { get; set; }
        public DateTime Week { get; set; }
        public decimal WeekComplete { get; set; }
        public string WeekCompleteText { get; set; }
        public decimal BestWeekComplete { get; set; }
        public string BestWeekCompleteText { get; set; }
        public int WeekStreak { get; set; }
        public int WeekStreakBest { get; set; }
        public int DayStreak { get; set; }
        public int DayStreakBest { get; set; }
        public int DayStreakPercentage { get; set; }
        public string DayStreakBestText { get; set; }
        public int TeamWeekStreak { get; set; }
        public int TeamWeekStreakBest { get; set; }
        public int TeamDayStreak { get; set; }
        public int TeamDayStreakPercentage { get; set; }
        public int TeamDayStreakBest { get; set; }
        public string TeamDayStreakBestText { get; set; }
        public bool FriendButtonsEnabled { get; set; }
        public string FriendsRank { get; set; }
        /// <summary>
        /// Set on the row describing the current user, so it can share a list with friends' rows.
        /// </summary>
        public bool IsMe { get; set; }
    }
}
