// Part of the replacement for the app's remote API: its database, the records it keeps, in memory, optionally saved to a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ApiServer
{
    /// <summary>
    /// Everything the server stores. All access goes through Store.Lock.
    /// </summary>
    public class StoreData
    {
        public long NextUserID { get; set; } = 1;
        public long NextGroupID { get; set; } = 10;
        public long NextMsgID { get; set; } = 1;
        public long NextHabitReminderID { get; set; } = 1;
        public long NextBackupID { get; set; } = 1;
        public int NextContactID { get; set; } = 1;
        public int NextLogID { get; set; } = 1;
        public List<UserModel> Users { get; set; } = new List<UserModel>();
        public List<SocialLoginRecord> SocialLogins { get; set; } = new List<SocialLoginRecord>();
        public Dictionary<long, string> ConnectCodes { get; set; } = new Dictionary<long, string>();
        public List<FriendshipRecord> Friendships { get; set; } = new List<FriendshipRecord>();
        public List<FriendsGroupModel> Groups { get; set; } = new List<FriendsGroupModel>();
        public List<GroupMemberRecord> GroupMembers { get; set; } = new List<GroupMemberRecord>();
        public List<WeeklyStatsRecord> WeeklyStats { get; set; } = new List<WeeklyStatsRecord>();
        public List<ChatMessageModel> Messages { get; set; } = new List<ChatMessageModel>();
        public List<HabitReminderModel> HabitReminders { get; set; } = new List<HabitReminderModel>();
        public List<GoalModel> GoalReminders { get; set; } = new List<GoalModel>();
        public List<QuoteLikeRecord> QuoteLikes { get; set; } = new List<QuoteLikeRecord>();
        public List<QuoteReminderRecord> QuoteReminders { get; set; } = new List<QuoteReminderRecord>();
        public List<RestoreModel> Backups { get; set; } = new List<RestoreModel>();
        public List<PurchaseModel> Purchases { get; set; } = new List<PurchaseModel>();
        public List<ContactFormModel> ContactMessages { get; set; } = new List<ContactFormModel>();
        public List<ErrorModel> Errors { get; set; } = new List<ErrorModel>();
        public List<LogModel> Logs { get; set; } = new List<LogModel>();
    }

    public class Store
    {
        public readonly object Lock = new object();
        public StoreData Data { get; private set; } = new StoreData();
        readonly string file;
        readonly JsonSerializerOptions options;

        /// <summary>
        /// dataDir null or empty keeps everything in memory only; otherwise data.json in that folder is loaded now and
        /// rewritten after each change.
        /// </summary>
        public Store(string dataDir, JsonSerializerOptions options)
        {
            this.options = options;
            if (!string.IsNullOrEmpty(dataDir))
            {
                Directory.CreateDirectory(dataDir);
                file = Path.Combine(dataDir, "data.json");
                if (File.Exists(file))
                {
                    Data = JsonSerializer.Deserialize<StoreData>(File.ReadAllText(file), options) ?? new StoreData();
                }
            }
        }

        /// <summary>
        /// Call inside Lock after a change.
        /// </summary>
        public void Save()
        {
            if (file == null)
            {
                return;
            }
            string tmp = file + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(Data, options));
            File.Move(tmp, file, true);
        }
    }
}
