/*
 * Holds a string key and its date, plus a string value and an integer value.
 */
using System;

namespace SevenDays.Models
{
    public class KeyValueModel
    {
        public string Key { get; set; }
        public DateTime KeyDate { get; set; }
        public string Value { get; set; }
        public int ValueInt { get; set; }
    }
}
