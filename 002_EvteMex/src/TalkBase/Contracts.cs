/*
 * Defines the request, answer and notification objects passed between client and server for
 * friends, groups, chat history, profile changes, calls and system messages. Each is a plain class
 * of auto-properties with no logic. Constructors only copy their arguments and keep lists,
 * dictionaries and byte arrays by reference rather than copying them. Every class has an empty
 * constructor so it can be created blank and filled property by property. All but
 * GetGroupPageContract, GetUserPageContract and MissMediaCallContract also have a constructor that
 * fills the properties. Some properties have no constructor parameter and keep their default until
 * set afterwards.
 */
using System;
using System.Collections.Generic;

namespace TalkBase
{
    /// <summary>Adds a user to the sender's friends, in a catalog.</summary>
    public class AddFriendContract
    {
        /// <summary>
        /// Leaves both properties null. Here, as in every class below, the empty constructor lets
        /// an instance be created first and then filled one property at a time.
        /// </summary>
        public AddFriendContract()
        {
        }

        /// <summary>
        /// Arguments are copied into the properties in parameter order, with no checks on null or
        /// empty IDs.
        /// </summary>
        public AddFriendContract(string friendID, string catalogName)
        {
            this.FriendID = friendID;
            this.CatalogName = catalogName;
        }

        public string FriendID { get; set; }
        public string CatalogName { get; set; }
    }

    /// <summary>Renames a friend catalog.</summary>
    public class ChangeCatalogContract
    {
        public ChangeCatalogContract()
        {
        }

        /// <summary>
        /// Both arguments are strings, so swapping them still compiles but asks to rename the new
        /// name back to the old one.
        /// </summary>
        public ChangeCatalogContract(string oldName, string newName)
        {
            this.OldName = oldName;
            this.NewName = newName;
        }

        public string OldName { get; set; }
        public string NewName { get; set; }
    }

    /// <summary>Sets the comment name the sender gives a contact.</summary>
    public class ChangeCommentNameContract
    {
        public ChangeCommentNameContract()
        {
        }

        /// <summary>
        /// Stores commentName as given; nothing here rejects an empty or null name.
        /// </summary>
        public ChangeCommentNameContract(string unitID, string commentName)
        {
            this.UnitID = unitID;
            this.CommentName = commentName;
        }

        public string UnitID { get; set; }
        public string CommentName { get; set; }
    }

    /// <summary>Renames a group or changes its announcement.</summary>
    public class ChangeGroupInfoContract
    {
        public ChangeGroupInfoContract()
        {
        }

        /// <summary>
        /// The order is operator, group, name, announcement. GroupName and Announce always travel
        /// together in one contract.
        /// </summary>
        public ChangeGroupInfoContract(string operatorID, string groupID, string groupName, string announce)
        {
            this.OperatorID = operatorID;
            this.GroupID = groupID;
            this.GroupName = groupName;
            this.Announce = announce;
        }

        public string OperatorID { get; set; }
        public string GroupID { get; set; }
        public string GroupName { get; set; }
        public string Announce { get; set; }
    }

    /// <summary>Adds and removes members of a group.</summary>
    public class ChangeGroupMembersContract
    {
        public ChangeGroupMembersContract()
        {
        }

        /// <summary>
        /// The lists are kept as passed, not copied, so changing one after construction changes
        /// what the contract carries. One contract can both add and remove members.
        /// </summary>
        public ChangeGroupMembersContract(string groupID, List<string> addedMembers, List<string> removedMembers)
        {
            this.GroupID = groupID;
            this.AddedMembers = addedMembers;
            this.RemovedMembers = removedMembers;
        }

        public string GroupID { get; set; }
        public List<string> AddedMembers { get; set; }
        public List<string> RemovedMembers { get; set; }
    }

    /// <summary>A new head image: a built-in one by index, or an image of one's own (index -1).</summary>
    public class ChangeHeadImageContract
    {
        public ChangeHeadImageContract()
        {
        }

        /// <summary>
        /// With headImageIndex -1, the image itself comes in headImage. The array is kept by
        /// reference.
        /// </summary>
        public ChangeHeadImageContract(string userID, int headImageIndex, byte[] headImage)
        {
            this.UserID = userID;
            this.HeadImageIndex = headImageIndex;
            this.HeadImage = headImage;
        }

