/*
 * Two messaging shapes: ChatsModel summarises one conversation with a friend, holding their name,
 * image, latest message details and an unread count, while ChatMessageModel is one message stored
 * in SQLite.
 */
using SQLite;
using System;

namespace SevenDays.Models
{
    public class ChatsModel
    {
        public long UserID { get; set; }
        public long FriendUserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public string ProfileImage { get; set; }
        public long LastMsgID { get; set; }
        public DateTime? LastSent { get; set; }
        public string LastSentText { get; set; }
        public string LastMessage { get; set; }
        public int Unread { get; set; }
    }

    public class ChatMessageModel
    {
        /// <summary>
        /// MsgID has no AutoIncrement, so each message must arrive with a unique id before insert.
        /// </summary>
        [PrimaryKey]
        public long MsgID { get; set; }
        public long UserID { get; set; }
        public long FriendUserID { get; set; }
        public string Message { get; set; }
        public DateTime Sent { get; set; }
        public string SentText { get; set; }
        public DateTime? Read { get; set; }
    }
}
