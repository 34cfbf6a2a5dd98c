/*
 * The signed-in user's account row, keyed by UserID and stored in SQLite, with profile details,
 * token, device and subscription data, and many Setting fields. APIEndPointHelper reads UserID and
 * Token from the App's GlobalUser and sends them on every user-authenticated call.
 */
using SQLite;
using System;

namespace SevenDays.Models
{    
    public class UserModel
    {
        /// <summary>
        /// No AutoIncrement, so the id must be supplied and unique.
        /// </summary>
        [PrimaryKey]
        public long UserID { get; set; }
        /// <summary>
        /// Sent as the token query parameter by APIEndPointHelper.appendURl whenever userAuth is
        /// true.
        /// </summary>
        public string Token { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public int? CountryID { get; set; }
        public string Country { get; set; }
        public DateTime? DateOfBirth { get; set; }
        /// <summary>
        /// Whole hours only, so a half-hour offset cannot be stored.
        /// </summary>
        public int TimeHourOffset { get; set; }
        public string ProfileImage { get; set; }
        public string NotificationHubInstallationID { get; set; }
        public int DeviceID { get; set; }
        /// <summary>
        /// Nullable, so null means no expiry date is stored.
        /// </summary>
        public DateTime? SubscriptionExpires { get; set; }
        public bool SettingWeekPageShowFutureHabits { get; set; }
        public bool SettingWeekPageShowCompletedHabits { get; set; }
        public bool SettingWeekPageCompletePercentageFullWeek { get; set; }
        public int SettingWeekPageSort { get; set; }
        public bool SettingGoalsPageShowCompletedGoals { get; set; }
        public bool SettingGoalsPageCompletePercentageFullYear { get; set; }
        public int SettingGoalsPageSort { get; set; }
        public int SettingFriendsPageGroups { get; set; }
        public int SettingFriendsPageSort { get; set; }
        public bool SettingFriendsPageMe { get; set; }
        /// <summary>
        /// These two dates are not nullable, so a user never asked holds DateTime.MinValue.
        /// </summary>
        public DateTime SettingLastAskedToUpdate { get; set; }
        public DateTime SettingLastAskedForRating { get; set; }
        public bool SettingSeenGuideGoalSwipeRight { get; set; }
        public bool SettingSeenGuideHabits { get; set; }
        public bool SettingSeenGuideGoals { get; set; }
        public bool SettingSeenGuideFriends { get; set; }
        public bool SettingSeenGuideAppleHealth { get; set; }
        public bool SettingPaymentSeenWarning { get; set; }
        public bool SettingCompletedIntro { get; set; }
    }
}
