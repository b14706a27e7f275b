/*
 * Declares the contracts that link chat views, drawable chat items and a client session, along
 * with the enums and delegates they share; no member here has a body. The session interface pairs
 * every Subscribe method with an Unsubscribe method that takes the same callback type, so a
 * handler for pushed events such as messages, presence, media calls or group bans can be
 * registered and later removed. The rest of the session interface is outward calls that send
 * messages and files, search, and change friends, groups and the account. Friend, group and
 * offline-file views extend ContactEvents.IContactEventSink<TView> and declare Handle and On
 * methods for the same kinds of events. Rendering is split between items that draw into a
 * DrawingContext and report their size, and a host that exposes its size, total height and cursor
 * and can be told to redraw.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CPF.Controls;
using CPF.Drawing;
using ESBasic;
using ESFramework;
using TalkBase;
using EvteMex;
using ChatRecords;

namespace AsyncDialogs
{
    /// <summary>
    /// A dialog whose result comes back as a Task, so callers await the TResult rather than reading
    /// it from the dialog afterwards.
    /// </summary>
    internal interface IDialog<TResult>
    {
        /// <summary>
        /// Shows the dialog without naming an owner window; the returned task carries the result.
        /// </summary>
        Task<TResult> Show();

        /// <summary>
        /// Same as Show, but takes the window the dialog belongs to as parent.
        /// </summary>
        Task<TResult> ShowDialog(Window parent);
    }
}

namespace OfflineFileTransfer
{
    /// <summary>
    /// Offline-file sender that also inherits the contact event sink contract for the same TView.
    /// </summary>
    internal interface IOfflineFileSender<TView> : ContactEvents.IContactEventSink<TView>
    {
        /// <summary>
        /// The avatar is passed as raw bytes, not as an image object.
        /// </summary>
        void SendOfflineFile(string userName, byte[] avatar, string name);

        /// <summary>
        /// Group variant: a group ID in place of a user name, plus a timestamp and the group name.
        /// </summary>
        void SendOfflineFileAt(string groupID, byte[] avatar, DateTime timestamp, string groupName);
    }
}

namespace ChatNotifications
{
    /// <summary>
    /// Friend chat view contract; besides the inherited sink members it declares one handler per
    /// kind of friend event, from vibration and typing notices to media call offers.
    /// </summary>
    internal interface IFriendChatView<TView> : ContactEvents.IContactEventSink<TView>
    {
        void HandleVibration();

        void HandleInptingNotify();

        void OnRemovedFromFriend();

        void HandleFriendAddedNotify();

        /// <summary>
        /// isHistoryMessage defaults to false, so a caller that passes only the record gets false.
        /// </summary>
        void HandleChatMessage(ChatMessageRecord record, bool isHistoryMessage = false);

        void HandleChatMessageOfMine(ChatMessageRecord record);

        void HandleSnapchatRead(string projectID);

        /// <summary>
        /// isSuccess carries the outcome for the transfer identified by projectID.
        /// </summary>
        void HandleOfflineFileResultReceived(string projectID, bool isSuccess);

        /// <summary>
        /// The offer is passed as a plain string next to the source client type, media type and
        /// communicate type.
        /// </summary>
        void HandleMediaCommunicate(ClientType sourceType, CommunicateMediaType media, CommunicateType type, string offerStr);

        /// <summary>
        /// A single bool carries both outcomes: the parameter name says it is true or false for
        /// accepted or rejected.
        /// </summary>
        void OnMediaCommunicateAnswerOnOtherDevice(ClientType sourceType, CommunicateMediaType media, bool acceptedOrRejected);
    }
}

namespace StatusNotifications
{
    /// <summary>
    /// Item with a primary action kept apart from five numbered actions, plus a hook for when its
    /// context menu closes.
    /// </summary>
    internal interface IChatItem
    {
        void OnContextMenuClosed();

        void ExecutePrimaryAction();

        void ExecuteFirstAction();

        void ExecuteSecondAction();

        void ExecuteThirdAction();

        void ExecuteFourthAction();

        void ExecuteFifthAction();
    }
}

namespace SimpleCallbacks
{
    internal interface MediaCallWindow
    {
        /// <summary>
        /// Takes the chatting target as a string; ClearNotices takes nothing, so it cannot clear
        /// notices for one target only.
        /// </summary>
        void ShowNotice(string chattingTarget);

        void ClearNotices();
    }
}

namespace DrawableSurface
{
    /// <summary>
    /// Drawable item: drawn into a DrawingContext, fed pointer input with locations, and asked for
    /// its bounds, title, caption and height.
    /// </summary>
    internal interface ChatControlBase
    {
        void Draw(DrawingContext g);

        void OnMouseMove(Point location);

        void OnMouseDown(Point location);

        /// <summary>
        /// Unlike OnMouseMove and OnMouseDown, mouse-up receives no location.
        /// </summary>
        void OnMouseUp();

        /// <summary>
        /// The wheel handler takes an int named maxWidth rather than a wheel delta or a point.
        /// </summary>
        void OnMouseWheel(int maxWidth);

        /// <summary>
        /// Bounds, Title and Caption are read through method calls such as Bounds(), not through
        /// property syntax.
        /// </summary>
        [SpecialName]
        Rect Bounds();

        [SpecialName]
        string Title();

        [SpecialName]
        string Caption();

        /// <summary>
        /// ApplyCaption is the write counterpart of Caption().
        /// </summary>
        [SpecialName]
        void ApplyCaption(string value);

        /// <summary>
        /// Height, by contrast, is an ordinary get-only property.
        /// </summary>
        int Height { get; }
    }
}

namespace EvteMex.Flat.Linux
{
    /// <summary>
    /// None is set to 2340 and the next members count up from it: sd is 2341 and sdsdfg is 2342.
    /// default(Key2) is 0, which matches none of the members.
    /// </summary>
    public enum Key2
    {
        None = 2340,

        sd,

        sdsdfg,
    }
}

namespace EvteMex.Flat.Linux.Controls
{
    /// <summary>
    /// Parameter names are kept as declared, including isSsend.
    /// </summary>
    public delegate void CbCancelFile(string projectID, bool isSsend);

    public delegate void CbFileReceiveCanceled(string friend, string projectID);

    /// <summary>
    /// Chat input item that is handed its location on each Draw call instead of storing one;
    /// isWhite is optional and defaults to false.
    /// </summary>
    public interface ICydebexChatInputItem
    {
        void Draw(DrawingContext g, Point location, bool isWhite = false);

        int Width { get; }

        string Content { get; }

        int Height { get; }

        bool IsEnter { get; }
    }

    /// <summary>
    /// None is 0, so an unset IconPostion reads as None.
    /// </summary>
    public enum IconPostion
    {
        None,

        Left,

        Right,
    }
}
namespace EvteMex.Flat.Linux.Helpers
{
    /// <summary>
    /// Running is 0, so default(HttpDownloaderState) is Running, not a neutral state.
    /// </summary>
    public enum HttpDownloaderState
    {
        Running,

        Paused,

        Cancelled,

        Completed,
    }
}
namespace EvteMex.Flat.Linux.ScreenCapturears.Internals
{
    /// <summary>
    /// Values run from None = 0 to Line = 5 in declaration order, so Text is 4 and Line is 5.
    /// </summary>
    public enum DrawStyle
    {
        None,

        Rectangle,

        Ellipse,

        Arrow,

        Text,

        Line,
    }

    public enum DrawToolsDockStyle
    {
        None,

        Top,

        BottomUp,

        Bottom,
    }

    /// <summary>
    /// The explicit 4 and 5 match the implicit sequence. A numeric cast from DrawStyle therefore
    /// maps Text (4) to DrawLine and Line (5) to DrawText, so conversions between the two enums
    /// have to go by name.
    /// </summary>
    public enum OperateType
    {
        None,

        DrawRectangle,

        DrawEllipse,

        DrawArrow,

        DrawLine = 4,

        DrawText = 5
    }

    /// <summary>
    /// Top = 4 and Bottom = 5 are the same values the implicit sequence would give after Right = 3.
    /// </summary>
    public enum RoundStyle
    {
        None,

        All,

        Left,

        Right,

        Top = 4,

        Bottom = 5
    }

    /// <summary>
    /// Values run from None = 0 to All = 9; the four corner grips follow the four edges.
    /// </summary>
    public enum SizeGrip
    {
        None,

        Top,

        Bottom,

        Left,

        Right,

        TopLeft,

        TopRight,

        BottomLeft,

        BottomRight,

        All
    }
}
namespace DialogResults
{
    /// <summary>
    /// Ok is 0 and is therefore the default value of an unset ConfirmResult; the rest run from 1 to
    /// 5 in order.
    /// </summary>
    [Flags]
    internal enum ConfirmResult
    {
        Ok = 0,

        Yes = 1,

        No = 2,

        Abort = 3,

        Cancel = 4,

        None = 5
    }
}
namespace Events
{
    /// <summary>
    /// Resolves a user name from either an ID or a login name, given as one string.
    /// </summary>
    internal interface IChatHost
    {
        string GetUserName(string idOrLoginName);
    }
}
namespace GroupNotifications
{
    /// <summary>
    /// Group chat view contract, built on the same sink base as the friend view.
    /// </summary>
    internal interface IGroupChatView<TView> : ContactEvents.IContactEventSink<TView>
    {
        void HandleBePulledIntoGroupNotify(string groupID);

        void OnGroupChanged(GroupChangedType type, string source, string args);

        void HandleGroupChatMessage(string groupID, ChatMessageRecord record, string offlineFileStr);

        void HandleGroupFileUploadedNotify(string projectID, string owner, string fileName);

        /// <summary>
        /// The ban time is passed as a double; the group ID parameter is named grouID as declared.
        /// </summary>
        void HandleGroupBanNotify(string grouID, double banTime);

        void HandleRemoveGroupBanNotify();

        void HandleAllGroupBan();

        void HandleRemoveAllGroupBan();
    }
}

namespace ClientEventHub
{
    /// <summary>
    /// Client session: subscription pairs for pushed events first, then request methods for
    /// messaging, contacts, groups, organization items, files and the account.
    /// </summary>
    internal interface ClientSession
    {
        /// <summary>
        /// Each Subscribe/Unsubscribe pair takes the same CbGeneric type, so a handler passed to
        /// one can be passed to the other.
        /// </summary>
        [SpecialName]
        void SubscribeFriendInfo(CbGeneric<string, string> value);

        [SpecialName]
        void UnsubscribeFriendInfo(CbGeneric<string, string> value);

        [SpecialName]
        void SubscribeFriendOnline(CbGeneric<string, bool, bool> value);

        [SpecialName]
        void UnsubscribeFriendOnline(CbGeneric<string, bool, bool> value);

        [SpecialName]
        void SubscribeFriendRequest(CbGeneric<AddFriendRequestPage> value);

        [SpecialName]
        void UnsubscribeFriendRequest(CbGeneric<AddFriendRequestPage> value);

        [SpecialName]
        void SubscribeFriendGrouping(CbGeneric<string, string, string> value);

        [SpecialName]
        void UnsubscribeFriendGrouping(CbGeneric<string, string, string> value);

        [SpecialName]
        void SubscribeFriendBlocking(CbGeneric<string, string, bool> value);

        [SpecialName]
        void UnsubscribeFriendBlocking(CbGeneric<string, string, bool> value);

        [SpecialName]
        void SubscribeGroupRequest(CbGeneric<AddGroupRequestPage> value);

        [SpecialName]
        void UnsubscribeGroupRequest(CbGeneric<AddGroupRequestPage> value);

        [SpecialName]
        void SubscribeUnitUpdate(CbGeneric<IUnit> value);

        [SpecialName]
        void UnsubscribeUnitUpdate(CbGeneric<IUnit> value);

        [SpecialName]
        void SubscribeFriendDeleted(CbGeneric<string> value);

        [SpecialName]
        void UnsubscribeFriendDeleted(CbGeneric<string> value);

        [SpecialName]
        void SubscribeFriendAdded(CbGeneric<string> value);

        [SpecialName]
        void UnsubscribeFriendAdded(CbGeneric<string> value);

        [SpecialName]
        void SubscribeMediaCommunicate(CbGeneric<string, ClientType, CommunicateMediaType, CommunicateType, string> value);

        [SpecialName]
        void UnsubscribeMediaCommunicate(CbGeneric<string, ClientType, CommunicateMediaType, CommunicateType, string> value);

        [SpecialName]
        void SubscribeMediaAnswer(CbGeneric<string, ClientType, CommunicateMediaType, bool> value);

        [SpecialName]
        void UnsubscribeMediaAnswer(CbGeneric<string, ClientType, CommunicateMediaType, bool> value);

        [SpecialName]
        void SubscribeMediaCall(CbGeneric<string, ClientType, string, CommunicateMediaType, DateTime> value);

        [SpecialName]
        void UnsubscribeMediaCall(CbGeneric<string, ClientType, string, CommunicateMediaType, DateTime> value);

        [SpecialName]
        void SubscribeVibration(CbGeneric<string> value);

        [SpecialName]
        void UnsubscribeVibration(CbGeneric<string> value);

        /// <summary>
        /// The chat message callback carries three strings, the record and a bool.
        /// </summary>
        [SpecialName]
        void SubscribeChatMessage(CbGeneric<string, string, ChatMessageRecord, string, bool> value);

        [SpecialName]
        void UnsubscribeChatMessage(CbGeneric<string, string, ChatMessageRecord, string, bool> value);

        /// <summary>
        /// Unlike the other callbacks, this one carries a nullable DateTime beside the byte array.
        /// </summary>
        [SpecialName]
        void SubscribeOfflineFile(CbGeneric<string, string, byte[], DateTime?, string, bool> value);

        [SpecialName]
        void UnsubscribeOfflineFile(CbGeneric<string, string, byte[], DateTime?, string, bool> value);

        [SpecialName]
        void SubscribeChatMessageReceived(CbGeneric<string, ClientType, ChatMessageRecord, bool> value);

        [SpecialName]
        void UnsubscribeChatMessageReceived(CbGeneric<string, ClientType, ChatMessageRecord, bool> value);

        [SpecialName]
        void SubscribeMyChatMessage(CbGeneric<ClientType, string, ChatMessageRecord> value);

        [SpecialName]
        void UnsubscribeMyChatMessage(CbGeneric<ClientType, string, ChatMessageRecord> value);

        [SpecialName]
        void SubscribeSnapchatRead(CbGeneric<string, SnapchatMessageRead> value);

        [SpecialName]
        void UnsubscribeSnapchatRead(CbGeneric<string, SnapchatMessageRead> value);

        [SpecialName]
        void SubscribeUserPresence(CbGeneric<string, string, bool> value);

        [SpecialName]
        void UnsubscribeUserPresence(CbGeneric<string, string, bool> value);

        [SpecialName]
        void SubscribeUserTyping(CbGeneric<string, string, bool> value);

        [SpecialName]
        void UnsubscribeUserTyping(CbGeneric<string, string, bool> value);

        [SpecialName]
        void SubscribeSystemMessage(CbGeneric<SystemMessageContract, DateTime?> value);

        [SpecialName]
        void UnsubscribeSystemMessage(CbGeneric<SystemMessageContract, DateTime?> value);

        [SpecialName]
        void SubscribeOrgSystemMessage(CbGeneric<SystemMessageInOrgContract, DateTime?> value);

        [SpecialName]
        void UnsubscribeOrgSystemMessage(CbGeneric<SystemMessageInOrgContract, DateTime?> value);

        [SpecialName]
        void SubscribeGroupMemberChange(CbGeneric<string, string, string> value);

        [SpecialName]
        void UnsubscribeGroupMemberChange(CbGeneric<string, string, string> value);

        [SpecialName]
        void SubscribeGroupBan(CbGeneric<string, string, double> value);

        [SpecialName]
        void UnsubscribeGroupBan(CbGeneric<string, string, double> value);

        [SpecialName]
        void SubscribeAllGroupBan(CbGeneric<string> value);

        [SpecialName]
        void UnsubscribeAllGroupBan(CbGeneric<string> value);

        [SpecialName]
        void SubscribeGroupPulled(CbGeneric<string, string> value);

        [SpecialName]
        void UnsubscribeGroupPulled(CbGeneric<string, string> value);

        [SpecialName]
        void SubscribeGroupDismissed(CbGeneric<string> value);

        [SpecialName]
        void UnsubscribeGroupDismissed(CbGeneric<string> value);

        [SpecialName]
        void SubscribeConnectionState(CbGeneric<string, bool> value);

        [SpecialName]
        void UnsubscribeConnectionState(CbGeneric<string, bool> value);

        /// <summary>
        /// The single-target send returns the created record. isResendOfftenMessage defaults to
        /// false and sendingMessage to null.
        /// </summary>
        ChatMessageRecord SendChatMessage(string target, ChatBoxContent2 content, bool isResendOfftenMessage = false, ChatInputRecord sendingMessage = null);

        /// <summary>
        /// The list overload sends the same content to several targets and returns nothing.
        /// </summary>
        void SendChatMessage(List<string> targetList, ChatBoxContent2 content);

        void SendTextToGroups(List<string> targetList, string snapchatFileProject);

        ChatMessageRecord SendTextMessage(string target, string file, bool isOffline = false, string offlineOriginalFileName = null);

        ChatMessageRecord SendImageMessage(string target, Bitmap originalImg, bool isOffline = false, string offlineOriginalFileName = null);

        ChatMessageRecord SendMessageRecord(string target, string file);

        void SendSnapchatReadReceipt(SnapchatMessageRead snapchat);

        ChatMessageRecord SendChatContent(string target, ChatBoxContent2 content, string fileName = null, ChatInputRecord sendingMessage = null);

        ChatMessageRecord SendGroupMessage(string groupID, string file, string offlineOriginalFileName);

        ChatMessageRecord SendGroupImage(string groupID, Bitmap originalImg, string offlineOriginalFileName);

        void SendGroupContent(string groupID, ChatBoxContent2 content, string fileName = null);

        void SendGroupFileNotice(string groupID, string snapchatFileProject);

        void ClearChatHistory(string friendID);

        void DeleteConversation(string groupID);

        void MarkConversationRead(string groupID);

        ChatMessageRecord ForwardChatMessage(string target, ChatMessageRecord record);

        List<ChatMessageRecord> GetChatRecordList4Load(string owner, string target);

        List<ChatMessageRecord> GetUnreadMessages();

        List<ChatMessageRecord> GetPendingMessages();

        /// <summary>
        /// targetClientType defaults to null, so callers can omit the target client type.
        /// </summary>
        void SendCommunicateRequest(string target, CommunicateMediaType meidaType, CommunicateType type, string offerStr, ClientType? targetClientType = default(ClientType?));

        void SendMediaCommunicate(string target, CommunicateMediaType media, bool accept = false);

        List<IUser> SearchUserList(string idOrName);

        /// <summary>
        /// Paged search that takes a page index and page size; SearchUserList is the unpaged form
        /// and returns a plain list.
        /// </summary>
        UserPage<CydebexUser> SearchUserPage(string pattern, int pageIndex, int pageSize);

        IUser FindUser(string idOrLoginName);

        void ModifyFriendInfo(string groupID, string target, string alias);

        void SetFriendBlocked(string target, string alias, bool clear);

        void ReloadFriendList();

        AddFriendResult RequestAddFriend(string target, string additionalMsg);

        void RemoveFriend(string target);

        bool IsFriend(string userIdOrName);

        void UpdateFriendRemark(string target, string agree, string reject);

        void BlockFriend(string target);

        void SetFriendFavorite(string target, string alias, bool clear);

        void AcceptFriendRequest(string target);

        List<string> GetFriendIds();

        void MoveFriendToGroup(string user, string remarkName);

        void RenameFriendGroup(string user, string remarkName, bool clear);

        void RefreshGroups();

        /// <summary>
        /// Two CreateGroup overloads: this one takes an announcement, the next takes a GroupType
        /// and an explicit ID. Both default isTemp to false.
        /// </summary>
        CreateGroupResult CreateGroup(string groupName, string description, string announcement, List<string> users, bool isTemp = false);

        CreateGroupResult CreateGroup(GroupType type, string id, string groupName, string description, List<string> users, bool isTemp = false);

        JoinGroupResult JoinGroup(string idOrName);

        List<IGroup> GetGroupList(string pattern);

        GroupPage<CydebexGroup> GetGroupPage(string pattern, int pageIndex, int pageSize);

        IGroup GetGroup(string idOrName);

        void QuitGroup(string groupID);

        void DismissGroup(string idOrName);

        void ModifyGroupInfo(string groupID, string target, string groupAlias);

        void InviteToGroup(string groupID, List<string> removes);

        void SetGroupNickname(string groupID, string newAdmin);

        string GetOrgItemId(IOrgItem item);

        void SelectOrgItem(IOrgItem item);

        void RequestOrgMembers(string groupID);

        /// <summary>
        /// requestSerialNumber is passed with the bytes and format; the group variant adds an
        /// isGroup flag.
        /// </summary>
        void SendFileToFriend(string target, int requestSerialNumber, byte[] bytes, string format, bool isForceToTxServer);

        void SendFileToGroup(string target, bool isGroup, int requestSerialNumber, byte[] bytes, string format, bool isForceToTxServer);

        void ChangeMyStatus(UserStatus status);

        ChangePasswordResult ChangePassword(string oldPassword, string newPassword);

        void ResetPassword(string userName, string gender, string description, string motto);

        void UploadAvatar(int imageIndex, byte[] bytes);

        /// <summary>
        /// Single-receiver form; the next overload takes a dictionary from receiver to file.
        /// </summary>
        void UpdateUserPreferences(string target, string file, bool isImage, bool isForceToTxServer);

        void UpdateUserPreferences(Dictionary<string, string> receiverAndFile, bool isImage, bool isForceToTxServer);

        void Reconnect();

        void Disconnect();

        List<ChatMessageRecord> GetSystemMessages();

        List<ChatMessageRecord> GetOfflineMessages();

        void ClearAllNotifications();

        void SetUserAlias(string user, string emailFrm);

        bool IsUserOnline(string user);

        void DeleteSession(string projectID);

        void OpenSession(string projectID);

        void SendLocation(string friend, string user, string projectID, double expiredTicks);

        void SetUserProfile(string projectID, string download);

        void RequestGroupBans(string user);

        List<GroupBan> GetGroupBans(string groupId);

        bool IsGroupMuted(string groupId);

        void MuteGroup(string groupId);

        void UnmuteGroup(string groupId);

        void SetUserState(string groupId, UserState targetStatus);

        void RequestUserInfo(string userId);

        void SyncOrgTree(string userId);

        void RefreshOrgItem(string userId);

        void ReloadOrgMembers(string userId);
    }
}

namespace ConnectionStatus
{
    internal interface IConnectionStatus
    {
        /// <summary>
        /// Connection state is read as a method call, IsConnected(), not as a property.
        /// </summary>
        [SpecialName]
        bool IsConnected();
    }
}

namespace FileTransferCallbacks
{
    /// <summary>
    /// Gives the transfer item control along with the project ID, the direction flag and the chosen
    /// save path.
    /// </summary>
    internal delegate void PathChosenHandler(FileTransferUi.TransferItemControl item, string projectID, bool isSend, string savePath);
}

namespace RenderSurfaceHost
{
    /// <summary>
    /// Rendering host: can be told to repaint, reports its size, accepts a total content height and
    /// exposes a cursor.
    /// </summary>
    internal interface ChatContentHost
    {
        void Invalidate();

        Size ActualSize { get; }

        /// <summary>
        /// Write-only, so callers can set the total height but cannot read it back through this
        /// interface.
        /// </summary>
        int TotalHeight { set; }

        /// <summary>
        /// The cursor type is nested in CursorTypes and can be both read and set.
        /// </summary>
        CursorTypes.CursorKind Cursor { get; set; }
    }
}
