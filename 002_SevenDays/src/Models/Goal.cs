/*
 * Models for goals. GoalGroupModel is itself a list of GoalModel rows with header values attached.
 * GoalModel is a goal stored in SQLite. GoalsDisplayModel merges both sets of fields into one flat
 * type, using header-prefixed names, a DisplayType number and a Reminders count where GoalModel
 * has ReminderID.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace SevenDays.Models
{
    // Goals page-specific

    public class GoalGroupModel : List<GoalModel>
    {
        /// <summary>
        /// Only the constructor can set GroupName; the other header values stay writable
        /// afterwards.
        /// </summary>
        public string GroupName { get; private set; }
        public string YearLabel { get; set; }
        public double CompletePercentage { get; set; }
        public string CompleteLabel { get; set; }

        /// <summary>
        /// base(goals) uses List&lt;T&gt;'s copy constructor, so the group holds its own copy of
        /// the items; later adds or removes on the passed list do not show here, and a null list
        /// throws ArgumentNullException.
        /// </summary>
        public GoalGroupModel(string groupName, string year, double complete, string completeLabel, List<GoalModel> goals) : base(goals)
        {
            GroupName = groupName;
            YearLabel = year;
            CompletePercentage = complete;
            CompleteLabel = completeLabel;
        }
    }

    public class GoalModel
    {
        /// <summary>
        /// No AutoIncrement, so each goal must come with a unique id.
        /// </summary>
        [PrimaryKey]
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

    /// <summary>
    /// Copying a GoalModel into this type means mapping ReminderID by hand, since the field here is
    /// Reminders.
    /// </summary>
    public class GoalsDisplayModel
    {
        public int DisplayType { get; set; }
        public string HeaderGroupName { get; set; }
        public string HeaderYearLabel { get; set; }
        public double HeaderCompletePercentage { get; set; }
        public string HeaderCompleteLabel { get; set; }

        public int GoalID { get; set; }
        public long UserID { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        public int ColourID { get; set; }
        public string ImageUrl { get; set; }
        public int GroupID { get; set; }
        public string GroupName { get; set; }
        public bool Complete { get; set; }
        public int Reminders { get; set; }
        public int Status { get; set; }
        public string StatusLabel { get; set; }
        public string StatusColour { get; set; }
        public int MonthID { get; set; }
        public int Year { get; set; }
        public DateTime Month { get; set; }
        public DateTime? SpecificDate { get; set; }
        public string DateLabel { get; set; }
    }
}
