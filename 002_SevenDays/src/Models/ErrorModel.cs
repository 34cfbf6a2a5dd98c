/*
 * Carries an error's source, exception text, user-facing message and optional user id.
 */
using System;

namespace SevenDays.Models
{
    public class ErrorModel
    {
        public string Source { get; set; }
        public string Exception { get; set; }
        public string FriendlyError { get; set; }
        public long? UserID { get; set; }
    }
}