        public string UserID { get; set; }
        /// <summary>
        /// Nothing here checks that the index is -1 or within any range.
        /// </summary>
        public int HeadImageIndex { get; set; }
        public byte[] HeadImage { get; set; }
        /// <summary>The user's version after the change; the server sets it when it passes the change on.</summary>
        public int UserLatestVersion { get; set; }
    }

    /// <summary>Changes the sender's password.</summary>
    public class ChangePasswordContract
    {
        public ChangePasswordContract()
        {
        }

        /// <summary>
        /// Both strings are stored exactly as passed; the contract computes nothing from them.
        /// </summary>
        public ChangePasswordContract(string oldPasswordMD5, string newPasswordMD5)
        {
            this.OldPasswordMD5 = oldPasswordMD5;
            this.NewPasswordMD5 = newPasswordMD5;
        }

        public string OldPasswordMD5 { get; set; }
        public string NewPasswordMD5 { get; set; }
    }

    /// <summary>The sender's new name, signature, department and position.</summary>
    public class ChangeUserBaseInfoContract
    {
        public ChangeUserBaseInfoContract()
        {
        }

        /// <summary>
        /// Name, signature, organisation ID and position all go in one contract, so each change
        /// sends the full set.
        /// </summary>
        public ChangeUserBaseInfoContract(string userID, string name, string signature, string orgID, string position)
        {
            this.UserID = userID;
            this.Name = name;
            this.Signature = signature;
            this.OrgID = orgID;
            this.Position = position;
        }

        public string UserID { get; set; }
        public string Name { get; set; }
        public string Signature { get; set; }
        public string OrgID { get; set; }
        public string Position { get; set; }
        /// <summary>
        /// No constructor parameter sets this, so it stays 0 until assigned.
        /// </summary>
        public int UserLatestVersion { get; set; }
    }

    /// <summary>Changes the business data the server keeps for a user.</summary>
    public class ChangeUserBusinessInfoContract
    {
        public ChangeUserBusinessInfoContract()
        {
        }

        /// <summary>
        /// The two flags are independent and passed through unchanged. The dictionary is kept by
        /// reference.
        /// </summary>
        public ChangeUserBusinessInfoContract(string userID, Dictionary<string, string> businessInfo, bool saveIntoDB, bool updateVersion)
        {
            this.UserID = userID;
            this.BusinessInfo = businessInfo;
            this.SaveIntoDB = saveIntoDB;
            this.UpdateVersion = updateVersion;
        }

        public string UserID { get; set; }
        public Dictionary<string, string> BusinessInfo { get; set; }
        public bool SaveIntoDB { get; set; }
        public bool UpdateVersion { get; set; }
    }

    /// <summary>Enables or disables an account (an administrator's request).</summary>
    public class ChangeUserStateContract
    {
        public ChangeUserStateContract()
        {
        }

        /// <summary>
        /// userState is the enum value to set, passed through unchanged.
        /// </summary>
        public ChangeUserStateContract(string userID, UserState userState)
        {
            this.UserID = userID;
            this.UserState = userState;
        }

        public string UserID { get; set; }
        public UserState UserState { get; set; }
    }

    /// <summary>Creates a group with its first members.</summary>
    public class CreateGroupContract
    {
        public CreateGroupContract()
        {
        }

        /// <summary>
        /// The caller supplies the group ID here rather than having one assigned. The members list
        /// is stored as passed.
        /// </summary>
        public CreateGroupContract(GroupType groupType, string id, string name, string announce, List<string> members, bool isForAdmin)
        {
            this.GroupType = groupType;
            this.ID = id;
            this.Name = name;
            this.Announce = announce;
            this.Members = members;
            this.IsForAdmin = isForAdmin;
        }

        public GroupType GroupType { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        public string Announce { get; set; }
        public List<string> Members { get; set; }
        public bool IsForAdmin { get; set; }
    }

    /// <summary>Asks for a page of the friend requests sent to or by a user.</summary>
    public class GetAddFriendPageContract
    {
        public GetAddFriendPageContract()
        {
        }

        /// <summary>
        /// Index and size are stored as given; nothing here checks that they are positive.
        /// </summary>
        public GetAddFriendPageContract(string userID, int pageIndex, int pageSize)
        {
            this.UserID = userID;
            this.PageIndex = pageIndex;
            this.PageSize = pageSize;
        }

