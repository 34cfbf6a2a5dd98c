/*
 * One purchase record: product and purchase ids, UTC transaction time, renewal and acknowledgement
 * flags, token, quantity, payload and raw JSON, tied to a UserID.
 */
using System;

namespace SevenDays.Models
{
    // For saving recurring Google purchases

    public class PurchaseModel
    {
        /// <summary>
        /// Starts at 0 until a caller assigns the owning user.
        /// </summary>
        public long UserID { get; set; } = 0;
        public string ProductID { get; set; }
        public string ID { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string TransactionIdentifier { get; set; }
        public string ApplicationUsername { get; set; }
        public bool AutoRenewing { get; set; }
        /// <summary>
        /// Nullable, so null means the acknowledgement state was never set, not false.
        /// </summary>
        public bool? IsAcknowledged { get; set; }
        public string OriginalJson { get; set; }
        public string Payload { get; set; }
        public string PurchaseToken { get; set; }
        public int Quantity { get; set; }
        public int? PurchaseState { get; set; }
    }
}
