/*
 * SQLite row for a friend group, keyed by GroupID rather than UserID, so GroupID must be unique
 * across the whole local table.
 */
using SQLite;

namespace SevenDays.Models
{
    public class FriendsGroupModel
    {
        public long UserID { get; set; }
        [PrimaryKey]
        public long GroupID { get; set; }
        public string Name { get; set; }
        public int ColourID { get; set; }
        public bool ChangedLocally { get; set; }
        public bool Toggled { get; set; }
    }
}
