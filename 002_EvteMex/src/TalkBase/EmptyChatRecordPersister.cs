/*
 * Stands in for the chat record store when there is no record file: writes, updates and deletes do
 * nothing, lookups return null, and each page query returns an empty page that reports zero
 * records.
 */
using System.Collections.Generic;

namespace TalkBase
{
    /// <summary>The chat record store used when no record file is given: it keeps nothing and finds nothing.</summary>
    public class EmptyChatRecordPersister : ISqliteChatRecordPersister
    {
        public void InsertChatMessageRecord(ChatMessageRecord record)
        {
        }

        public ChatMessageRecord GetChatMessageRecord4GUID(string guid)
        {
            return null;
        }

        public void UpdateRecordSourceFileUrl(string guid, string url)
        {
        }

        public void UpdateRecordSourceFileSize(string guid, ulong size)
        {
        }

        public void DeleteChatRecord4GUID(string guid)
        {
        }

        public void SetChatRecordNoDisplay(string guid)
        {
        }

        public string GetLastGUID4ChatRecord(bool isGroupChat)
        {
            return null;
        }

        public ChatRecordPage GetChatRecordPage4Type(int chatMessageType, string myID, string friendID, int pageSize, int pageIndex, string text)
        {
            // Echoes pageIndex with a total of zero and a fresh empty list, so callers can read
            // Content and TotalCount without a null check.
            return new ChatRecordPage(0, pageIndex, new List<ChatMessageRecord>());
        }

        public ChatRecordPage GetGroupChatRecordPage4Type(int chatMessageType, string groupID, int pageSize, int pageIndex, string text)
        {
            return new ChatRecordPage(0, pageIndex, new List<ChatMessageRecord>());
        }
    }
}
