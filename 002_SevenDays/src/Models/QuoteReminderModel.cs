namespace SevenDays.Models
{
    // The notifcation reminder time for Quote of the day notifications
   
    public class QuoteReminderModel
    {
        /// <summary>
        /// All parts are nullable, so no reminder set is representable as nulls rather than
        /// midnight.
        /// </summary>
        public long? UserID { get; set; }
        public int? Hour{ get; set; }
        public int? Minute { get; set; }
    }
}
