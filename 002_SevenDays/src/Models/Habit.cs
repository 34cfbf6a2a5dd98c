/*
 * Models for habits. HabitModel and HabitReminderModel are SQLite rows keyed by supplied ids.
 * HabitsDisplayModel and HabitTodoDisplayModel flatten a header and an item into one type, told
 * apart by DisplayType, for use in a single list.
 */
using SQLite;
using System;

namespace SevenDays.Models
{
    // Habits page-specific, habits and habit reminder headers

    public class HabitModel
    {
        /// <summary>
        /// No AutoIncrement, so callers supply unique habit ids.
        /// </summary>
        [PrimaryKey]
        public int HabitID { get; set; }
        public long UserID { get; set; }
        public string Name { get; set; }
        public int ColourID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int FrequencyID { get; set; }
        /// <summary>
        /// Days appear twice, as DaysArray and Days, both plain strings; nothing in this type
        /// converts one into the other.
        /// </summary>
        public string DaysArray { get; set; }
        public string Days { get; set; }
        public int GroupID { get; set; }
        public int Goal { get; set; }
        public int GoalIncrement { get; set; }
        public bool Complete { get; set; }
        public int Reminders { get; set; }
        public int MetricID { get; set; }
        public bool AppleHealth { get; set; }
        public string HealthWorkout { get; set; }
        public int? HealthWorkoutMinutes { get; set; }
        public int? HealthStepCount { get; set; }
        public int? HealthActiveEnergyBurned { get; set; }
    }

    public class HabitReminderModel
    {
        /// <summary>
        /// A long key with no AutoIncrement, so each reminder needs a unique supplied id.
        /// </summary>
        [PrimaryKey]
        public long HabitReminderID { get; set; }
        public long UserID { get; set; }
        public string DaysArray { get; set; }
        public string Days { get; set; }
        /// <summary>
        /// Time is stored as text beside separate Hour and Minute numbers, and this type does not
        /// derive one from the other.
        /// </summary>
        public string Time { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
        /// <summary>
        /// Nullable, so a reminder row can exist without a habit id.
        /// </summary>
        public int? HabitID { get; set; }
        public string HabitName { get; set; }
        public int HabitColourID { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// These notification settings are integers, not booleans.
        /// </summary>
        public int PhoneNotification { get; set; }
        public int EmailNotification { get; set; }
        public DateTime? EndDate { get; set; }
    }

    /// <summary>
    /// HabitModel's fields plus DisplayType and HeaderGroupName; AppleHealth stays, but the four
    /// health detail fields are absent and are lost when copying a habit in.
    /// </summary>
    public class HabitsDisplayModel
    {
        public int DisplayType { get; set; }
        public string HeaderGroupName { get; set; }

        public int HabitID { get; set; }
        public long UserID { get; set; }
        public string Name { get; set; }        
        public int ColourID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int FrequencyID { get; set; }
        public string DaysArray { get; set; }
        public string Days { get; set; }
        public int GroupID { get; set; }
        public int MetricID { get; set; }
        public int Goal { get; set; }
        public int GoalIncrement { get; set; }
        public bool Complete { get; set; }
        public int Reminders { get; set; }
        public bool AppleHealth { get; set; }
    }

    /// <summary>
    /// CalendarModel's fields plus header fields, without Metric, so copying a calendar row into it
    /// drops the metric value.
    /// </summary>
    public class HabitTodoDisplayModel
    {
        public int DisplayType { get; set; }
        public string HeaderName { get; set; }

        public string HeaderDateLabel { get; set; }
        public double HeaderCompletePercentage { get; set; }
        public string HeaderCompleteLabel { get; set; }

        public int CalendarID { get; set; }
        public long UserID { get; set; }
        public int HabitID { get; set; }
        public string HabitName { get; set; }
        public int HabitColourID { get; set; }
        public string GroupName { get; set; }
        public int GroupColourID { get; set; }
        public DateTime Date { get; set; }
        public DateTime? OriginalDate { get; set; }
        public string Day { get; set; }
        public int Goal { get; set; }
        public int GoalIncrement { get; set; }
        public int Total { get; set; }
        public int Status { get; set; }
        public string StatusLabel { get; set; }
        public string StatusColour { get; set; }
        public bool AppleHealth { get; set; }
        public string HealthWorkout { get; set; }
        public int? HealthWorkoutMinutes { get; set; }
        public int? HealthStepCount { get; set; }
        public int? HealthActiveEnergyBurned { get; set; }
    }
}
