// Part of the chat server stand-in (stubs/ChatServer): the actions on a message that the server
// takes part in: a recall (the record is forgotten, also where it waits for an offline user, and
// the other side is told) and a forward of an image, voice or file record by its GUID (the server
// sends its copy of the record to the target).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESFramework;
using ESFramework.Wire;
using TalkBase;

namespace ChatServer
{
    public partial class TalkHandlers
    {
        private void RegisterMessages()
        {
            TalkBaseInfoTypes t = this.InfoTypes;
            this.server.RegisterMessage(t.RecallMessage, this.RelayRecall);
            this.server.RegisterMessage(t.MultMessageTransfered, this.ForwardRecord);
        }

        /// <summary>
        /// A recall (tag = the receiver or the group, body = the record's GUID): the record is
        /// forgotten, and the receiver, or each other member of the group, gets the recall tagged
        /// with the conversation as it sees it (the sender, or the group).
        /// </summary>
        private void RelayRecall(Session session, Frame frame)
        {
            string guid = Encoding.UTF8.GetString(frame.Body);
            lock (this.locker)
            {
                this.chatRecords.RemoveAll(r => r.GUID == guid);
                foreach (List<OfflineMessage> waiting in this.offlineMessages.Values.Concat(this.groupOfflineMessages.Values))
                {
                    waiting.RemoveAll(m => m.Information != null && this.IsRecord(m.Information, guid));
                }
            }
            GroupRecord group = this.server.Store.GetGroup(frame.Tag);
            if (group == null)
            {
                this.Deliver(session, frame.Tag, frame, null, false);
                return;
            }
            foreach (string member in group.Members.Where(m => m != session.UserID))
            {
                this.Deliver(session, member, frame, group.GroupID, false, group.GroupID);
            }
        }

        /// <summary>Whether a kept body is the record with this GUID (a body of another kind is not).</summary>
        private bool IsRecord(byte[] body, string guid)
        {
            try
            {
                return this.Deserialize<ChatMessageRecord>(body).GUID == guid;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A forward of a kept record (MultiMediaChatMessageTransferedContract): the target gets a
        /// copy under the new GUID, from the forwarding user, as an image, voice message or file of
        /// its kind; the server keeps the copy like any relayed record.
        /// </summary>
        private void ForwardRecord(Session session, Frame frame)
        {
            MultiMediaChatMessageTransferedContract contract = this.Deserialize<MultiMediaChatMessageTransferedContract>(frame.Body);
            ChatMessageRecord original;
            lock (this.locker)
            {
                original = this.chatRecords.LastOrDefault(r => r.GUID == contract.TransferedGuid);
            }
            if (original == null)
            {
                return;
            }
            bool isGroup = this.server.Store.GetGroup(contract.AccepterID) != null;
            ChatMessageRecord copy = new ChatMessageRecord(session.UserID, contract.AccepterID, isGroup, original.ChatMessageType, original.SourceFileUrl, original.ThumbnailUrl);
            copy.GUID = contract.GUID;
            copy.ContentString = original.ContentString;
            copy.SourceFileSize = original.SourceFileSize;
            TalkBaseInfoTypes t = this.InfoTypes;
            int informationType = original.ChatMessageType == 1 ? (isGroup ? t.GroupImageMessage : t.ImageMessage)
                : original.ChatMessageType == 3 ? (isGroup ? t.GroupAudioMessage : t.AudioMessage)
                : (isGroup ? t.GroupOfflineFileMessage : t.OfflineFileMessage);
            this.RelayRecord(session, informationType, this.Serialize(copy));
        }
    }
}
