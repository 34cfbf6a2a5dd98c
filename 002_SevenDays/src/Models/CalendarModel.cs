/*
 * One habit occurrence per local SQLite row, carrying copies of the habit's name and colour and
 * its group's name and colour beside its own date, goal, running total, status and health
 * readings.
 */
using SQLite;
using System;

namespace SevenDays.Models
{ 
    // The todo list for habits
    
    public class CalendarModel
    {
        /// <summary>
        /// With AutoIncrement, SQLite assigns CalendarID on insert, so new rows need not supply
        /// one.
        /// </summary>
        [PrimaryKey, AutoIncrement]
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
        public decimal? Metric { get; set; }
        public bool AppleHealth { get; set; }
        public string HealthWorkout { get; set; }
        public int? HealthWorkoutMinutes { get; set; }
        public int? HealthStepCount { get; set; }
        public int? HealthActiveEnergyBurned { get; set; }
    }
}
