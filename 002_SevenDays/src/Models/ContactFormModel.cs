/*
 * Contact form message; its id, user id and logged time are nullable and may stay unset.
 */
using System;
using SQLite;

namespace SevenDays.Models
{
    public class ContactFormModel
    {
        public int? ContactID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Message { get; set; }
        public long? UserID { get; set; }
        public DateTime? Logged { get; set; }
    }
}
