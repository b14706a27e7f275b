// Part of the chat server stand-in (stubs/ChatServer): groups created, renamed, their members
// added and removed, quit and dissolved, joined (directly or by a request the creator answers),
// and the bans on a member or on the whole group, in the client's own contract types. Groups are
// kept in the ChatStore; the join requests and the bans are the server's own state. What changes
// a group goes to its members as broadcasts (the client's ContactsOutter.BroadcastReceived).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESFramework;
using ESFramework.Wire;
using EvteMex;
using TalkBase;

namespace ChatServer
{
    public partial class TalkHandlers
    {
        private readonly List<AddGroupRequest> groupRequests = new List<AddGroupRequest>();
        private readonly List<GroupBan> groupBans = new List<GroupBan>();

        /// <summary>The groups whose members are all banned (GroupBan4Group), but their creator.</summary>
        private readonly HashSet<string> bannedGroups = new HashSet<string>();

        private void RegisterGroups()
        {
            TalkBaseInfoTypes t = this.InfoTypes;
            this.server.Register(t.CreateGroup, (s, body) => BitConverter.GetBytes((int)this.CreateGroup(s, this.Deserialize<CreateGroupContract>(body))));
            this.server.RegisterInformation(t.ChangeGroupInfo, (s, body) => this.ChangeGroupInfo(s, this.Deserialize<ChangeGroupInfoContract>(body)));
            this.server.RegisterInformation(t.ChangeGroupMembers, (s, body) => this.ChangeGroupMembers(s, this.Deserialize<ChangeGroupMembersContract>(body)));
            this.server.RegisterMessage(t.QuitGroup, (s, frame) => this.QuitGroup(s, Encoding.UTF8.GetString(frame.Body)));
            this.server.RegisterMessage(t.DeleteGroup, (s, frame) => this.DeleteGroup(s, Encoding.UTF8.GetString(frame.Body)));
            this.server.Register(t.JoinGroup, (s, body) => BitConverter.GetBytes((int)this.JoinGroup(s, Encoding.UTF8.GetString(body))));
            this.server.RegisterMessage(t.RequestAddGroup, this.RequestAddGroup);
            this.server.RegisterMessage(t.GetAddGroupPage, (s, frame) => this.SendAddGroupPage(s, this.Deserialize<GetAddGroupPageContract>(frame.Body)));
            this.server.RegisterMessage(t.HandleAddGroupRequest, (s, frame) => this.HandleAddGroupRequest(s, this.Deserialize<HandleAddGroupRequestContract>(frame.Body)));
            this.server.RegisterMessage(t.GroupBan4User, (s, frame) => this.BanUser(s, this.Deserialize<GroupBan4UserContract>(frame.Body)));
            this.server.RegisterMessage(t.RemoveGroupBan4User, (s, frame) => this.RemoveUserBan(s, this.Deserialize<RemoveGroupBan4UserContract>(frame.Body)));
            this.server.RegisterMessage(t.CheckGroupBan4CurrentUser, (s, frame) => this.CheckBan(s, frame.Tag));
            this.server.Register(t.GetGroupBans4Group, (s, body) => this.Serialize(this.GetBans(Encoding.UTF8.GetString(body))));
            this.server.Register(t.ExistAllGroupBan, (s, body) => BitConverter.GetBytes(this.IsGroupBanned(Encoding.UTF8.GetString(body))));
            this.server.RegisterMessage(t.GroupBan4Group, (s, frame) => this.BanGroup(s, frame.Tag, true));
            this.server.RegisterMessage(t.RemoveGroupBan4Group, (s, frame) => this.BanGroup(s, frame.Tag, false));
        }

