/*
 * One stored backup that can be restored: id, owner, backup time, blob name and two display
 * labels.
 */
using System;

namespace SevenDays.Models
{
    public class RestoreModel
    {
        public long BackupID { get; set; }
        public long UserID { get; set; }
        public DateTime BackedUp { get; set; }
        public string BlobName { get; set; }
        public string BackupLabel { get; set; }
        public string BackedUpLabel { get; set; }
    }
}