        public string UserID { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>Asks for a page of the group requests about a user's groups.</summary>
    public class GetAddGroupPageContract
    {
        public GetAddGroupPageContract()
        {
        }

        /// <summary>
        /// Takes index before size, the same order as GetAddFriendPageContract.
        /// </summary>
        public GetAddGroupPageContract(string userID, int pageIndex, int pageSize)
        {
            this.UserID = userID;
            this.PageIndex = pageIndex;
            this.PageSize = pageSize;
        }

        public string UserID { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>Asks for the records before a given one, to load more history.</summary>
    public class GetChatRecordPage4LoadContract
    {
        public GetChatRecordPage4LoadContract()
        {
        }

        /// <summary>
        /// startGUID marks the record to count back from, and count is how many to fetch. Neither
        /// is checked here.
        /// </summary>
        public GetChatRecordPage4LoadContract(string myID, string friendID, string startGUID, int count)
        {
            this.MyID = myID;
            this.FriendID = friendID;
            this.StartGUID = startGUID;
            this.Count = count;
        }

        /// <summary>
        /// MyID and FriendID together pick the conversation whose history is read.
        /// </summary>
        public string MyID { get; set; }
        public string FriendID { get; set; }
        public string StartGUID { get; set; }
        public int Count { get; set; }
    }

    /// <summary>Asks for a page of one-to-one history.</summary>
    public class GetChatRecordPageContract
    {
        public GetChatRecordPageContract()
        {
        }

        /// <summary>
        /// Here pageSize comes before pageIndex, the reverse of the friend and group request pages.
        /// Both are ints, so new GetChatRecordPageContract(scope, me, friend, 1, 20) asks for pages
        /// of 1 at index 20, not for 20 records.
        /// </summary>
        public GetChatRecordPageContract(ChatRecordTimeScope timeScope, string myID, string friendID, int pageSize, int pageIndex)
        {
            this.TimeScope = timeScope;
            this.MyID = myID;
            this.FriendID = friendID;
            this.PageSize = pageSize;
            this.PageIndex = pageIndex;
        }

        public ChatRecordTimeScope TimeScope { get; set; }
        public string MyID { get; set; }
        public string FriendID { get; set; }
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
    }

    /// <summary>Asks for a page of a group's history.</summary>
    public class GetGroupChatRecordPageContract
    {
        public GetGroupChatRecordPageContract()
        {
        }

        /// <summary>
        /// Same size-then-index order as GetChatRecordPageContract, with a group ID in place of the
        /// two user IDs.
        /// </summary>
        public GetGroupChatRecordPageContract(ChatRecordTimeScope timeScope, string groupID, int pageSize, int pageIndex)
        {
            this.TimeScope = timeScope;
            this.GroupID = groupID;
            this.PageSize = pageSize;
            this.PageIndex = pageIndex;
        }

        public ChatRecordTimeScope TimeScope { get; set; }
        public string GroupID { get; set; }
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
    }

    /// <summary>Searches groups by ID or name, one page.</summary>
    public class GetGroupPageContract
    {
        /// <summary>
        /// No filling constructor: until assigned, GroupName is null and both page numbers are 0.
        /// </summary>
        public GetGroupPageContract()
        {
        }

        public string GroupName { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>Asks for a user's data when it is newer than the given version.</summary>
    public class GetUserInfoNewVersionContract
    {
        public GetUserInfoNewVersionContract()
        {
        }

        /// <summary>
        /// version is the one the caller already holds, the number that newer data is compared
        /// against.
        /// </summary>
        public GetUserInfoNewVersionContract(string userID, int version)
        {
            this.UserID = userID;
            this.Version = version;
        }

        public string UserID { get; set; }
        public int Version { get; set; }
    }

    /// <summary>Searches users by ID or name, one page.</summary>
    public class GetUserPageContract
    {
        /// <summary>
        /// Like GetGroupPageContract, this is set property by property. UserIdOrName takes either
        /// kind of key in one string.
        /// </summary>
        public GetUserPageContract()
        {
        }

        public string UserIdOrName { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>Bans a member from speaking in a group for a time.</summary>
    public class GroupBan4UserContract
    {
        public GroupBan4UserContract()
        {
        }

        /// <summary>
        /// Minutes is a double, so a ban of 0.5 lasts thirty seconds. The comment travels with the
        /// ban.
        /// </summary>
        public GroupBan4UserContract(string groupID, string operatorID, string userID, string comment, double minutes)
        {
            this.GroupID = groupID;
            this.OperatorID = operatorID;
            this.UserID = userID;
            this.Comment = comment;
            this.Minutes = minutes;
        }

        public string GroupID { get; set; }
        public string OperatorID { get; set; }
        public string UserID { get; set; }
        public string Comment { get; set; }
        public double Minutes { get; set; }
    }

    /// <summary>The answer to a friend request.</summary>
    public class HandleAddFriendRequestContract
    {
        public HandleAddFriendRequestContract()
        {
        }

        public HandleAddFriendRequestContract(string requesterID, string accepterID, string accepterCatalogName, bool isAgreed)
        {
            this.RequesterID = requesterID;
            this.AccepterID = accepterID;
            this.AccepterCatalogName = accepterCatalogName;
            this.IsAgreed = isAgreed;
        }

        public string RequesterID { get; set; }
        public string AccepterID { get; set; }
        public string AccepterCatalogName { get; set; }
        public bool IsAgreed { get; set; }
        /// <summary>
        /// Not among the constructor parameters; it stays null until set after construction.
        /// </summary>
        public string RequesterCatalogName { get; set; }
    }

    /// <summary>The answer to a request to join a group.</summary>
    public class HandleAddGroupRequestContract
    {
        public HandleAddGroupRequestContract()
        {
        }

        /// <summary>
        /// An IsAgreed of false still sends an answer, a refusal, for the given requester and
        /// group.
        /// </summary>
        public HandleAddGroupRequestContract(string requesterID, string groupID, bool isAgreed)
        {
            this.RequesterID = requesterID;
            this.GroupID = groupID;
            this.IsAgreed = isAgreed;
        }

        public string RequesterID { get; set; }
        public string GroupID { get; set; }
        public bool IsAgreed { get; set; }
    }

    /// <summary>Tells members who was pulled into or removed from a group, and by whom.</summary>
    public class ManageGroupMembersNotifyContract
    {
        public ManageGroupMembersNotifyContract()
        {
        }

        /// <summary>
        /// GuestList holds the users pulled in or removed. The list object is kept as passed.
        /// </summary>
        public ManageGroupMembersNotifyContract(string groupID, string operatorID, List<string> guestList)
        {
            this.GroupID = groupID;
            this.OperatorID = operatorID;
            this.GuestList = guestList;
        }

        public string GroupID { get; set; }
        public string OperatorID { get; set; }
        public List<string> GuestList { get; set; }
    }

    /// <summary>A voice, video or desktop call request or answer; DestClientType -1 means any device.</summary>
    public class MediaCommunicateContract
    {
        public MediaCommunicateContract()
        {
        }

        /// <summary>
        /// A destClientType of -1 addresses any device. tag is carried through unchanged.
        /// </summary>
        public MediaCommunicateContract(CommunicateMediaType communicateMediaType, CommunicateType communicateType, string tag, int destClientType)
        {
            this.CommunicateMediaType = communicateMediaType;
            this.CommunicateType = communicateType;
            this.Tag = tag;
            this.DestClientType = destClientType;
        }

        public CommunicateMediaType CommunicateMediaType { get; set; }
        public CommunicateType CommunicateType { get; set; }
        public string Tag { get; set; }
        /// <summary>
        /// Kept as an int rather than an enum, so -1 fits beside the real device types.
        /// </summary>
        public int DestClientType { get; set; }
    }

    /// <summary>A call that was not answered.</summary>
    public class MissMediaCallContract
    {
        public MissMediaCallContract()
        {
        }

        /// <summary>
        /// Only the empty constructor exists, so OccurrenceTime is DateTime.MinValue and the IDs
        /// are null until assigned.
        /// </summary>
        public string SourceUserID { get; set; }
        public string DestUserID { get; set; }
        public CommunicateMediaType MissCallType { get; set; }
        public DateTime OccurrenceTime { get; set; }
    }

    /// <summary>Moves a friend to another catalog.</summary>
    public class MoveFriendToOtherCatalogContract
    {
        public MoveFriendToOtherCatalogContract()
        {
        }

        /// <summary>
        /// Three strings in the order friend, old catalog, new catalog. Swapping the last two still
        /// compiles and moves the friend the other way.
        /// </summary>
        public MoveFriendToOtherCatalogContract(string friendID, string oldCatalog, string newCatalog)
        {
            this.FriendID = friendID;
            this.OldCatalog = oldCatalog;
            this.NewCatalog = newCatalog;
        }

        public string FriendID { get; set; }
        public string OldCatalog { get; set; }
        public string NewCatalog { get; set; }
    }

    /// <summary>An image or voice message, with its bytes.</summary>
    public class MultiMediaChatMessageContract
    {
        public MultiMediaChatMessageContract()
        {
        }

        /// <summary>
        /// Only the destination and the bytes are set here. GUID stays null and ImageWidth and
        /// ImageHeight stay 0 until assigned, and Info is the caller's array, not a copy.
        /// </summary>
        public MultiMediaChatMessageContract(string destID, byte[] info)
        {
            this.DestID = destID;
            this.Info = info;
        }

        public string DestID { get; set; }
        public byte[] Info { get; set; }
        public string GUID { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
    }

    /// <summary>Forwards a stored message to another contact.</summary>
    public class MultiMediaChatMessageTransferedContract
    {
        public MultiMediaChatMessageTransferedContract()
        {
        }

        /// <summary>
        /// transferedGuid names the stored message to forward. The forward's own GUID is left null,
        /// to be set later.
        /// </summary>
        public MultiMediaChatMessageTransferedContract(string accepterID, string transferedGuid)
        {
            this.AccepterID = accepterID;
            this.TransferedGuid = transferedGuid;
        }

        public string AccepterID { get; set; }
        public string TransferedGuid { get; set; }
        public string GUID { get; set; }
    }

    /// <summary>Tells the sender of an offline file whether it was taken.</summary>
    public class OfflineFileResultNotifyContract
    {
        public OfflineFileResultNotifyContract()
        {
        }

        /// <summary>
        /// accept is a plain flag. The file is identified only by its name, together with the
        /// accepter.
        /// </summary>
        public OfflineFileResultNotifyContract(string accepterID, string fileName, bool accept)
        {
            this.AccepterID = accepterID;
            this.FileName = fileName;
            this.Accept = accept;
        }

        public string AccepterID { get; set; }
        public string FileName { get; set; }
        public bool Accept { get; set; }
    }

    /// <summary>One user acting on another, such as deleting them.</summary>
    public class OperateContract
    {
        public OperateContract()
        {
        }

        /// <summary>
        /// Operator first, target second. Both are user IDs of the same type, so the order matters.
        /// </summary>
        public OperateContract(string operatorUserID, string targetUserID)
        {
            this.OperatorUserID = operatorUserID;
            this.TargetUserID = targetUserID;
        }

        public string OperatorUserID { get; set; }
        public string TargetUserID { get; set; }
    }

    /// <summary>Lifts a member's ban.</summary>
    public class RemoveGroupBan4UserContract
    {
        public RemoveGroupBan4UserContract()
        {
        }

        /// <summary>
        /// Unlike GroupBan4UserContract, it carries no operator ID or comment, only the group and
        /// the member.
        /// </summary>
        public RemoveGroupBan4UserContract(string groupID, string userID)
        {
            this.GroupID = groupID;
            this.UserID = userID;
        }

        public string GroupID { get; set; }
        public string UserID { get; set; }
    }

    /// <summary>Asks a user to become a friend.</summary>
    public class RequestAddFriendContract
    {
        public RequestAddFriendContract()
        {
        }

        /// <summary>
        /// requesterCatalogName is the requester's catalog. The accepter's catalog is given in the
        /// answer, HandleAddFriendRequestContract.
        /// </summary>
        public RequestAddFriendContract(string requesterID, string accepterID, string requesterCatalogName, string comment)
        {
            this.RequesterID = requesterID;
            this.AccepterID = accepterID;
            this.RequesterCatalogName = requesterCatalogName;
            this.Comment = comment;
        }

        public string RequesterID { get; set; }
        public string AccepterID { get; set; }
        public string RequesterCatalogName { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>Asks to join a group.</summary>
    public class RequestAddGroupContract
    {
        public RequestAddGroupContract()
        {
        }

        /// <summary>
        /// Group requests carry no catalog, only the requester, the group and the comment.
        /// </summary>
        public RequestAddGroupContract(string requesterID, string groupID, string comment)
        {
            this.RequesterID = requesterID;
            this.GroupID = groupID;
            this.Comment = comment;
        }

        public string RequesterID { get; set; }
        public string GroupID { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>Whether a request succeeded, and why not.</summary>
    public class ReturnResultContract
    {
        public ReturnResultContract()
        {
        }

        /// <summary>
        /// Nothing links the two values: a caller can pass succeed true with a message, or false
        /// with null.
        /// </summary>
        public ReturnResultContract(bool succeed, string errorMessage)
        {
            this.Succeed = succeed;
            this.ErrorMessage = errorMessage;
        }

        public bool Succeed { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>Turns do-not-disturb or keep-on-top on or off for a contact.</summary>
    public class SetNotDisturbOrTopChatContract
    {
        public SetNotDisturbOrTopChatContract()
        {
        }

        /// <summary>
        /// isAddOperation true turns the setting on for targetID, and false turns it off.
        /// </summary>
        public SetNotDisturbOrTopChatContract(bool isAddOperation, string targetID)
        {
            this.IsAddOperation = isAddOperation;
            this.TargetID = targetID;
        }

        public bool IsAddOperation { get; set; }
        public string TargetID { get; set; }
    }

    /// <summary>A system message to users.</summary>
    public class SystemMessageContract
    {
        public SystemMessageContract()
        {
        }

        /// <summary>
        /// content is kept by reference. serviceAssembly is an int passed through as given.
        /// </summary>
        public SystemMessageContract(string creatorID, string addServiceLocation, int serviceAssembly, byte[] content, string serviceAuthority, bool notifyAll)
        {
            this.CreatorID = creatorID;
            this.AddServiceLocation = addServiceLocation;
            this.ServiceAssembly = serviceAssembly;
            this.Content = content;
            this.ServiceAuthority = serviceAuthority;
            this.NotifyAll = notifyAll;
        }

        public string CreatorID { get; set; }
        public string AddServiceLocation { get; set; }
        public int ServiceAssembly { get; set; }
        public byte[] Content { get; set; }
        public string ServiceAuthority { get; set; }
        public bool NotifyAll { get; set; }
    }

    /// <summary>A system message to an organisation.</summary>
    public class SystemMessageInOrgContract
    {
        public SystemMessageInOrgContract()
        {
        }

        /// <summary>
        /// The same fields as SystemMessageContract, with isForAllOrg inserted third, so arguments
        /// shift by one against that constructor.
        /// </summary>
        public SystemMessageInOrgContract(string creatorID, string addServiceLocation, bool isForAllOrg, int serviceAssembly, byte[] content, string serviceAuthority, bool notifyAll)
        {
            this.CreatorID = creatorID;
            this.AddServiceLocation = addServiceLocation;
            this.IsForAllOrg = isForAllOrg;
            this.ServiceAssembly = serviceAssembly;
            this.Content = content;
            this.ServiceAuthority = serviceAuthority;
            this.NotifyAll = notifyAll;
        }

        public string CreatorID { get; set; }
        public string AddServiceLocation { get; set; }
        public bool IsForAllOrg { get; set; }
        public int ServiceAssembly { get; set; }
        public byte[] Content { get; set; }
        public string ServiceAuthority { get; set; }
        public bool NotifyAll { get; set; }
    }

    /// <summary>Tells contacts that a user's business data changed.</summary>
    public class UserBusinessInfoChangedNotifyContract
    {
        public UserBusinessInfoChangedNotifyContract()
        {
        }

        /// <summary>
        /// latestVersion is the user's version after the change. businessInfo is kept by reference.
        /// </summary>
        public UserBusinessInfoChangedNotifyContract(string userID, Dictionary<string, string> businessInfo, int latestVersion)
        {
            this.UserID = userID;
            this.BusinessInfo = businessInfo;
            this.LatestVersion = latestVersion;
        }

        public string UserID { get; set; }
        public Dictionary<string, string> BusinessInfo { get; set; }
        public int LatestVersion { get; set; }
    }

    /// <summary>Tells contacts that a user's presence changed.</summary>
    public class UserStatusChangedContract
    {
        public UserStatusChangedContract()
        {
        }

        /// <summary>
        /// newStatus is a plain int; nothing here limits its range.
        /// </summary>
        public UserStatusChangedContract(string userID, int newStatus)
        {
            this.UserID = userID;
            this.NewStatus = newStatus;
        }

        public string UserID { get; set; }
        public int NewStatus { get; set; }
    }
}
