using SQLite;

namespace SevenDays.Models
{    
    // Habits can support a single metric to measure e.g. time taken, distance covered

    public class MetricModel
    {
        /// <summary>
        /// Supplied key. Group is an int whose meaning is not defined in this model.
        /// </summary>
        [PrimaryKey]
        public int MetricID { get; set; }
        public string Name { get; set; }
        public int Group { get; set; }
    }
}
