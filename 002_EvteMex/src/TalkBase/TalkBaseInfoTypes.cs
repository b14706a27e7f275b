/*
 * Assigns each chat information type a consecutive integer counted up from a start key, and keeps
 * the whole range in a set for membership checks. The constructor is the only place any number is
 * set. It walks one counter through the list, so a type's number is StartKey plus its position in
 * the constructor, not its position in the property list below. With startKey 1000 the first
 * assignment, Chat, gets 1000 and the last, TopChat, gets 1100. Contains then tells whether an
 * incoming number is among these 101 values.
 */
using System.Collections.Generic;

namespace TalkBase
{
    /// <summary>
    /// The custom information types the chat client and its server exchange: each name has the
    /// number StartKey plus its place in this list, so both sides agree on every number.
    /// </summary>
    public class TalkBaseInfoTypes
    {
        /// <summary>
        /// Every number the constructor handed out, held in a hash set so Contains is a single
        /// lookup.
        /// </summary>
        private readonly HashSet<int> all = new HashSet<int>();

        /// <summary>
        /// startKey must leave room for 101 consecutive values inside the int range; with startKey
        /// 0 the types take 0 to 100.
        /// </summary>
        public TalkBaseInfoTypes(int startKey)
        {
            this.StartKey = startKey;
            // One running counter: each post-increment hands out its current value and then moves
            // on, so no two properties share a number and there are no gaps.
            int key = startKey;
            // Offset 0; each following line is one higher, so ImageMessage is startKey + 4 and
            // OfflineMessage is startKey + 16.
            this.Chat = key++;
            this.GroupChat = key++;
            this.OrgChat = key++;
            this.GetOrganization = key++; // 1003 from 1000
            this.ImageMessage = key++;
            this.GroupImageMessage = key++;
            this.AudioMessage = key++;
            this.GroupAudioMessage = key++;
            this.PersonCardMessage = key++;
            this.MultMessageTransfered = key++;
            this.SnapchatRead = key++;
            this.RecallMessage = key++;
            this.Vibration = key++;
            this.InputingNotify = key++;
            this.MediaCommunicate = key++;
            this.MissMediaCall = key++;
            // The offline run goes from OfflineMessage at startKey + 16 to OfflineFileResultNotify
            // at startKey + 20.
            this.OfflineMessage = key++;
            this.GroupOfflineMessage = key++;
            this.OfflineFileMessage = key++;
            this.GroupOfflineFileMessage = key++;
            this.OfflineFileResultNotify = key++;
            // Requests for stored offline data and chat records start at GetOfflineMessage,
            // startKey + 21, and end at GetGroupChatRecordPage, startKey + 29.
            this.GetOfflineMessage = key++;
            this.GetGroupOfflineMessage = key++;
            this.GetOfflineMessageWithoutChatRecord = key++;
            this.GetOfflineFile = key++;
            this.GetChatRecordList4Load = key++;
            this.GetFirstChatRecordList = key++;
            this.GetFirstGroupChatRecordList = key++;
            this.GetChatRecordPage = key++;
            this.GetGroupChatRecordPage = key++;
            // GetUserInfo is startKey + 30; the user lookups end with GetUserPage at startKey +
            // 37.
            this.GetUserInfo = key++;
            this.GetUserInfoNewVersion = key++;
            this.GetSomeUsers = key++;
            this.GetAllContacts = key++;
            this.GetAllContactIDs = key++;
            this.GetContactsRTData = key++;
            this.SearchUser = key++;
            this.GetUserPage = key++;
            // Friend requests and catalog changes take startKey + 38 (RequestAddFriend) to
            // startKey + 50 (AddFriendCatalog).
            this.RequestAddFriend = key++;
            this.HandleAddFriendRequest = key++;
            this.GetAddFriendPage = key++;
            this.AddFriend = key++;
            this.RemoveFriend = key++;
            this.FriendAddedNotify = key++;
            this.FriendRemovedNotify = key++;
            this.InHisBlackList = key++;
            this.ChangeUnitCommentName = key++;
            this.MoveFriendToOtherCatalog = key++;
            this.RemoveFriendCatalog = key++;
            this.ChangeFriendCatalogName = key++;
            this.AddFriendCatalog = key++;
            // Group types start here at startKey + 51 and run to GroupFileUploadedNotify at
            // startKey + 72.
            this.GetGroup = key++;
            this.GetMyGroups = key++;
            this.GetSomeGroups = key++;
            this.GetAllGroupIDs = key++;
            this.RequestAddGroup = key++;
            this.HandleAddGroupRequest = key++;
            this.GetAddGroupPage = key++;
            this.CreateGroup = key++;
            this.JoinGroup = key++;
            this.SearchGroup = key++;
            this.GetGroupPage = key++;
            this.QuitGroup = key++;
            this.DeleteGroup = key++;
            this.GroupDeleted = key++;
            this.ChangeGroupInfo = key++;
            this.GroupInfoChanged = key++;
            this.ChangeGroupMembers = key++;
            this.SomeoneJoinGroup = key++;
            this.SomeoneQuitGroup = key++;
            this.PulledIntoGroupNotify = key++;
            this.RemovedFromGroupNotify = key++;
            this.GroupFileUploadedNotify = key++;
            // The ban types run from GroupBan4User at startKey + 73 to RemoveGroupBan4Group at
            // startKey + 79.
            this.GroupBan4User = key++;
            this.RemoveGroupBan4User = key++;
            this.CheckGroupBan4CurrentUser = key++;
            this.GetGroupBans4Group = key++;
            this.ExistAllGroupBan = key++;
            this.GroupBan4Group = key++;
            this.RemoveGroupBan4Group = key++;
            // Organisation edits take startKey + 80 to startKey + 82, while GetOrganization sits
            // far earlier at startKey + 3.
            this.AddOrgItem = key++;
            this.UpdateOrgItem = key++;
            this.DeleteOrgItem = key++;
            this.SystemMessage = key++;
            this.SystemMessageInOrg = key++;
            // Presence and profile types follow: ChangeStatus is startKey + 85 and
            // SomeoneRegisteredNotify is startKey + 98.
            this.ChangeStatus = key++;
            this.UserStatusChanged = key++;
            this.ChangePassword = key++;
            this.ChangeMyBaseInfo = key++;
            this.UserBaseInfoChanged = key++;
            this.ChangeMyHeadImage = key++;
            this.UserHeadImageChanged = key++;
            this.ChangeMyBusinessInfo = key++;
            this.UserBusinessInfoChanged = key++;
            this.ChangeUserState = key++;
            this.UserStateChanged = key++;
            this.DeleteUser = key++;
            this.SomeoneDeletedNotify = key++;
            this.SomeoneRegisteredNotify = key++;
            // NotDisturb (startKey + 99) and TopChat (startKey + 100) come last, so key leaves the
            // list at startKey + 101.
            this.NotDisturb = key++;
            // A new type added after this line keeps every existing number. Inserting a line
            // anywhere earlier raises every later type by one, so a peer built from the old list
            // would read those numbers as different types.
            this.TopChat = key++;
            // Fills the set with the half-open range from startKey up to key, the same values the
            // assignments took, because the counter only ever rose by one; with startKey 1000 that
            // is 1000 through 1100.
            for (int i = startKey; i < key; i++)
            {
                this.all.Add(i);
            }
        }

