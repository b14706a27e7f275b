// Part of the chat server stand-in (stubs/ChatServer): the chat messages besides text (images and
// voice messages, whose bytes it keeps and serves over HTTP on 127.0.0.1, person cards, the
// burn-after-reading receipt, vibration, organisation chat), the not-disturb and top-chat lists it
// keeps for each user, and the pages of chat history it answers from the records it relayed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESFramework;
using ESFramework.Wire;
using TalkBase;

namespace ChatServer
{
    public partial class TalkHandlers
    {
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private HttpListener fileListener;

        /// <summary>Where the server serves the bytes of images and voice messages: http://127.0.0.1:port/.</summary>
        public string FileUrl { get; private set; }

        private void RegisterChat()
        {
            TalkBaseInfoTypes t = this.InfoTypes;
            this.StartFileListener();
            this.server.RegisterMessage(t.ImageMessage, (s, frame) => this.RelayMultiMedia(s, frame, false, 1));
            this.server.RegisterMessage(t.GroupImageMessage, (s, frame) => this.RelayMultiMedia(s, frame, true, 1));
            this.server.RegisterMessage(t.AudioMessage, (s, frame) => this.RelayMultiMedia(s, frame, false, 3));
            this.server.RegisterMessage(t.GroupAudioMessage, (s, frame) => this.RelayMultiMedia(s, frame, true, 3));
            this.server.RegisterMessage(t.PersonCardMessage, (s, frame) => this.RelayRecord(s, frame.InfoType, frame.Body));
            this.server.RegisterMessage(t.SnapchatRead, this.RelaySnapchatRead);
            this.server.RegisterMessage(t.Vibration, (s, frame) => this.Deliver(s, frame.Tag, frame, null, false));
            this.server.RegisterMessage(t.OrgChat, this.RelayOrgChat);
            this.server.RegisterMessage(t.NotDisturb, (s, frame) => this.SetMember(s.UserID, frame, u => u.NotDisturbList));
            this.server.RegisterMessage(t.TopChat, (s, frame) => this.SetMember(s.UserID, frame, u => u.TopChatList));
            this.server.Register(t.GetChatRecordPage, (s, body) => this.Serialize(this.GetChatRecordPage(this.Deserialize<GetChatRecordPageContract>(body))));
            this.server.Register(t.GetGroupChatRecordPage, (s, body) => this.Serialize(this.GetGroupChatRecordPage(this.Deserialize<GetGroupChatRecordPageContract>(body))));
            this.server.Register(t.GetChatRecordList4Load, (s, body) => this.Serialize(this.GetChatRecordList4Load(this.Deserialize<GetChatRecordPage4LoadContract>(body))));
        }

        /// <summary>Listens on a free loopback port for GETs of the kept files, each answered with its length.</summary>
        private void StartFileListener()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.FileUrl = "http://127.0.0.1:" + port + "/";
            this.fileListener = new HttpListener();
            this.fileListener.Prefixes.Add(this.FileUrl);
            this.fileListener.Start();
            this.server.Stopped += this.fileListener.Close;
            new Thread(this.ServeFiles) { IsBackground = true, Name = "ChatServer files" }.Start();
        }

