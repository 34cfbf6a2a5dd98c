/*
 * A user's group ids, held both as a list and as one string.
 */
using System.Collections.Generic;

namespace SevenDays.Models
{
    public class UserGroupsModel
    {
        public long UserID { get; set; }
        public List<long> GroupIDs { get; set; }
        public string GroupIDsCSV { get; set; }
    }
}
