/*
 * SQLite row for a motivation message, keyed by a supplied MsgID; Saved may be null.
 */
using SQLite;
using System;

namespace SevenDays.Models
{
    public class MotivationMessageModel
    {
        [PrimaryKey]
        public int MsgID { get; set; }
        public long UserID { get; set; }
        public string Message { get; set; }
        public DateTime? Saved { get; set; }
    }
}
