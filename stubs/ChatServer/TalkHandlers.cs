// Part of the chat server stand-in (stubs/ChatServer): answers what the client's chat core sends
// when it logs in and opens the main window (ContactDirectory.RemoteContactProvider's loading
// queries, ChatClient.TalkService's status and offline requests), in the client's own TalkBase
// contract types, numbered as the client numbers them and serialized with its serializer. The
// users, groups and organisation come from the ChatStore; statuses and the messages kept for
// offline users are the server's own state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESFramework;
using ESFramework.Wire;
using ESPlus.Serialization;
using EvteMex;
using TalkBase;

namespace ChatServer
{
    public class TalkHandlers
    {
        private readonly object locker = new object();
        private readonly Server server;
        private readonly Dictionary<string, UserStatus> statuses = new Dictionary<string, UserStatus>();
        private readonly Dictionary<string, List<OfflineMessage>> offlineMessages = new Dictionary<string, List<OfflineMessage>>();
        private readonly List<ChatMessageRecord> chatRecords = new List<ChatMessageRecord>();

        public TalkHandlers(Server server)
        {
            this.server = server;
            // The numbers the client uses (MainWindow.InitializeUserSession).
            this.InfoTypes = new TalkBaseInfoTypes(1000);
            TalkBaseInfoTypes t = this.InfoTypes;
            server.Register(t.GetUserInfo, (s, body) => this.Serialize(this.GetUser(Encoding.UTF8.GetString(body))));
            server.Register(t.GetSomeUsers, (s, body) => this.Serialize(this.Deserialize<List<string>>(body).Select(this.GetUser).Where(u => u != null).ToList()));
            server.Register(t.GetAllContacts, (s, body) => this.Serialize(this.server.Store.GetContacts(s.UserID).Select(this.GetUser).Where(u => u != null).ToList()));
            server.Register(t.GetAllContactIDs, (s, body) => this.Serialize(this.server.Store.GetContacts(s.UserID)));
            server.Register(t.GetContactsRTData, (s, body) => this.Serialize(this.GetContactsRTData(s.UserID)));
            server.Register(t.GetMyGroups, (s, body) => this.Serialize(this.server.Store.Groups.Where(g => g.Members.Contains(s.UserID)).Select(this.ToGroup).ToList()));
            server.Register(t.GetSomeGroups, (s, body) => this.Serialize(this.Deserialize<List<string>>(body).Select(this.server.Store.GetGroup).Where(g => g != null).Select(this.ToGroup).ToList()));
            server.Register(t.GetGroup, (s, body) => this.Serialize(this.ToGroup(this.server.Store.GetGroup(Encoding.UTF8.GetString(body)))));
            server.Register(t.GetOrganization, (s, body) => this.Serialize(this.GetOrganization(BitConverter.ToInt32(body, 0))));
            server.Register(t.GetOfflineMessage, (s, body) => this.Serialize(this.TakeOfflineMessages(s.UserID)));
            server.Register(t.GetFirstChatRecordList, (s, body) => this.Serialize(this.GetLastRecords(s.UserID, false)));
            server.Register(t.GetFirstGroupChatRecordList, (s, body) => this.Serialize(this.GetLastRecords(s.UserID, true)));
            server.RegisterInformation(t.ChangeStatus, (s, body) => this.ChangeStatus(s.UserID, (UserStatus)BitConverter.ToInt32(body, 0)));
            server.RegisterInformation(t.GetOfflineMessage, (s, body) => this.PushOfflineMessages(s));
            server.RegisterInformation(t.GetOfflineMessageWithoutChatRecord, (s, body) => this.PushOfflineMessages(s));
            server.RegisterMessage(t.Chat, this.RelayChat);
        }

        public TalkBaseInfoTypes InfoTypes { get; private set; }

        private byte[] Serialize<T>(T obj)
        {
            return obj == null ? null : CompactPropertySerializer.Default.Serialize<T>(obj);
        }

        private T Deserialize<T>(byte[] body)
        {
            return CompactPropertySerializer.Default.Deserialize<T>(body, 0);
        }

        private CydebexUser GetUser(string userID)
        {
            UserRecord record = this.server.Store.GetUser(userID);
            if (record == null)
            {
                return null;
            }
            CydebexUser user = new CydebexUser
            {
                UserID = record.UserID,
                Name = record.Name,
                OrgID = record.OrgID,
                Friends = record.Friends.ToDictionary(p => p.Key, p => p.Value.ToList()),
                GroupList = this.server.Store.Groups.Where(g => g.Members.Contains(userID)).Select(g => g.GroupID).ToList(),
            };
            user.UserStatus = this.GetStatus(userID);
            return user;
        }

