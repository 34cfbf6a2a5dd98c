/*
 * SQLite row keyed by the WorkoutActivityType string, not by the numeric ID.
 */
using SQLite;

namespace SevenDays.Models
{
    public class WorkoutActivityTypeModel
    {
        [PrimaryKey]
        public string WorkoutActivityType { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
