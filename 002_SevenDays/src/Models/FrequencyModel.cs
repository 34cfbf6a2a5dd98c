/*
 * Pairs a numeric FrequencyID with its display name.
 */
using System.Collections.Generic;

namespace SevenDays.Models
{
    // List of frequencies

    public class FrequencyModel
    {
        public int FrequencyID {  get; set; }
        public string Name { get; set; }
    }
}