        private CydebexGroup ToGroup(GroupRecord record)
        {
            if (record == null)
            {
                return null;
            }
            return new CydebexGroup { GroupID = record.GroupID, Name = record.Name, CreatorID = record.CreatorID, Announce = record.Announce, MemberList = record.Members.ToList() };
        }

        private UserStatus GetStatus(string userID)
        {
            if (!this.server.IsOnline(userID))
            {
                return UserStatus.OffLine;
            }
            lock (this.locker)
            {
                UserStatus status;
                return this.statuses.TryGetValue(userID, out status) ? status : UserStatus.Online;
            }
        }

        private ContactsRTDataContract GetContactsRTData(string userID)
        {
            ContactsRTDataContract data = new ContactsRTDataContract();
            foreach (string contact in this.server.Store.GetContacts(userID))
            {
                data.UserStatusDictionary[contact] = this.GetStatus(contact);
            }
            return data;
        }

        /// <summary>The whole tree, each item under the dotted path of its IDs; null when the client's version is current.</summary>
        private OrganizationBag<CydebexOrganization> GetOrganization(int version)
        {
            if (version == this.server.Store.OrganizationVersion)
            {
                return null;
            }
            List<CydebexOrganization> items = new List<CydebexOrganization>();
            foreach (OrgRecord record in this.server.Store.Organization)
            {
                string path = record.ID;
                for (OrgRecord parent = this.server.Store.GetOrgItem(record.ParentID); parent != null; parent = this.server.Store.GetOrgItem(parent.ParentID))
                {
                    path = parent.ID + "." + path;
                }
                items.Add(new CydebexOrganization(path, record.Name));
            }
            return new OrganizationBag<CydebexOrganization>(items, this.server.Store.OrganizationVersion);
        }

        /// <summary>Keeps the new status and tells the user's contacts.</summary>
        private void ChangeStatus(string userID, UserStatus status)
        {
            lock (this.locker)
            {
                this.statuses[userID] = status;
            }
            byte[] info = this.Serialize(new UserStatusChangedContract(userID, (int)status));
            foreach (string contact in this.server.Store.GetContacts(userID))
            {
                this.server.SendInformation(contact, null, ClientType.Windows, this.InfoTypes.UserStatusChanged, info);
            }
        }

        /// <summary>A chat for another user (tag = receiver): delivered with the sender in the tag, or kept until the receiver asks for offline messages.</summary>
        private void RelayChat(Session session, Frame frame)
        {
            lock (this.locker)
            {
                this.chatRecords.Add(this.Deserialize<ChatMessageRecord>(frame.Body));
            }
            if (this.server.IsOnline(frame.Tag))
            {
                this.server.SendMessage(frame.Tag, session.UserID, session.ClientType, frame.InfoType, frame.Body, session.UserID);
                return;
            }
            OfflineMessage message = new OfflineMessage { SourceUserID = session.UserID, InformationType = frame.InfoType, Information = frame.Body, TimeTransfer = DateTime.Now };
            lock (this.locker)
            {
                if (!this.offlineMessages.ContainsKey(frame.Tag))
                {
                    this.offlineMessages[frame.Tag] = new List<OfflineMessage>();
                }
                this.offlineMessages[frame.Tag].Add(message);
            }
        }

        /// <summary>The user's last record with each partner (or in each of the user's groups), the newest first.</summary>
        private List<ChatMessageRecord> GetLastRecords(string userID, bool groupChat)
        {
            List<string> groups = this.server.Store.Groups.Where(g => g.Members.Contains(userID)).Select(g => g.GroupID).ToList();
            lock (this.locker)
            {
                return this.chatRecords
                    .Where(r => r.IsGroupChat == groupChat && (groupChat ? groups.Contains(r.AudienceID) : r.SpeakerID == userID || r.AudienceID == userID))
                    .GroupBy(r => groupChat ? r.AudienceID : (r.SpeakerID == userID ? r.AudienceID : r.SpeakerID))
                    .Select(g => g.Last())
                    .Reverse()
                    .ToList();
            }
        }

        private List<OfflineMessage> TakeOfflineMessages(string userID)
        {
            lock (this.locker)
            {
                List<OfflineMessage> messages;
                if (!this.offlineMessages.TryGetValue(userID, out messages))
                {
                    return new List<OfflineMessage>();
                }
                this.offlineMessages.Remove(userID);
                return messages;
            }
        }

        private void PushOfflineMessages(Session session)
        {
            foreach (OfflineMessage message in this.TakeOfflineMessages(session.UserID))
            {
                session.Send(new Frame { Kind = FrameKind.Information, SourceUserID = message.SourceUserID, InfoType = this.InfoTypes.OfflineMessage, Body = this.Serialize(message) });
            }
        }
    }
}
