/*
 * A time zone entry: id, name, daylight-saving flag and daylight-time name.
 */
namespace SevenDays.Models
{   
    public class TimeZoneModel
    {
        public int TimeZoneID { get; set; }
        public string Name { get; set; }
        public bool DaylightSupported { get; set; }
        public string DaylightName { get; set; }
    }
}
