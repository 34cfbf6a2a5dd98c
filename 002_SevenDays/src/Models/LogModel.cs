/*
 * A log entry: numeric action id, timestamp, optional user id and free-text notes.
 */
using System;

namespace SevenDays.Models
{
    public class LogModel
    {
        public int LogID { get; set; }
        public int ActionID { get; set; }
        public DateTime Logged { get; set; }
        public long? UserID { get; set; }
        public string Notes { get; set; }
    }
}
