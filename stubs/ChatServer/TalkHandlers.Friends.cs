// Part of the chat server stand-in (stubs/ChatServer): friend requests and their answers, the
// blacklist check, the user's friend catalogs and comment names, removing a friend and sending a
// user's card, in the client's own contract types. Friendships, catalogs and comment names are
// kept in the ChatStore; the requests are the server's own state, kept for the requests page
// whether or not the other user was online.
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
        /// <summary>The catalog whose members the other user has shut out.</summary>
        private const string BlackListCatalog = "黑名单";

        /// <summary>Where the friends of a removed catalog go: the client's friend list shows them there.</summary>
        private const string DefaultCatalog = "默认分组";

        private readonly List<AddFriendRequest> friendRequests = new List<AddFriendRequest>();

        private void RegisterFriends()
        {
            TalkBaseInfoTypes t = this.InfoTypes;
            server.RegisterMessage(t.RequestAddFriend, this.RequestAddFriend);
            server.RegisterMessage(t.GetAddFriendPage, (s, frame) => this.SendAddFriendPage(s, this.Deserialize<GetAddFriendPageContract>(frame.Body)));
            server.RegisterMessage(t.HandleAddFriendRequest, (s, frame) => this.HandleAddFriendRequest(s, this.Deserialize<HandleAddFriendRequestContract>(frame.Body)));
            server.Register(t.InHisBlackList, (s, body) => BitConverter.GetBytes(this.IsInBlackList(s.UserID, Encoding.UTF8.GetString(body))));
            server.RegisterMessage(t.AddFriendCatalog, (s, frame) => this.ChangeFriends(s.UserID, friends => AddCatalog(friends, Encoding.UTF8.GetString(frame.Body))));
            server.RegisterMessage(t.RemoveFriendCatalog, (s, frame) => this.ChangeFriends(s.UserID, friends => RemoveCatalog(friends, Encoding.UTF8.GetString(frame.Body))));
            server.RegisterMessage(t.ChangeFriendCatalogName, (s, frame) => this.ChangeFriends(s.UserID, friends => RenameCatalog(friends, this.Deserialize<ChangeCatalogContract>(frame.Body))));
            server.RegisterMessage(t.MoveFriendToOtherCatalog, (s, frame) => this.ChangeFriends(s.UserID, friends => MoveFriend(friends, this.Deserialize<MoveFriendToOtherCatalogContract>(frame.Body))));
            server.RegisterMessage(t.ChangeUnitCommentName, (s, frame) => this.ChangeCommentName(s.UserID, this.Deserialize<ChangeCommentNameContract>(frame.Body)));
            server.RegisterMessage(t.RemoveFriend, (s, frame) => this.RemoveFriend(s.UserID, Encoding.UTF8.GetString(frame.Body)));
            server.RegisterMessage(t.PersonCardMessage, this.RelayPersonCard);
        }

        /// <summary>Keeps the request (one per requester and accepter) and hands it on to the accepter with the requester in the tag.</summary>
        private void RequestAddFriend(Session session, Frame frame)
        {
            RequestAddFriendContract contract = this.Deserialize<RequestAddFriendContract>(frame.Body);
            if (this.server.Store.GetUser(contract.AccepterID) == null)
            {
                return;
            }
            AddFriendRequest request = new AddFriendRequest { RequesterID = session.UserID, AccepterID = contract.AccepterID, RequesterCatalogName = contract.RequesterCatalogName, Comment2 = contract.Comment, State = (int)RequsetType.N, CreateTime = DateTime.Now };
            lock (this.locker)
            {
                this.friendRequests.RemoveAll(r => r.RequesterID == request.RequesterID && r.AccepterID == request.AccepterID);
                this.friendRequests.Add(request);
            }
            this.server.SendMessage(contract.AccepterID, session.UserID, session.ClientType, frame.InfoType, frame.Body, session.UserID);
        }

        /// <summary>The user's requests, sent and received, the newest first, pushed back as a GetAddFriendPage message.</summary>
        private void SendAddFriendPage(Session session, GetAddFriendPageContract contract)
        {
            AddFriendRequestPage page = new AddFriendRequestPage { PageIndex = contract.PageIndex };
            lock (this.locker)
            {
                List<AddFriendRequest> mine = this.friendRequests.Where(r => r.RequesterID == session.UserID || r.AccepterID == session.UserID).Reverse().ToList();
                page.TotalCount = mine.Count;
                page.AddFriendRequestList = mine.Skip(contract.PageIndex * contract.PageSize).Take(contract.PageSize).ToList();
            }
            session.Send(new Frame { Kind = FrameKind.Message, InfoType = this.InfoTypes.GetAddFriendPage, Body = this.Serialize(page) });
        }

        /// <summary>
        /// The accepter's answer to a waiting request. Agreed, each user gets the other in the
        /// catalog each chose, and the requester is told with FriendAddedNotify (the accepter, tag =
        /// the requester's catalog); the answer itself goes on to the requester either way.
        /// </summary>
        private void HandleAddFriendRequest(Session session, HandleAddFriendRequestContract contract)
        {
            AddFriendRequest request;
            lock (this.locker)
            {
                request = this.friendRequests.FirstOrDefault(r => r.RequesterID == contract.RequesterID && r.AccepterID == session.UserID && r.State == (int)RequsetType.N);
                if (request == null)
                {
                    return;
                }
                request.State = (int)(contract.IsAgreed ? RequsetType.Y : RequsetType.R);
                contract.AccepterID = session.UserID;
                contract.RequesterCatalogName = request.RequesterCatalogName;
                if (contract.IsAgreed)
                {
                    AddFriend(this.server.Store.GetUser(session.UserID).Friends, contract.AccepterCatalogName, request.RequesterID);
                    AddFriend(this.server.Store.GetUser(request.RequesterID).Friends, request.RequesterCatalogName, session.UserID);
                }
            }
            if (contract.IsAgreed)
            {
                this.server.SendMessage(request.RequesterID, session.UserID, session.ClientType, this.InfoTypes.FriendAddedNotify, this.Serialize(this.GetUser(session.UserID)), request.RequesterCatalogName);
            }
            this.server.SendMessage(request.RequesterID, session.UserID, session.ClientType, this.InfoTypes.HandleAddFriendRequest, this.Serialize(contract), session.UserID);
        }

        /// <summary>Whether the user is in the other user's blacklist catalog.</summary>
        private bool IsInBlackList(string userID, string otherID)
        {
            UserRecord other = this.server.Store.GetUser(otherID);
            lock (this.locker)
            {
                List<string> ids;
                return other != null && other.Friends.TryGetValue(BlackListCatalog, out ids) && ids.Contains(userID);
            }
        }

        private void ChangeFriends(string userID, Action<Dictionary<string, List<string>>> change)
        {
            lock (this.locker)
            {
                change(this.server.Store.GetUser(userID).Friends);
            }
        }

        private static void AddCatalog(Dictionary<string, List<string>> friends, string catalog)
        {
            if (!friends.ContainsKey(catalog))
            {
                friends[catalog] = new List<string>();
            }
        }

        private static void AddFriend(Dictionary<string, List<string>> friends, string catalog, string friendID)
        {
            foreach (List<string> ids in friends.Values)
            {
                ids.Remove(friendID);
            }
            AddCatalog(friends, catalog);
            friends[catalog].Add(friendID);
        }

        private static void RemoveCatalog(Dictionary<string, List<string>> friends, string catalog)
        {
            List<string> ids;
            if (catalog == DefaultCatalog || !friends.TryGetValue(catalog, out ids))
            {
                return;
            }
            friends.Remove(catalog);
            foreach (string id in ids)
            {
                AddFriend(friends, DefaultCatalog, id);
            }
        }

        private static void RenameCatalog(Dictionary<string, List<string>> friends, ChangeCatalogContract contract)
        {
            if (friends.ContainsKey(contract.OldName) && !friends.ContainsKey(contract.NewName))
            {
                friends[contract.NewName] = friends[contract.OldName];
                friends.Remove(contract.OldName);
            }
        }

        private static void MoveFriend(Dictionary<string, List<string>> friends, MoveFriendToOtherCatalogContract contract)
        {
            if (friends.Values.Any(ids => ids.Contains(contract.FriendID)))
            {
                AddFriend(friends, contract.NewCatalog, contract.FriendID);
            }
        }

        /// <summary>The name the user gives another user or group; an empty one removes it.</summary>
        private void ChangeCommentName(string userID, ChangeCommentNameContract contract)
        {
            UserRecord user = this.server.Store.GetUser(userID);
            lock (this.locker)
            {
                user.UnitCommentNames.Remove(contract.UnitID);
                if (!string.IsNullOrEmpty(contract.CommentName))
                {
                    user.UnitCommentNames[contract.UnitID] = contract.CommentName;
                }
            }
        }

        /// <summary>Ends the friendship on both sides and tells the other user (FriendRemovedNotify).</summary>
        private void RemoveFriend(string userID, string friendID)
        {
            UserRecord friend = this.server.Store.GetUser(friendID);
            if (friend == null)
            {
                return;
            }
            lock (this.locker)
            {
                foreach (List<string> ids in this.server.Store.GetUser(userID).Friends.Values)
                {
                    ids.Remove(friendID);
                }
                foreach (List<string> ids in friend.Friends.Values)
                {
                    ids.Remove(userID);
                }
            }
            this.server.SendInformation(friendID, userID, ClientType.Windows, this.InfoTypes.FriendRemovedNotify, Encoding.UTF8.GetBytes(userID));
        }

        /// <summary>A card (a ChatMessageRecord for its audience, sent with no tag) goes on as a chat to a user or a group does.</summary>
        private void RelayPersonCard(Session session, Frame frame)
        {
            ChatMessageRecord record = this.Deserialize<ChatMessageRecord>(frame.Body);
            frame.Tag = record.AudienceID;
            if (record.IsGroupChat)
            {
                this.RelayGroupChat(session, frame);
                return;
            }
            this.RelayChat(session, frame);
        }
    }
}