        /// <summary>Keeps the new group (its creator the sender) and tells the other members they were pulled in.</summary>
        private CreateGroupResult CreateGroup(Session session, CreateGroupContract contract)
        {
            GroupRecord group = new GroupRecord { GroupID = contract.ID, Name = contract.Name, CreatorID = session.UserID, Announce = contract.Announce, Members = contract.Members.Distinct().ToList() };
            lock (this.locker)
            {
                if (this.server.Store.GetGroup(contract.ID) != null)
                {
                    return CreateGroupResult.GroupExisted;
                }
                this.server.Store.Groups.Add(group);
            }
            ManageGroupMembersNotifyContract notice = new ManageGroupMembersNotifyContract(group.GroupID, session.UserID, group.Members.Where(m => m != session.UserID).ToList());
            this.server.Broadcast(group.GroupID, session.UserID, session.ClientType, this.InfoTypes.PulledIntoGroupNotify, this.Serialize(notice), null);
            return CreateGroupResult.Success;
        }

        /// <summary>Keeps the group's new name and announcement and tells the members (GroupInfoChanged).</summary>
        private void ChangeGroupInfo(Session session, ChangeGroupInfoContract contract)
        {
            GroupRecord group = this.server.Store.GetGroup(contract.GroupID);
            if (group == null || !group.Members.Contains(session.UserID))
            {
                return;
            }
            lock (this.locker)
            {
                group.Name = contract.GroupName;
                group.Announce = contract.Announce;
            }
            contract.OperatorID = session.UserID;
            this.server.Broadcast(group.GroupID, session.UserID, session.ClientType, this.InfoTypes.GroupInfoChanged, this.Serialize(contract), null);
        }

        /// <summary>
        /// Removes and adds the members the change names: the removed hear it (RemovedFromGroupNotify)
        /// before they go, the added (PulledIntoGroupNotify) once they are in.
        /// </summary>
        private void ChangeGroupMembers(Session session, ChangeGroupMembersContract contract)
        {
            GroupRecord group = this.server.Store.GetGroup(contract.GroupID);
            if (group == null || !group.Members.Contains(session.UserID))
            {
                return;
            }
            List<string> removed = (contract.RemovedMembers ?? new List<string>()).Where(group.Members.Contains).ToList();
            if (removed.Count > 0)
            {
                ManageGroupMembersNotifyContract notice = new ManageGroupMembersNotifyContract(group.GroupID, session.UserID, removed);
                this.server.Broadcast(group.GroupID, session.UserID, session.ClientType, this.InfoTypes.RemovedFromGroupNotify, this.Serialize(notice), null);
                lock (this.locker)
                {
                    group.Members.RemoveAll(removed.Contains);
                }
            }
            List<string> added = (contract.AddedMembers ?? new List<string>()).Where(m => this.server.Store.GetUser(m) != null && !group.Members.Contains(m)).Distinct().ToList();
            if (added.Count > 0)
            {
                lock (this.locker)
                {
                    group.Members.AddRange(added);
                }
                ManageGroupMembersNotifyContract notice = new ManageGroupMembersNotifyContract(group.GroupID, session.UserID, added);
                this.server.Broadcast(group.GroupID, session.UserID, session.ClientType, this.InfoTypes.PulledIntoGroupNotify, this.Serialize(notice), null);
            }
        }

        /// <summary>The user leaves the group; the members left are told (SomeoneQuitGroup, the user in the content).</summary>
        private void QuitGroup(Session session, string groupID)
        {
            GroupRecord group = this.server.Store.GetGroup(groupID);
            if (group == null)
            {
                return;
            }
            lock (this.locker)
            {
                if (!group.Members.Remove(session.UserID))
                {
                    return;
                }
            }
            this.server.Broadcast(groupID, session.UserID, session.ClientType, this.InfoTypes.SomeoneQuitGroup, Encoding.UTF8.GetBytes(session.UserID), null);
        }

        /// <summary>The group is dissolved: its members are told (GroupDeleted, the operator in the content), then it is gone.</summary>
        private void DeleteGroup(Session session, string groupID)
        {
            GroupRecord group = this.server.Store.GetGroup(groupID);
            if (group == null)
            {
                return;
            }
            this.server.Broadcast(groupID, session.UserID, session.ClientType, this.InfoTypes.GroupDeleted, Encoding.UTF8.GetBytes(session.UserID), null);
            lock (this.locker)
            {
                this.server.Store.Groups.Remove(group);
            }
        }

