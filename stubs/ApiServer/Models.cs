// Part of the replacement for the app's remote API: the records it sends and receives (same names as the app's models in 002_SevenDays/src/Models).
using System;
using System.Collections.Generic;

namespace ApiServer
{
    public class UserModel
    {
        public long UserID { get; set; }
        public string Token { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public int? CountryID { get; set; }
        public string Country { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public int TimeHourOffset { get; set; }
        public string ProfileImage { get; set; }
        public string NotificationHubInstallationID { get; set; }
        public int DeviceID { get; set; }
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

    public class SocialLoginRecord
    {
        public int ProviderID { get; set; }
        public string SocialUserID { get; set; }
        public long UserID { get; set; }
    }

    public class FriendshipRecord
    {
        public long UserID { get; set; }
        public long FriendUserID { get; set; }
        public DateTime Connected { get; set; }
        public int TeamDayStreakBest { get; set; }
        public int TeamWeekStreakBest { get; set; }
    }

    public class FriendsGroupModel
    {
        public long UserID { get; set; }
        public long GroupID { get; set; }
        public string Name { get; set; }
        public int ColourID { get; set; }
        public bool ChangedLocally { get; set; }
        public bool Toggled { get; set; }
    }

    public class GroupMemberRecord
    {
        public long GroupID { get; set; }
        public long FriendUserID { get; set; }
    }

    public class FriendsStatsModel
    {
        public long? UserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public int CountryID { get; set; }
        public string Country { get; set; }
        public string ProfileImage { get; set; }
        public string GroupIDs { get; set; }
        public DateTime? LastAction { get; set; }
        public DateTime Week { get; set; }
        public decimal WeekComplete { get; set; }
        public decimal BestWeekComplete { get; set; }
        public int WeekStreak { get; set; }
        public int WeekStreakBest { get; set; }
        public int DayStreak { get; set; }
        public int DayStreakBest { get; set; }
        public int TeamWeekStreak { get; set; }
        public int TeamWeekStreakBest { get; set; }
        public int TeamDayStreak { get; set; }
        public int TeamDayStreakBest { get; set; }
        public bool IsMe { get; set; }
    }

    public class WeeklyStatsRecord
    {
        public long UserID { get; set; }
        public DateTime Week { get; set; }
        public decimal WeekComplete { get; set; }
        public int DayStreak { get; set; }
        public int WeekStreak { get; set; }
        public DateTime Updated { get; set; }
    }

    public class ChatsModel
    {
        public long UserID { get; set; }
        public long FriendUserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public string ProfileImage { get; set; }
        public long LastMsgID { get; set; }
        public DateTime? LastSent { get; set; }
        public string LastSentText { get; set; }
        public string LastMessage { get; set; }
        public int Unread { get; set; }
    }

    public class ChatMessageModel
    {
        public long MsgID { get; set; }
        public long UserID { get; set; }
        public long FriendUserID { get; set; }
        public string Message { get; set; }
        public DateTime Sent { get; set; }
        public string SentText { get; set; }
        public DateTime? Read { get; set; }
    }

    public class HabitReminderModel
    {
        public long HabitReminderID { get; set; }
        public long UserID { get; set; }
        public string DaysArray { get; set; }
        public string Days { get; set; }
        public string Time { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public int? HabitID { get; set; }
        public string HabitName { get; set; }
        public int HabitColourID { get; set; }
        public string Message { get; set; }
        public int PhoneNotification { get; set; }
        public int EmailNotification { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public class GoalModel
    {
        public int GoalID { get; set; }
        public long UserID { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        public int ColourID { get; set; }
        public string ImageUrl { get; set; }
        public int GroupID { get; set; }
        public string GroupName { get; set; }
        public bool Complete { get; set; }
        public int ReminderID { get; set; }
        public int Status { get; set; }
        public string StatusLabel { get; set; }
        public string StatusColour { get; set; }
        public int MonthID { get; set; }
        public int Year { get; set; }
        public DateTime Month { get; set; }
        public DateTime? SpecificDate { get; set; }
        public string DateLabel { get; set; }
    }

    public class QuoteModel
    {
        public long UserID { get; set; }
        public int QuoteID { get; set; }
        public string Quote { get; set; }
        public string Person { get; set; }
        public bool Photo { get; set; }
        public string PhotoURL { get; set; }
        public string SalesLink { get; set; }
        public int QuoteType { get; set; }
        public string QuoteTypeColour { get; set; }
        public DateTime? Liked { get; set; }
    }

    public class QuoteLikeRecord
    {
        public long UserID { get; set; }
        public int QuoteID { get; set; }
        public DateTime Liked { get; set; }
    }

    public class QuoteReminderRecord
    {
        public long UserID { get; set; }
        public bool Enabled { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
    }

    public class QuoteReminderModel
    {
        public long? UserID { get; set; }
        public int? Hour { get; set; }
        public int? Minute { get; set; }
    }

    public class RestoreModel
    {
        public long BackupID { get; set; }
        public long UserID { get; set; }
        public DateTime BackedUp { get; set; }
        public string BlobName { get; set; }
        public string BackupLabel { get; set; }
        public string BackedUpLabel { get; set; }
    }

    public class PurchaseModel
    {
        public long UserID { get; set; }
        public string ProductID { get; set; }
        public string ID { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string TransactionIdentifier { get; set; }
        public string ApplicationUsername { get; set; }
        public bool AutoRenewing { get; set; }
        public bool? IsAcknowledged { get; set; }
        public string OriginalJson { get; set; }
        public string Payload { get; set; }
        public string PurchaseToken { get; set; }
        public int Quantity { get; set; }
        public int? PurchaseState { get; set; }
    }

    public class ContactFormModel
    {
        public int? ContactID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Message { get; set; }
        public long? UserID { get; set; }
        public DateTime? Logged { get; set; }
    }

    public class ErrorModel
    {
        public string Source { get; set; }
        public string Exception { get; set; }
        public string FriendlyError { get; set; }
        public long? UserID { get; set; }
        public DateTime? Logged { get; set; }
    }

    public class LogModel
    {
        public int LogID { get; set; }
        public int ActionID { get; set; }
        public DateTime Logged { get; set; }
        public long? UserID { get; set; }
        public string Notes { get; set; }
    }

    public class DocumentModel
    {
        public int DocID { get; set; }
        public string Document { get; set; }
    }

    public class KeyValueModel
    {
        public string Key { get; set; }
        public DateTime KeyDate { get; set; }
        public string Value { get; set; }
        public int ValueInt { get; set; }
    }

    public class TimeZoneModel
    {
        public int TimeZoneID { get; set; }
        public string Name { get; set; }
        public bool DaylightSupported { get; set; }
        public string DaylightName { get; set; }
    }

    /// <summary>
    /// Read-only data loaded from catalogue.json at start.
    /// </summary>
    public class Catalogue
    {
        public List<QuoteModel> Quotes { get; set; } = new List<QuoteModel>();
        public List<DocumentModel> Documents { get; set; } = new List<DocumentModel>();
        public List<TimeZoneModel> TimeZones { get; set; } = new List<TimeZoneModel>();
        public string AppShareUrl { get; set; }
    }
}