        /// <summary>
        /// The first number handed out. Every setter is private and only the constructor writes
        /// them, so an instance never changes after it is built.
        /// </summary>
        public int StartKey { get; private set; }
        public int Chat { get; private set; }
        public int GroupChat { get; private set; }
        public int OrgChat { get; private set; }
        public int ImageMessage { get; private set; }
        public int GroupImageMessage { get; private set; }
        public int AudioMessage { get; private set; }
        public int GroupAudioMessage { get; private set; }
        public int PersonCardMessage { get; private set; }
        public int MultMessageTransfered { get; private set; }
        public int SnapchatRead { get; private set; }
        public int RecallMessage { get; private set; }
        public int Vibration { get; private set; }
        public int InputingNotify { get; private set; }
        public int MediaCommunicate { get; private set; }
        public int MissMediaCall { get; private set; }
        public int OfflineMessage { get; private set; }
        public int GroupOfflineMessage { get; private set; }
        public int OfflineFileMessage { get; private set; }
        public int GroupOfflineFileMessage { get; private set; }
        public int OfflineFileResultNotify { get; private set; }
        public int GetOfflineMessage { get; private set; }
        public int GetGroupOfflineMessage { get; private set; }
        public int GetOfflineMessageWithoutChatRecord { get; private set; }
        public int GetOfflineFile { get; private set; }
        public int GetChatRecordList4Load { get; private set; }
        public int GetFirstChatRecordList { get; private set; }
        public int GetFirstGroupChatRecordList { get; private set; }
        public int GetChatRecordPage { get; private set; }
        public int GetGroupChatRecordPage { get; private set; }
        public int GetUserInfo { get; private set; }
        public int GetUserInfoNewVersion { get; private set; }
        public int GetSomeUsers { get; private set; }
        public int GetAllContacts { get; private set; }
        public int GetAllContactIDs { get; private set; }
        public int GetContactsRTData { get; private set; }
        public int SearchUser { get; private set; }
        public int GetUserPage { get; private set; }
        public int RequestAddFriend { get; private set; }
        public int HandleAddFriendRequest { get; private set; }
        public int GetAddFriendPage { get; private set; }
        public int AddFriend { get; private set; }
        public int RemoveFriend { get; private set; }
        public int FriendAddedNotify { get; private set; }
        public int FriendRemovedNotify { get; private set; }
        public int InHisBlackList { get; private set; }
        public int ChangeUnitCommentName { get; private set; }
        public int MoveFriendToOtherCatalog { get; private set; }
        public int RemoveFriendCatalog { get; private set; }
        public int ChangeFriendCatalogName { get; private set; }
        public int AddFriendCatalog { get; private set; }
        public int GetGroup { get; private set; }
        public int GetMyGroups { get; private set; }
        public int GetSomeGroups { get; private set; }
        public int GetAllGroupIDs { get; private set; }
        public int RequestAddGroup { get; private set; }
        public int HandleAddGroupRequest { get; private set; }
        public int GetAddGroupPage { get; private set; }
        public int CreateGroup { get; private set; }
        public int JoinGroup { get; private set; }
        public int SearchGroup { get; private set; }
        public int GetGroupPage { get; private set; }
        public int QuitGroup { get; private set; }
        public int DeleteGroup { get; private set; }
        public int GroupDeleted { get; private set; }
        public int ChangeGroupInfo { get; private set; }
        public int GroupInfoChanged { get; private set; }
        public int ChangeGroupMembers { get; private set; }
        public int SomeoneJoinGroup { get; private set; }
        public int SomeoneQuitGroup { get; private set; }
        public int PulledIntoGroupNotify { get; private set; }
        public int RemovedFromGroupNotify { get; private set; }
        public int GroupFileUploadedNotify { get; private set; }
        public int GroupBan4User { get; private set; }
        public int RemoveGroupBan4User { get; private set; }
        public int CheckGroupBan4CurrentUser { get; private set; }
        public int GetGroupBans4Group { get; private set; }
        public int ExistAllGroupBan { get; private set; }
        public int GroupBan4Group { get; private set; }
        public int RemoveGroupBan4Group { get; private set; }
        /// <summary>
        /// Declared here near the organisation items but numbered in the constructor, where it is
        /// fourth, so its value is startKey + 3 whatever its place in this list.
        /// </summary>
        public int GetOrganization { get; private set; }
        public int AddOrgItem { get; private set; }
        public int UpdateOrgItem { get; private set; }
        public int DeleteOrgItem { get; private set; }
        public int SystemMessage { get; private set; }
        public int SystemMessageInOrg { get; private set; }
        public int ChangeStatus { get; private set; }
        public int UserStatusChanged { get; private set; }
        public int ChangePassword { get; private set; }
        public int ChangeMyBaseInfo { get; private set; }
        public int UserBaseInfoChanged { get; private set; }
        public int ChangeMyHeadImage { get; private set; }
        public int UserHeadImageChanged { get; private set; }
        public int ChangeMyBusinessInfo { get; private set; }
        public int UserBusinessInfoChanged { get; private set; }
        public int ChangeUserState { get; private set; }
        public int UserStateChanged { get; private set; }
        public int DeleteUser { get; private set; }
        public int SomeoneDeletedNotify { get; private set; }
        public int SomeoneRegisteredNotify { get; private set; }
        public int NotDisturb { get; private set; }
        public int TopChat { get; private set; }

        /// <summary>Whether the type is one of these.</summary>
        public bool Contains(int informationType)
        {
            // True for any value from StartKey to StartKey + 100 and false outside it, e.g. 999 or
            // 1101 when StartKey is 1000; the properties themselves are never read.
            return this.all.Contains(informationType);
        }
    }
}
