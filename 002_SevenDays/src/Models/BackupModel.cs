/*
 * Bundles one user's record with lists of their habits, reminders, groups, calendar entries,
 * goals, metrics, friend groups and motivation messages, so a whole account's data travels as one
 * object.
 */
using System.Collections.Generic;

namespace SevenDays.Models
{
    // Full database backup for a user (username & password, excluding device specificd items)

    public class BackupModel
    {
        public UserModel User { get; set; }
        public List<HabitModel> Habits { get; set; }
        public List<HabitReminderModel> HabitReminders { get; set; }
        public List<GroupModel> Groups { get; set; }
        public List<CalendarModel> CalendarEntries { get; set; }
        public List<GoalModel> Goals { get; set; }
        public List<MetricModel> Metrics { get; set; }
        public List<FriendsGroupModel> FriendGroups { get; set; }
        public List<MotivationMessageModel> MotivationMessages { get; set; }
    }
}
