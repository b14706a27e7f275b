using System;
using System.Collections.Generic;

namespace TalkBase
{
    /// <summary>A friend request; State is a RequsetType.</summary>
    public class AddFriendRequest
    {
        public string RequesterID { get; set; }
        public string AccepterID { get; set; }
        public string RequesterCatalogName { get; set; }
        public string Comment2 { get; set; }
        public int State { get; set; }
        public DateTime CreateTime { get; set; }
    }

    /// <summary>A request to join a group; State is a RequsetType.</summary>
    public class AddGroupRequest
    {
        public string RequesterID { get; set; }
        public string GroupID { get; set; }
        /// <summary>The group's creator, who answers the request.</summary>
        public string AccepterID { get; set; }
        public string Comment2 { get; set; }
        public int State { get; set; }
        public DateTime CreateTime { get; set; }
    }

    /// <summary>What the server knows of contacts at login: each one's presence.</summary>
    public class ContactRTDatas
    {
        public ContactRTDatas()
        {
            this.UserStatusDictionary = new Dictionary<string, UserStatus>();
        }

        public Dictionary<string, UserStatus> UserStatusDictionary { get; set; }
    }

    public class ContactsRTDataContract : ContactRTDatas
    {
    }

    /// <summary>
    /// The comment an offline file is sent with: the receiver's ID, the sender's name and a
    /// GUID, joined by '|'.
    /// </summary>
    public static class Comment4OfflineFile
    {
        private const char Separator = '|';

        public static string BuildComment(string accepterID, string senderName, string guid)
        {
            return accepterID + Separator + senderName + Separator + guid;
        }

        /// <summary>The receiver's ID; null when the comment is no offline-file comment.</summary>
        public static string ParseUserID(string comment)
        {
            string[] parts = Split(comment);
            return parts == null ? null : parts[0];
        }

        public static string ParseGuID(string comment)
        {
            string[] parts = Split(comment);
            return parts == null ? null : parts[2];
        }

        private static string[] Split(string comment)
        {
            if (comment == null)
            {
                return null;
            }
            string[] parts = comment.Split(Separator);
            return parts.Length == 3 ? parts : null;
        }
    }

    /// <summary>Reads chat history from the server.</summary>
    public interface IChatRecordGetter
    {
        ChatRecordPage GetChatRecordPage(ChatRecordTimeScope timeScope, string myID, string friendID, int pageSize, int pageIndex);

        ChatRecordPage GetGroupChatRecordPage(ChatRecordTimeScope timeScope, string groupID, int pageSize, int pageIndex);
    }

    /// <summary>The local store of chat records.</summary>
    public interface IChatRecordPersister
    {
        void InsertChatMessageRecord(ChatMessageRecord record);

        ChatMessageRecord GetChatMessageRecord4GUID(string guid);

        void UpdateRecordSourceFileUrl(string guid, string url);

        void UpdateRecordSourceFileSize(string guid, ulong size);

        void DeleteChatRecord4GUID(string guid);

        void SetChatRecordNoDisplay(string guid);

        /// <summary>The GUID of the newest one-to-one or group record; null when there is none.</summary>
        string GetLastGUID4ChatRecord(bool isGroupChat);
    }

    /// <summary>The local store of chat records, with paging by message type.</summary>
    public interface ISqliteChatRecordPersister : IChatRecordPersister
    {
        ChatRecordPage GetChatRecordPage4Type(int chatMessageType, string myID, string friendID, int pageSize, int pageIndex, string text);

        ChatRecordPage GetGroupChatRecordPage4Type(int chatMessageType, string groupID, int pageSize, int pageIndex, string text);
    }

    /// <summary>What the program adds to the chat framework: the message key, and how it makes a group.</summary>
    public interface ITalkBaseHelper<TGroup>
    {
        string Key4MessageEncrypt { get; }

        TGroup DoCreateGroup(string creatorID, string groupID, string groupName, string announce, List<string> memberIDs, bool isForAdmin);
    }

    /// <summary>Tells what kind of unit an ID names.</summary>
    public interface IUnitTypeRecognizer
    {
        UnitType Recognize(string unitID);
    }
}