        private void ServeFiles()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.fileListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] bytes;
                lock (this.locker)
                {
                    this.files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out bytes);
                }
                if (bytes == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// An image (tag = its extension) or a voice message: its bytes are kept under the message's
        /// GUID and the receivers get the record of type 1 or 3 whose addresses point at them.
        /// </summary>
        private void RelayMultiMedia(Session session, Frame frame, bool isGroup, int chatMessageType)
        {
            MultiMediaChatMessageContract contract = this.Deserialize<MultiMediaChatMessageContract>(frame.Body);
            string name = contract.GUID + "." + (chatMessageType == 1 ? frame.Tag : "wav");
            lock (this.locker)
            {
                this.files[name] = contract.Info;
            }
            ChatMessageRecord record = new ChatMessageRecord(session.UserID, contract.DestID, isGroup, chatMessageType, this.FileUrl + name, this.FileUrl + name);
            record.GUID = contract.GUID;
            record.SourceFileSize = contract.Info.Length;
            this.RelayRecord(session, frame.InfoType, this.Serialize(record));
        }

        /// <summary>A record for its audience, a user or a group, as a chat is relayed.</summary>
        private void RelayRecord(Session session, int informationType, byte[] body)
        {
            ChatMessageRecord record = this.Deserialize<ChatMessageRecord>(body);
            Frame frame = new Frame { Kind = FrameKind.Message, InfoType = informationType, Body = body, Tag = record.AudienceID };
            if (record.IsGroupChat)
            {
                this.RelayGroupChat(session, frame);
            }
            else
            {
                this.RelayChat(session, frame);
            }
        }

        /// <summary>Delivers the message to the receiver with the sender in the tag; an offline receiver gets it at the next login when keep is set.</summary>
        private void Deliver(Session session, string receiverID, Frame frame, string groupID, bool keep, string tag = null)
        {
            if (this.server.IsOnline(receiverID))
            {
                this.server.SendMessage(receiverID, session.UserID, session.ClientType, frame.InfoType, frame.Body, tag ?? session.UserID);
                return;
            }
            if (!keep)
            {
                return;
            }
            OfflineMessage message = new OfflineMessage { SourceUserID = session.UserID, GroupID = groupID, InformationType = frame.InfoType, Information = frame.Body, Tag = tag, TimeTransfer = DateTime.Now };
            lock (this.locker)
            {
                if (!this.offlineMessages.ContainsKey(receiverID))
                {
                    this.offlineMessages[receiverID] = new List<OfflineMessage>();
                }
                this.offlineMessages[receiverID].Add(message);
            }
        }

        /// <summary>A burn-after-reading message was read (tag = its sender): the server forgets it and tells the sender.</summary>
        private void RelaySnapchatRead(Session session, Frame frame)
        {
            SnapchatMessageRead read = this.Deserialize<SnapchatMessageRead>(frame.Body);
            lock (this.locker)
            {
                this.chatRecords.RemoveAll(r => r.GUID == read.GUID);
            }
            this.Deliver(session, frame.Tag, frame, null, true);
        }

        /// <summary>A chat in an organisation unit (tag = the unit): each user of the unit or of a unit under it gets it, tagged "sender,unit".</summary>
        private void RelayOrgChat(Session session, Frame frame)
        {
            lock (this.locker)
            {
                this.chatRecords.Add(this.Deserialize<ChatMessageRecord>(frame.Body));
            }
            foreach (UserRecord user in this.server.Store.Users.Where(u => u.UserID != session.UserID && this.IsInOrgUnit(u.OrgID, frame.Tag)))
            {
                this.Deliver(session, user.UserID, frame, frame.Tag, true, session.UserID + "," + frame.Tag);
            }
        }

        private bool IsInOrgUnit(string orgID, string unitID)
        {
            for (OrgRecord item = this.server.Store.GetOrgItem(orgID); item != null; item = this.server.Store.GetOrgItem(item.ParentID))
            {
                if (item.ID == unitID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Adds the target to the user's not-disturb or top-chat list, or takes it out; the user's other devices get the echo.</summary>
        private void SetMember(string userID, Frame frame, Func<UserRecord, List<string>> list)
        {
            SetNotDisturbOrTopChatContract contract = this.Deserialize<SetNotDisturbOrTopChatContract>(frame.Body);
            lock (this.locker)
            {
                List<string> members = list(this.server.Store.GetUser(userID));
                members.Remove(contract.TargetID);
                if (contract.IsAddOperation)
                {
                    members.Add(contract.TargetID);
                }
            }
        }

        /// <summary>The records of a conversation in the time scope, oldest first.</summary>
        private List<ChatMessageRecord> GetConversation(ChatRecordTimeScope timeScope, Func<ChatMessageRecord, bool> inConversation)
        {
            DateTime since = timeScope == ChatRecordTimeScope.Today ? DateTime.Today : timeScope == ChatRecordTimeScope.Week ? DateTime.Now.AddDays(-7) : timeScope == ChatRecordTimeScope.Month ? DateTime.Now.AddMonths(-1) : DateTime.MinValue;
            lock (this.locker)
            {
                return this.chatRecords.Where(r => inConversation(r) && r.OccureTime >= since).OrderBy(r => r.OccureTime).ToList();
            }
        }

        /// <summary>Page 0 holds the newest records; each page is oldest first.</summary>
        private static ChatRecordPage ToPage(List<ChatMessageRecord> records, int pageSize, int pageIndex)
        {
            int end = records.Count - pageSize * pageIndex;
            int start = Math.Max(0, end - pageSize);
            return new ChatRecordPage(records.Count, pageIndex, end <= 0 ? new List<ChatMessageRecord>() : records.GetRange(start, end - start));
        }

        private static bool IsBetween(ChatMessageRecord record, string userID, string otherID)
        {
            return !record.IsGroupChat && ((record.SpeakerID == userID && record.AudienceID == otherID) || (record.SpeakerID == otherID && record.AudienceID == userID));
        }

        private ChatRecordPage GetChatRecordPage(GetChatRecordPageContract contract)
        {
            return ToPage(this.GetConversation(contract.TimeScope, r => IsBetween(r, contract.MyID, contract.FriendID)), contract.PageSize, contract.PageIndex);
        }

        private ChatRecordPage GetGroupChatRecordPage(GetGroupChatRecordPageContract contract)
        {
            return ToPage(this.GetConversation(contract.TimeScope, r => r.IsGroupChat && r.AudienceID == contract.GroupID), contract.PageSize, contract.PageIndex);
        }

        /// <summary>The Count records of the conversation (with a user or in a group) just before StartGUID, or the last ones without it; oldest first.</summary>
        private List<ChatMessageRecord> GetChatRecordList4Load(GetChatRecordPage4LoadContract contract)
        {
            bool isGroup = this.server.Store.GetGroup(contract.FriendID) != null;
            List<ChatMessageRecord> records = this.GetConversation(ChatRecordTimeScope.All, r => isGroup ? r.IsGroupChat && r.AudienceID == contract.FriendID : IsBetween(r, contract.MyID, contract.FriendID));
            int end = records.FindIndex(r => r.GUID == contract.StartGUID);
            if (end < 0)
            {
                end = records.Count;
            }
            int start = Math.Max(0, end - contract.Count);
            return records.GetRange(start, end - start);
        }
    }
}