        /// <summary>The user joins the group at once; the members are told (SomeoneJoinGroup, the user in the content).</summary>
        private JoinGroupResult JoinGroup(Session session, string groupID)
        {
            GroupRecord group = this.server.Store.GetGroup(groupID);
            if (group == null)
            {
                return JoinGroupResult.GroupNotExist;
            }
            lock (this.locker)
            {
                if (group.Members.Contains(session.UserID))
                {
                    return JoinGroupResult.AlreadyMember;
                }
                group.Members.Add(session.UserID);
            }
            this.server.Broadcast(groupID, session.UserID, session.ClientType, this.InfoTypes.SomeoneJoinGroup, Encoding.UTF8.GetBytes(session.UserID), null);
            return JoinGroupResult.Success;
        }

        /// <summary>Keeps the request (one per requester and group) and hands it on to the group's creator with the requester in the tag.</summary>
        private void RequestAddGroup(Session session, Frame frame)
        {
            RequestAddGroupContract contract = this.Deserialize<RequestAddGroupContract>(frame.Body);
            GroupRecord group = this.server.Store.GetGroup(contract.GroupID);
            if (group == null || group.Members.Contains(session.UserID))
            {
                return;
            }
            AddGroupRequest request = new AddGroupRequest { RequesterID = session.UserID, GroupID = group.GroupID, AccepterID = group.CreatorID, Comment2 = contract.Comment, State = (int)RequsetType.N, CreateTime = DateTime.Now };
            lock (this.locker)
            {
                this.groupRequests.RemoveAll(r => r.RequesterID == request.RequesterID && r.GroupID == request.GroupID);
                this.groupRequests.Add(request);
            }
            this.server.SendMessage(group.CreatorID, session.UserID, session.ClientType, frame.InfoType, frame.Body, session.UserID);
        }

        /// <summary>The user's group requests, sent and to answer, the newest first, pushed back as a GetAddGroupPage message.</summary>
        private void SendAddGroupPage(Session session, GetAddGroupPageContract contract)
        {
            AddGroupRequestPage page = new AddGroupRequestPage { PageIndex = contract.PageIndex };
            lock (this.locker)
            {
                List<AddGroupRequest> mine = this.groupRequests.Where(r => r.RequesterID == session.UserID || r.AccepterID == session.UserID).Reverse().ToList();
                page.TotalCount = mine.Count;
                page.AddGroupRequestList = mine.Skip(contract.PageIndex * contract.PageSize).Take(contract.PageSize).ToList();
            }
            session.Send(new Frame { Kind = FrameKind.Message, InfoType = this.InfoTypes.GetAddGroupPage, Body = this.Serialize(page) });
        }

        /// <summary>
        /// The creator's answer to a waiting request: agreed, the requester joins and the members
        /// are told (SomeoneJoinGroup); the answer goes on to the requester either way, the
        /// creator in the tag.
        /// </summary>
        private void HandleAddGroupRequest(Session session, HandleAddGroupRequestContract contract)
        {
            GroupRecord group = this.server.Store.GetGroup(contract.GroupID);
            AddGroupRequest request;
            lock (this.locker)
            {
                request = this.groupRequests.FirstOrDefault(r => r.RequesterID == contract.RequesterID && r.GroupID == contract.GroupID && r.AccepterID == session.UserID && r.State == (int)RequsetType.N);
                if (group == null || request == null)
                {
                    return;
                }
                request.State = (int)(contract.IsAgreed ? RequsetType.Y : RequsetType.R);
                if (contract.IsAgreed && !group.Members.Contains(request.RequesterID))
                {
                    group.Members.Add(request.RequesterID);
                }
            }
            if (contract.IsAgreed)
            {
                this.server.Broadcast(group.GroupID, request.RequesterID, ClientType.Windows, this.InfoTypes.SomeoneJoinGroup, Encoding.UTF8.GetBytes(request.RequesterID), null);
            }
            this.server.SendMessage(request.RequesterID, session.UserID, session.ClientType, this.InfoTypes.HandleAddGroupRequest, this.Serialize(contract), session.UserID);
        }

