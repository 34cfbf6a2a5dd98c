using SQLite;

namespace SevenDays.Models
{
    // Night Owl, Early Bird are examples of groups for habits

    public class GroupModel
    {
        /// <summary>
        /// Supplied key; GroupID must be unique per table.
        /// </summary>
        [PrimaryKey]
        public int GroupID { get; set; }
        public long UserID { get; set; }
        public string Name { get; set; }
    }
}
