/*
 * One quote with its person, optional photo, link, type and colour; Liked is a nullable date
 * rather than a flag.
 */
using System;

namespace SevenDays.Models
{
    public class QuoteModel
    {
        public long UserID { get; set; }
        public int QuoteID { get; set; }
        public string Quote { get; set; }
        public string Person { get; set; }
        public bool Photo { get; set; }
        public string PhotoURL { get; set; }
        public string SalesLink { get; set; }
        public int QuoteType { get; set; }
        public string QuoteTypeColour { get; set; }
        public DateTime? Liked { get; set; }
    }
}
