/*
 * SQLite row keyed by a supplied CountryID rather than an automatic one.
 */
using SQLite;

namespace SevenDays.Models
{
    // Countries, locally stored

    public class CountryModel
    {
        [PrimaryKey]
        public int CountryID { get; set; }
        public string Name { get; set; }
    }
}
