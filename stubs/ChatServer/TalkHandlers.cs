// Part of the chat server stand-in (stubs/ChatServer): answers what the client's chat core sends
// when it logs in and opens the main window (ContactDirectory.RemoteContactProvider's loading
// queries, ChatClient.TalkService's status, search, profile and offline requests), in the client's
// own TalkBase contract types, numbered as the client numbers them and serialized with its
// serializer. The users, groups and organisation come from the ChatStore; statuses and the
// messages kept for offline users are the server's own state. The other parts of the class, in
// TalkHandlers.*.cs, answer the requests of the other windows.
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
    public partial class TalkHandlers
    {
        private readonly object locker = new object();
        private readonly Server server;
        private readonly Dictionary<string, UserStatus> statuses = new Dictionary<string, UserStatus>();
        private readonly Dictionary<string, List<OfflineMessage>> offlineMessages = new Dictionary<string, List<OfflineMessage>>();
        private readonly Dictionary<string, List<OfflineMessage>> groupOfflineMessages = new Dictionary<string, List<OfflineMessage>>();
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
            server.Register(t.GetAllGroupIDs, (s, body) => this.Serialize(this.server.Store.Groups.Select(g => g.GroupID).ToList()));
            server.Register(t.GetGroup, (s, body) => this.Serialize(this.ToGroup(this.server.Store.GetGroup(Encoding.UTF8.GetString(body)))));
            server.Register(t.GetOrganization, (s, body) => this.Serialize(this.GetOrganization(BitConverter.ToInt32(body, 0))));
            server.Register(t.GetOfflineMessage, (s, body) => this.Serialize(this.TakeOfflineMessages(s.UserID)));
            server.Register(t.GetFirstChatRecordList, (s, body) => this.Serialize(this.GetLastRecords(s.UserID, false)));
            server.Register(t.GetFirstGroupChatRecordList, (s, body) => this.Serialize(this.GetLastRecords(s.UserID, true)));
            server.RegisterInformation(t.ChangeStatus, (s, body) => this.ChangeStatus(s.UserID, (UserStatus)BitConverter.ToInt32(body, 0)));
            server.RegisterInformation(t.GetOfflineMessage, (s, body) => this.PushOfflineMessages(s));
            server.RegisterInformation(t.GetOfflineMessageWithoutChatRecord, (s, body) => this.PushOfflineMessages(s));
            server.RegisterMessage(t.Chat, this.RelayChat);
            server.Register(t.SearchUser, (s, body) => this.Serialize(this.FindUsers(Encoding.UTF8.GetString(body)).Select(this.GetUser).ToList()));
            server.Register(t.GetUserPage, (s, body) => this.Serialize(this.GetUserPage(this.Deserialize<GetUserPageContract>(body))));
            server.Register(t.SearchGroup, (s, body) => this.Serialize(this.FindGroups(Encoding.UTF8.GetString(body)).Select(this.ToGroup).ToList()));
            server.Register(t.GetGroupPage, (s, body) => this.Serialize(this.GetGroupPage(this.Deserialize<GetGroupPageContract>(body))));
            server.Register(t.GetGroupOfflineMessage, (s, body) => this.Serialize(this.TakeGroupOfflineMessages(s.UserID)));
            server.RegisterInformation(t.GetGroupOfflineMessage, (s, body) => this.PushGroupOfflineMessages(s));
            server.RegisterMessage(t.GroupChat, this.RelayGroupChat);
            server.RegisterMessage(t.ChangeMyBaseInfo, (s, frame) => this.ChangeBaseInfo(s.UserID, this.Deserialize<ChangeUserBaseInfoContract>(frame.Body)));
            server.RegisterMessage(t.ChangeMyHeadImage, (s, frame) => this.ChangeHeadImage(s.UserID, this.Deserialize<ChangeHeadImageContract>(frame.Body)));
            server.RegisterMessage(t.ChangeMyBusinessInfo, (s, frame) => this.ChangeBusinessInfo(s.UserID, this.Deserialize<ChangeUserBusinessInfoContract>(frame.Body)));
            this.RegisterFriends();
            this.RegisterChat();
            this.RegisterAdmin();
            this.RegisterAccount();
            this.RegisterGroups();
            this.RegisterFiles();
            this.RegisterMessages();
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
                Signature = record.Signature,
                Position = record.Position,
                Phone = record.Phone,
                HeadImageIndex = record.HeadImageIndex,
                HeadImageData = record.HeadImageData,
                BusinessInfo = new Dictionary<string, string>(record.BusinessInfo),
                Version = record.Version,
                UserState = record.State,
                Friends = record.Friends.ToDictionary(p => p.Key, p => p.Value.ToList()),
                UnitCommentNames = new Dictionary<string, string>(record.UnitCommentNames),
                GroupList = this.server.Store.Groups.Where(g => g.Members.Contains(userID)).Select(g => g.GroupID).ToList(),
                NotDisturbList = record.NotDisturbList.ToList(),
                TopChatList = record.TopChatList.ToList(),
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

        /// <summary>The status the user last sent with ChangeStatus; null before the first.</summary>
        public UserStatus? ReportedStatus(string userID)
        {
            lock (this.locker)
            {
                UserStatus status;
                return this.statuses.TryGetValue(userID, out status) ? status : (UserStatus?)null;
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
    
        /// <summary>The users whose ID or name holds the text (all of them for an empty text), in ID order.</summary>
        private List<string> FindUsers(string idOrName)
        {
            return this.server.Store.Users.Where(u => string.IsNullOrEmpty(idOrName) || u.UserID.Contains(idOrName) || u.Name.Contains(idOrName))
                .Select(u => u.UserID).OrderBy(id => id).ToList();
        }

        private List<GroupRecord> FindGroups(string idOrName)
        {
            return this.server.Store.Groups.Where(g => string.IsNullOrEmpty(idOrName) || g.GroupID.Contains(idOrName) || g.Name.Contains(idOrName))
                .OrderBy(g => g.GroupID).ToList();
        }

        private UserPage<CydebexUser> GetUserPage(GetUserPageContract contract)
        {
            List<string> found = this.FindUsers(contract.UserIdOrName);
            UserPage<CydebexUser> page = new UserPage<CydebexUser> { TotalEntityCount = found.Count };
            page.UserList = found.Skip(contract.PageIndex * contract.PageSize).Take(contract.PageSize).Select(this.GetUser).ToList();
            return page;
        }

        private GroupPage<CydebexGroup> GetGroupPage(GetGroupPageContract contract)
        {
            List<GroupRecord> found = this.FindGroups(contract.GroupName);
            GroupPage<CydebexGroup> page = new GroupPage<CydebexGroup> { TotalEntityCount = found.Count };
            page.GroupList = found.Skip(contract.PageIndex * contract.PageSize).Take(contract.PageSize).Select(this.ToGroup).ToList();
            return page;
        }

        /// <summary>A chat in a group (tag = group): delivered to each online member with the sender in the tag, kept for each offline one.</summary>
        private void RelayGroupChat(Session session, Frame frame)
        {
            GroupRecord group = this.server.Store.GetGroup(frame.Tag);
            // A member banned in the group (GroupBan4User, GroupBan4Group) is not heard.
            if (group == null || !group.Members.Contains(session.UserID) || this.IsBanned(group, session.UserID))
            {
                return;
            }
            lock (this.locker)
            {
                this.chatRecords.Add(this.Deserialize<ChatMessageRecord>(frame.Body));
            }
            foreach (string member in group.Members.Where(m => m != session.UserID))
            {
                if (this.server.IsOnline(member))
                {
                    this.server.SendMessage(member, session.UserID, session.ClientType, frame.InfoType, frame.Body, session.UserID);
                    continue;
                }
                OfflineMessage message = new OfflineMessage { SourceUserID = session.UserID, GroupID = group.GroupID, InformationType = frame.InfoType, Information = frame.Body, TimeTransfer = DateTime.Now };
                lock (this.locker)
                {
                    if (!this.groupOfflineMessages.ContainsKey(member))
                    {
                        this.groupOfflineMessages[member] = new List<OfflineMessage>();
                    }
                    this.groupOfflineMessages[member].Add(message);
                }
            }
        }

        /// <summary>What the user missed in groups, one GroupOfflineMessage for each group.</summary>
        private List<GroupOfflineMessage> TakeGroupOfflineMessages(string userID)
        {
            List<OfflineMessage> messages;
            lock (this.locker)
            {
                if (!this.groupOfflineMessages.TryGetValue(userID, out messages))
                {
                    return new List<GroupOfflineMessage>();
                }
                this.groupOfflineMessages.Remove(userID);
            }
            return messages.GroupBy(m => m.GroupID).Select(g => new GroupOfflineMessage { GroupID = g.Key, OfflineMessages = g.ToList() }).ToList();
        }

        private void PushGroupOfflineMessages(Session session)
        {
            foreach (GroupOfflineMessage message in this.TakeGroupOfflineMessages(session.UserID))
            {
                session.Send(new Frame { Kind = FrameKind.Information, InfoType = this.InfoTypes.GroupOfflineMessage, Body = this.Serialize(message) });
            }
        }

        /// <summary>Sends to each contact of the user: an information for the chat core's handler, or else a message.</summary>
        private void TellContacts(string userID, int informationType, byte[] body, bool asInformation)
        {
            foreach (string contact in this.server.Store.GetContacts(userID))
            {
                if (asInformation)
                {
                    this.server.SendInformation(contact, userID, ClientType.Windows, informationType, body);
                }
                else
                {
                    this.server.SendMessage(contact, userID, ClientType.Windows, informationType, body, null);
                }
            }
        }

        private void ChangeBaseInfo(string userID, ChangeUserBaseInfoContract contract)
        {
            UserRecord user = this.server.Store.GetUser(userID);
            lock (this.locker)
            {
                user.Name = contract.Name;
                user.Signature = contract.Signature;
                user.OrgID = contract.OrgID;
                user.Position = contract.Position;
                contract.UserID = userID;
                contract.UserLatestVersion = ++user.Version;
            }
            this.TellContacts(userID, this.InfoTypes.UserBaseInfoChanged, this.Serialize(contract), true);
        }

        private void ChangeHeadImage(string userID, ChangeHeadImageContract contract)
        {
            UserRecord user = this.server.Store.GetUser(userID);
            lock (this.locker)
            {
                user.HeadImageIndex = contract.HeadImageIndex;
                user.HeadImageData = contract.HeadImage;
                contract.UserID = userID;
                contract.UserLatestVersion = ++user.Version;
            }
            this.TellContacts(userID, this.InfoTypes.UserHeadImageChanged, this.Serialize(contract), false);
        }

        private void ChangeBusinessInfo(string userID, ChangeUserBusinessInfoContract contract)
        {
            UserRecord user = this.server.Store.GetUser(userID);
            UserBusinessInfoChangedNotifyContract notice;
            lock (this.locker)
            {
                foreach (KeyValuePair<string, string> pair in contract.BusinessInfo)
                {
                    user.BusinessInfo[pair.Key] = pair.Value;
                }
                if (contract.UpdateVersion)
                {
                    user.Version++;
                }
                notice = new UserBusinessInfoChangedNotifyContract(userID, contract.BusinessInfo, user.Version);
            }
            this.TellContacts(userID, this.InfoTypes.UserBusinessInfoChanged, this.Serialize(notice), false);
        }
    }
}
