/*
 * Pairs a numeric MonthID with its display name.
 */
using System.Collections.Generic;

namespace SevenDays.Models
{
    // List of months

    public class MonthModel
    {
        public int MonthID { get; set; }
        public string Month { get; set; }
    }
}
