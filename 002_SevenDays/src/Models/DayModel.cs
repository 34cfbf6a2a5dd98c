/*
 * Pairs a numeric DayID with its display text.
 */
using System.Collections.Generic;

namespace SevenDays.Models
{    
    // List of days

    public class DayModel
    {
        public int DayID { get; set; }
        public string Day { get; set; }
    }
}