        /// <summary>Keeps the member's ban (Minutes long) and tells the member.</summary>
        private void BanUser(Session session, GroupBan4UserContract contract)
        {
            GroupRecord group = this.server.Store.GetGroup(contract.GroupID);
            if (group == null || !group.Members.Contains(contract.UserID))
            {
                return;
            }
            contract.OperatorID = session.UserID;
            GroupBan ban = new GroupBan { GroupID = group.GroupID, UserID = contract.UserID, OperatorID = session.UserID, Comment = contract.Comment, CreateTime = DateTime.Now, EnableTime = DateTime.Now.AddMinutes(contract.Minutes) };
            lock (this.locker)
            {
                this.groupBans.RemoveAll(b => b.GroupID == ban.GroupID && b.UserID == ban.UserID);
                this.groupBans.Add(ban);
            }
            this.server.SendMessage(contract.UserID, session.UserID, session.ClientType, this.InfoTypes.GroupBan4User, this.Serialize(contract), null);
        }

        /// <summary>Lifts the member's ban and tells the member.</summary>
        private void RemoveUserBan(Session session, RemoveGroupBan4UserContract contract)
        {
            lock (this.locker)
            {
                if (this.groupBans.RemoveAll(b => b.GroupID == contract.GroupID && b.UserID == contract.UserID) == 0)
                {
                    return;
                }
            }
            this.server.SendMessage(contract.UserID, session.UserID, session.ClientType, this.InfoTypes.RemoveGroupBan4User, this.Serialize(contract), null);
        }

        /// <summary>A member banned in the group hears of the ban again (GroupBan4User, the minutes left).</summary>
        private void CheckBan(Session session, string groupID)
        {
            GroupBan ban = this.GetBans(groupID).FirstOrDefault(b => b.UserID == session.UserID);
            if (ban != null)
            {
                GroupBan4UserContract contract = new GroupBan4UserContract(groupID, ban.OperatorID, ban.UserID, ban.Comment, (ban.EnableTime - DateTime.Now).TotalMinutes);
                session.Send(new Frame { Kind = FrameKind.Message, SourceUserID = ban.OperatorID, InfoType = this.InfoTypes.GroupBan4User, Body = this.Serialize(contract) });
            }
        }

        /// <summary>The group's member bans that have not run out.</summary>
        private List<GroupBan> GetBans(string groupID)
        {
            lock (this.locker)
            {
                return this.groupBans.Where(b => b.GroupID == groupID && b.EnableTime > DateTime.Now).ToList();
            }
        }

        private bool IsGroupBanned(string groupID)
        {
            lock (this.locker)
            {
                return this.bannedGroups.Contains(groupID);
            }
        }

        /// <summary>Bans the whole group, or lifts that ban, and tells the members (the operator in the tag).</summary>
        private void BanGroup(Session session, string groupID, bool ban)
        {
            GroupRecord group = this.server.Store.GetGroup(groupID);
            if (group == null || !group.Members.Contains(session.UserID))
            {
                return;
            }
            lock (this.locker)
            {
                if (ban ? !this.bannedGroups.Add(groupID) : !this.bannedGroups.Remove(groupID))
                {
                    return;
                }
            }
            this.server.Broadcast(groupID, session.UserID, session.ClientType, ban ? this.InfoTypes.GroupBan4Group : this.InfoTypes.RemoveGroupBan4Group, null, session.UserID);
        }

        /// <summary>Whether the member may not speak in the group: banned alone, or the whole group banned and the member not its creator.</summary>
        private bool IsBanned(GroupRecord group, string userID)
        {
            return this.GetBans(group.GroupID).Any(b => b.UserID == userID) || (this.IsGroupBanned(group.GroupID) && group.CreatorID != userID);
        }
    }
}
