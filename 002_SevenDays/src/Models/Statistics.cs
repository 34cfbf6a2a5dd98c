/*
 * Statistics models. The completion and metric models each hold a ready Microcharts LineChart, not
 * raw points. StatisticsHabitStreaksGroupModel is a list of streak rows under a group name.
 * StatisticsHabitStreaksDisplayModel merges those rows and a header into one flat type with a
 * DisplayType number.
 */
using Microcharts;
using System.Collections.Generic;

namespace SevenDays.Models
{    
    public class StatisticsHabitCompletionModel
    {
        public int HabitID { get; set; }
        public string Name { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// Holds the built chart object, so its data must be prepared before this model is filled.
        /// </summary>
        public LineChart StatLineChart { get; set; }        
    }

    public class StatisticsHabitMetricsModel
    {
        public int HabitID { get; set; }
        public string Name { get; set; }
        public string MetricName { get; set; }
        public LineChart StatLineChart { get; set; }
    }

    public class StatisticsHabitStreaksGroupModel : List<StatisticsHabitStreaksModel>
    {
        public string GroupName { get; private set; }

        /// <summary>
        /// base(stats) copies the items into this list, so later adds or removes on stats do not
        /// show here; a null list throws ArgumentNullException.
        /// </summary>
        public StatisticsHabitStreaksGroupModel(string groupName, List<StatisticsHabitStreaksModel> stats) : base(stats)
        {
            GroupName = groupName;
        }
    }

    public class StatisticsHabitStreaksModel
    {
        public int HabitID { get; set; }
        public string Name { get; set; }
        public string FrequencyText { get; set; }
        public int CurrentStreak { get; set; }
        public string CurrentStreakText { get; set; }
        /// <summary>
        /// An integer, separate from CurrentStreak and its text, set by whatever fills the model.
        /// </summary>
        public int CurrentStreakProgress { get; set; }
        public int BestStreak { get; set; }
        public string BestStreakText { get; set; }
        public string RecencyText { get; set; }
        public string RecencyTextColour { get; set; }
        public string RecencyColour { get; set; }
    }

    /// <summary>
    /// Streak row fields plus DisplayType and HeaderGroupName, so headers and rows can share one
    /// list.
    /// </summary>
    public class StatisticsHabitStreaksDisplayModel
    {
        public int DisplayType { get; set; }
        public string HeaderGroupName { get; set; }
        public int HabitID { get; set; }
        public string Name { get; set; }
        public string FrequencyText { get; set; }
        public int CurrentStreak { get; set; }
        public string CurrentStreakText { get; set; }
        public int CurrentStreakProgress { get; set; }
        public int BestStreak { get; set; }
        public string BestStreakText { get; set; }
        public string RecencyText { get; set; }
        public string RecencyTextColour { get; set; }
        public string RecencyColour { get; set; }
    }
}
