using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Shapes;
using ESBasic;
using ESBasic.Loggers;
using ESFramework;
using ChatInfo.Views;
using Invocation;
using Login;
using EvteMex;
using EvteMex.Flat.Linux.Views;
using TwoArgDispatch;
using System.Runtime.CompilerServices;
using TalkBase;
using Timers = System.Timers;
using ThreeArgDispatch;
using ChatNotifications;
using GroupNotifications;
using SimpleCallbacks;
using EvteMex.Flat.Linux.Controls;

namespace TalkPresentation
{
    /// <summary>
    /// Defines the <see cref="TalkPresenter{TUser, TGroup, TOrganization}" />.
    /// </summary>
    internal class TalkPresenter<TUser, TGroup, TOrganization>
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrganization : CydebexOrganization, new()
    {
        /// <summary>
        /// Chat context captured at construction. Every handler reads the current user's ID and the
        /// service objects from it, so it must outlive this presenter's subscriptions.
        /// </summary>
        private TalkClient.ChatContext<TUser, TGroup, TOrganization> context;

        /// <summary>
        /// Subscribes to the contact, group and message events.
        /// </summary>
        /// <param name="chatContext">The chatContext.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TalkPresenter(TalkClient.ChatContext<TUser, TGroup, TOrganization> chatContext)
        {
            // The context is stored before any subscription below, because handlers such as
            // OnContactsOffline read it and could fire as soon as they are attached.
            context = chatContext;
            // Contact-offline and connection-interrupted events are plain .NET events. The rest
            // are registered through methods on the context's services.
            context.RapidEngine().ContactsOutter.ContactsOffline += OnContactsOffline;

            // Each handler below is invoked on whatever thread raises the event. The On* methods
            // only forward to a matching Do* method through DelegateRunner or a dispatcher, so
            // that window and panel work runs on the UI thread.
            context.GetTalkDirectory().AddSelfInfoChangedHandler(OnMyInfoChanged);
            context.GetTalkDirectory().AddUserStatusChangedHandler(OnFriendStatusChanged);
            context.GetTalkDirectory().AddUnitCommentChangedHandler(OnUnitCommentNameChanged);
            context.GetTalkDirectory().AddUserInfoChangedHandler(OnFriendInfoChanged);
            context.GetTalkDirectory().AddUserDeletedHandler(OnFriendRemoved);

            context.GetTalkDirectory().AddGroupMemberChangedHandler(OnGroupChanged);

            context.RapidEngine().ConnectionInterrupted += OnConnectionInterrupted;

            context.Session().SubscribeSingleChatRecordReceived(OnChatMessageReceived);
            context.Session().SubscribeGroupChatRecordReceived(OnChatMessageEchoed);
            context.Session().SubscribeChatRecordReceived(OnGroupChatMessageReceived);
            context.Session().SubscribeChatRecallNotified(OnMessageRecalled);
            context.Session().SubscribeSnapchatRead(OnSnapchatMessageRead);
            context.Session().SubscribeUserIdNotified(OnPeerNotify);
            context.Session().SubscribeAddFriendRequestReceived(OnAddFriendRequest);
            context.Session().SubscribeAddFriendHandled(OnAddFriendRequestHandled);
            context.Session().SubscribeAddFriendRequestPageReceived(OnAddFriendRequestPage);
            context.Session().SubscribeAddGroupRequestReceived(OnAddGroupRequest);
            context.Session().SubscribeAddGroupRequestHandled(OnAddGroupRequestHandled);
            context.Session().SubscribeAddGroupRequestPageReceived(OnAddGroupRequestPage);
            context.Session().SubscribeFileTransferProgressed(OnGroupBan);
            context.Session().SubscribeGroupIdNotified(OnRemoveGroupBan);
            context.Session().SubscribeGroupNotified(OnAllGroupBan);
            context.Session().SubscribeGroupDissolved(OnRemoveAllGroupBan);
            context.Session().SubscribeChatIdNotified(OnInputingNotify);
            context.Session().SubscribeMediaCommunicateRequested(OnMediaCommunicate);
            context.Session().SubscribeMediaCommunicateAnswered(OnMediaCommunicateAnswerOnOtherDevice);
        }

        /// <summary>
        /// The OnAllGroupBan.
        /// </summary>
        /// <param name="operatorId">The operatorId<see cref="string"/>.</param>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAllGroupBan(string operatorId, string groupId)
        {
            // This handler and OnMessageRecalled queue their work through a dispatcher object's
            // Post instead of DelegateRunner. The operator ID is carried along but DoAllGroupBan
            // does not pass it to the view.
            TwoArgDispatcher<string, string> dispatcher = new TwoArgDispatcher<string, string>(DoAllGroupBan, operatorId, groupId);
            dispatcher.Post();
        }

        /// <summary>
        /// The DoAllGroupBan.
        /// </summary>
        /// <param name="operatorId">The operatorId<see cref="string"/>.</param>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoAllGroupBan(string operatorId, string groupId)
        {
            // The lookup may return null when no chat window for the group is open, and the null
            // check below covers that. An explicit cast still throws InvalidCastException if the
            // returned object exists but is not a group chat view.
            IGroupChatView<TUser> groupView = (IGroupChatView<TUser>)MainWindow.GetSharedThemeSet().GetWindowByKey(groupId);
            if (groupView != null)
            {
                groupView.HandleAllGroupBan();
            }
        }

        /// <summary>
        /// The OnRemoveAllGroupBan.
        /// </summary>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRemoveAllGroupBan(string groupId)
        {
            DelegateRunner.RunAction1<string>(DoRemoveAllGroupBan, groupId);
        }

        /// <summary>
        /// The DoRemoveAllGroupBan.
        /// </summary>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoRemoveAllGroupBan(string groupId)
        {
            // The same lookup and cast rule as DoAllGroupBan applies. With no open group window,
            // the lift of the ban is not shown anywhere.
            IGroupChatView<TUser> groupView = (IGroupChatView<TUser>)MainWindow.GetSharedThemeSet().GetWindowByKey(groupId);
            if (groupView != null)
            {
                groupView.HandleRemoveAllGroupBan();
            }
        }

        /// <summary>
        /// The OnRemoveGroupBan.
        /// </summary>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRemoveGroupBan(string groupId)
        {
            DelegateRunner.RunAction1<string>(DoRemoveGroupBan, groupId);
        }

        /// <summary>
        /// The DoRemoveGroupBan.
        /// </summary>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoRemoveGroupBan(string groupId)
        {
            // Only the group ID reaches the view. Which member's ban was lifted is not part of
            // this event.
            IGroupChatView<TUser> groupView = (IGroupChatView<TUser>)MainWindow.GetSharedThemeSet().GetWindowByKey(groupId);
            if (groupView != null)
            {
                groupView.HandleRemoveGroupBanNotify();
            }
        }

        /// <summary>
        /// The OnGroupBan.
        /// </summary>
        /// <param name="operatorId">The operatorId<see cref="string"/>.</param>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        /// <param name="duration">The duration<see cref="double"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnGroupBan(string operatorId, string groupId, double duration)
        {
            // The duration is passed through unchanged as a double. Its unit and the meaning of
            // zero or negative values are left to the group view.
            DelegateRunner.RunAction3<string, string, double>(DoGroupBan, operatorId, groupId, duration);
        }

        /// <summary>
        /// The DoGroupBan.
        /// </summary>
        /// <param name="operatorId">The operatorId<see cref="string"/>.</param>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        /// <param name="duration">The duration<see cref="double"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoGroupBan(string operatorId, string groupId, double duration)
        {
            // A ban notice for a group with no open chat window is dropped. Nothing is queued for
            // when the window opens later.
            IGroupChatView<TUser> groupView = (IGroupChatView<TUser>)MainWindow.GetSharedThemeSet().GetWindowByKey(groupId);
            if (groupView != null)
            {
                groupView.HandleGroupBanNotify(operatorId, duration);
            }
        }

        /// <summary>
        /// The OnAddGroupRequestPage.
        /// </summary>
        /// <param name="page">The page<see cref="AddGroupRequestPage"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAddGroupRequestPage(AddGroupRequestPage page)
        {
            // Request pages go through the same UI-thread marshalling as single requests.
            DelegateRunner.RunAction1<AddGroupRequestPage>(DoAddGroupRequestPage, page);
        }

        /// <summary>
        /// The DoAddGroupRequestPage.
        /// </summary>
        /// <param name="page">The page<see cref="AddGroupRequestPage"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoAddGroupRequestPage(AddGroupRequestPage page)
        {
            // The verification panel is created on demand, so a page of requests is never lost
            // just because the panel was not built yet.
            MainWindow mainWindow = LoginWindow.mainWin;
            if (mainWindow.GetVerificationPanel() == null) mainWindow.SetVerificationPanel(new VerifyMsg());
            // The second null check repeats the lookup after the panel may have been set above.
            // Delivery depends on SetVerificationPanel having stored the new panel.
            if (LoginWindow.mainWin.GetVerificationPanel() != null) LoginWindow.mainWin.GetVerificationPanel().OnAddGroupRequestPageReceived(page);
        }

        /// <summary>
        /// The OnAddGroupRequestHandled.
        /// </summary>
        /// <param name="requesterId">The requesterId<see cref="string"/>.</param>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        /// <param name="agreed">The agreed<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAddGroupRequestHandled(string requesterId, string groupId, bool agreed)
        {
            // Both outcomes, agreed and refused, arrive on this one path, distinguished only by
            // the flag.
            DelegateRunner.RunAction3<string, string, bool>(DoAddGroupRequestHandled, requesterId, groupId, agreed);
        }

        /// <summary>
        /// The DoAddGroupRequestHandled.
        /// </summary>
        /// <param name="requesterId">The requesterId<see cref="string"/>.</param>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        /// <param name="agreed">The agreed<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoAddGroupRequestHandled(string requesterId, string groupId, bool agreed)
        {
            MainWindow mainWindow = LoginWindow.mainWin;
            // Unlike the page handlers, this method does not store a newly created panel. A
            // VerifyMsg made here is used for this one call and then discarded, so it is not the
            // panel the main window shows later.
            VerifyMsg verifyPanel = mainWindow.GetVerificationPanel();
            if (verifyPanel == null) verifyPanel = new VerifyMsg();
            verifyPanel.OnHandleAddGroupRequestReceived(requesterId, groupId, agreed);
        }

        /// <summary>
        /// The OnAddGroupRequest.
        /// </summary>
        /// <param name="requesterId">The requesterId<see cref="string"/>.</param>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        /// <param name="comment">The comment<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAddGroupRequest(string requesterId, string groupId, string comment)
        {
            // The comment text may be empty. It is passed through unchanged to the verification
            // panel.
            DelegateRunner.RunAction3<string, string, string>(DoAddGroupRequest, requesterId, groupId, comment);
        }

        /// <summary>
        /// The DoAddGroupRequest.
        /// </summary>
        /// <param name="requesterId">The requesterId<see cref="string"/>.</param>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        /// <param name="comment">The comment<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoAddGroupRequest(string requesterId, string groupId, string comment)
        {
            // A single incoming group request is delivered only when a verification panel already
            // exists. Otherwise it is not shown here; the page handler is what creates the panel.
            if (LoginWindow.mainWin.GetVerificationPanel() != null)
            {
                LoginWindow.mainWin.GetVerificationPanel().OnAddGroupRequestReceived(requesterId, groupId, comment);
            }
        }

        /// <summary>
        /// The OnAddFriendRequestPage.
        /// </summary>
        /// <param name="page">The page<see cref="AddFriendRequestPage"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAddFriendRequestPage(AddFriendRequestPage page)
        {
            // Friend request pages follow the same on-demand panel creation as group request
            // pages.
            DelegateRunner.RunAction1<AddFriendRequestPage>(DoAddFriendRequestPage, page);
        }

        /// <summary>
        /// The DoAddFriendRequestPage.
        /// </summary>
        /// <param name="page">The page<see cref="AddFriendRequestPage"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoAddFriendRequestPage(AddFriendRequestPage page)
        {
            MainWindow mainWindow = LoginWindow.mainWin;
            // The panel is created when missing and then read back through the window. No second
            // null check is made, so this relies on SetVerificationPanel storing the panel.
            if (mainWindow.GetVerificationPanel() == null) mainWindow.SetVerificationPanel(new VerifyMsg());
            LoginWindow.mainWin.GetVerificationPanel().OnAddFriendRequestPageReceived(page);
        }

        /// <summary>
        /// The OnAddFriendRequestHandled.
        /// </summary>
        /// <param name="requesterId">The requesterId<see cref="string"/>.</param>
        /// <param name="agreed">The agreed<see cref="bool"/>.</param>
        /// <param name="isSender">The isSender<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAddFriendRequestHandled(string requesterId, bool agreed, bool isSender)
        {
            // The isSender flag tells the panel whether the current user sent the request or
            // received it, so both sides of the exchange use this one path.
            DelegateRunner.RunAction3<string, bool, bool>(DoAddFriendRequestHandled, requesterId, agreed, isSender);
        }

        /// <summary>
        /// The DoAddFriendRequestHandled.
        /// </summary>
        /// <param name="requesterId">The requesterId<see cref="string"/>.</param>
        /// <param name="agreed">The agreed<see cref="bool"/>.</param>
        /// <param name="isSender">The isSender<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoAddFriendRequestHandled(string requesterId, bool agreed, bool isSender)
        {
            // As with group requests, a VerifyMsg created here is not registered with the main
            // window.
            VerifyMsg verifyPanel = LoginWindow.mainWin.GetVerificationPanel();
            if (verifyPanel == null) verifyPanel = new VerifyMsg();
            verifyPanel.OnHandleAddFriendRequestReceived(requesterId, agreed, isSender);
        }

        /// <summary>
        /// The OnAddFriendRequest.
        /// </summary>
        /// <param name="requesterId">The requesterId<see cref="string"/>.</param>
        /// <param name="comment">The comment<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAddFriendRequest(string requesterId, string comment)
        {
            // A friend request whose arrival precedes panel creation is not shown by
            // DoAddFriendRequest.
            DelegateRunner.RunAction2<string, string>(DoAddFriendRequest, requesterId, comment);
        }

        /// <summary>
        /// The DoAddFriendRequest.
        /// </summary>
        /// <param name="requesterId">The requesterId<see cref="string"/>.</param>
        /// <param name="comment">The comment<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoAddFriendRequest(string requesterId, string comment)
        {
            // Delivery requires an existing panel, matching DoAddGroupRequest.
            if (LoginWindow.mainWin.GetVerificationPanel() != null)
            {
                LoginWindow.mainWin.GetVerificationPanel().OnAddFriendRequestReceived(requesterId, comment);
            }
        }

        #region Process unit change.

        /// <summary>
        /// The OnUnitCommentNameChanged.
        /// </summary>
        /// <param name="unit">The unit<see cref="IUnit"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUnitCommentNameChanged(IUnit unit)
        {
            // A comment-name change applies to any unit type. The Do method decides which windows
            // care.
            DelegateRunner.RunAction1<IUnit>(DoUnitCommentNameChanged, unit);
        }

        /// <summary>
        /// The DoUnitCommentNameChanged.
        /// </summary>
        /// <param name="unit">The unit<see cref="IUnit"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoUnitCommentNameChanged(IUnit unit)
        {
            // Organisation units have no chat window here and are ignored.
            if (unit.UnitType == UnitType.Organization) return;

            // A unit of type Normal is treated as a group, and only its own group window is told.
            if (unit.UnitType == UnitType.Group)
            {
                IGroupChatView<TUser> group = (IGroupChatView<TUser>)MainWindow.GetSharedThemeSet().GetWindowByKey(unit.ID);
                if (group != null)
                {
                    group.UnitCommentNameChanged(unit);
                }
            }
            else
            {
                // Any other non-org unit is treated as a friend. Its private chat window is
                // updated first, and then every open group window, because the friend may be shown
                // as a member there.
                var friendControl = (IFriendChatView<TUser>)MainWindow.GetSharedThemeSet().GetWindowByKey(unit.ID);
                if (friendControl != null)
                {
                    friendControl.UnitCommentNameChanged(unit);
                }

                // Every window in this collection is tested with "as", so non-group windows are
                // skipped rather than causing a cast failure.
                foreach (Window win in MainWindow.GetSharedThemeSet().GetAllWindows())
                {
                    IGroupChatView<TUser> groupView = win as IGroupChatView<TUser>;
                    if (groupView != null)
                    {
                        groupView.UnitCommentNameChanged(unit);
                    }
                }
            }
        }

        #endregion Process unit change.

        /// <summary>
        /// The OnContactsOffline.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnContactsOffline(string userId)
        {
            // This runs directly on the raising thread without UI marshalling. It only records the
            // Offline status through the context's service, and any UI update is left to the
            // status-change path.
            context.GetTalkDirectory().SetUserStatus(userId, UserStatus.OffLine);
        }

        /// <summary>
        /// The OnMyInfoChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMyInfoChanged()
        {
            // Notifying about the current user's own profile takes no arguments. The fresh value
            // is read on the UI thread when the Do method runs.
            DelegateRunner.RunAction(DoMyInfoChanged);
        }

        /// <summary>
        /// The DoMyInfoChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoMyInfoChanged()
        {
            // A foreach with a typed loop variable casts every element, so every window in this
            // collection must implement IContactEventSink. Otherwise the loop throws
            // InvalidCastException.
            foreach (ContactEvents.IContactEventSink<TUser> sink in MainWindow.GetSharedThemeSet().GetAllWindows())
            {
                // The current user's info is fetched again for each sink rather than once before
                // the loop.
                sink.MyInfoChanged(context.GetTalkDirectory().GetSelf());
            }
        }

        /// <summary>
        /// The OnGroupChanged.
        /// </summary>
        /// <param name="group">The group<see cref="TGroup"/>.</param>
        /// <param name="changedType">The changedType<see cref="GroupChangedType"/>.</param>
        /// <param name="operatorId">The operatorId<see cref="string"/>.</param>
        /// <param name="targetId">The targetId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnGroupChanged(TGroup group, GroupChangedType changedType, string operatorId, string targetId)
        {
            // All four values are captured when the event fires, so the UI thread sees the state
            // as it was reported, even if the group object changes later.
            DelegateRunner.RunAction4<TGroup, GroupChangedType, string, string>(DoGroupChanged, group, changedType, operatorId, targetId);
        }

        /// <summary>
        /// The DoGroupChanged.
        /// </summary>
        /// <param name="group">The group<see cref="TGroup"/>.</param>
        /// <param name="changedType">The changedType<see cref="GroupChangedType"/>.</param>
        /// <param name="operatorId">The operatorId<see cref="string"/>.</param>
        /// <param name="targetId">The targetId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoGroupChanged(TGroup group, GroupChangedType changedType, string operatorId, string targetId)
        {
            // A removal from the group opens the group chat with a summary built from the group,
            // rather than notifying existing views.
            if (changedType == GroupChangedType.Kick)
            {
                // The ChatInfoPanel is created only to convert the group into a list-item summary
                // and is not shown.
                ChatInfoPanel infoPanel = new ChatInfoPanel();

                ChatRecords2.ChatSummary summary = infoPanel.ToListItem(group);
                // The true flag is passed to OpenGroupChat as-is. Its effect is defined there.
                LoginWindow.mainWin.OpenGroupChat(summary, true);
            }
            else
            {
                // For every other change type, both the cached group box and the open group chat
                // window are notified. Either may be absent, and each one that is absent is
                // skipped.
                FlatChatGroupBox groupBox = ChatRegistry.ChatSessionCache.FindGroupBox(group.ID);
                groupBox?.OnGroupChanged(changedType, operatorId, targetId);

                IGroupChatView<TUser> groupView = (IGroupChatView<TUser>)MainWindow.GetSharedThemeSet().GetWindowByKey(group.ID);
                if (groupView != null)
                {
                    groupView.OnGroupChanged(changedType, operatorId, targetId);
                }
            }
        }

        /// <summary>
        /// The OnFriendRemoved.
        /// </summary>
        /// <param name="friendId">The friendId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFriendRemoved(string friendId)
        {
            // Friend removal touches several stores, so all of it is kept on the UI thread
            // together.
            DelegateRunner.RunAction1<string>(DoFriendRemoved, friendId);
        }

        /// <summary>
        /// The DoFriendRemoved.
        /// </summary>
        /// <param name="friendId">The friendId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoFriendRemoved(string friendId)
        {
            // The chat window is told first, so an open conversation reflects the removal even
            // when the user lookup below fails.
            IFriendChatView<TUser> friendView = (IFriendChatView<TUser>)MainWindow.GetSharedThemeSet().GetWindowByKey(friendId);
            if (friendView != null)
            {
                friendView.OnRemovedFromFriend();
            }

            // The user is fetched from the application-wide services, not from this presenter's
            // context.
            CydebexUser user = Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(friendId);
            // An unknown friend ID stops here. Only the chat window, if open, has been updated.
            if (user == null) return;

            // The comment name is cleared before the user is handed to the stores below, so each
            // of them records the user without the former friend's alias.
            user.CommentName = "";
            // The session, the message history and the startup settings may each be null, for
            // example before they are loaded. Each one that exists is updated, and the others are
            // skipped.
            if (LoginWindow.mainWin.GetSession() != null)
            {
                LoginWindow.mainWin.GetSession().OnUserChanged(user);
            }
            if (LoginWindow.mainWin.GetMessageHistory() != null)
            {
                LoginWindow.mainWin.GetMessageHistory().RefreshUserItem(user);
            }
            if (LoginWindow.mainWin.StartupSettings != null)
            {
                LoginWindow.mainWin.StartupSettings.RefreshUser(user);
            }
            // The display refresh comes last, after every store has the cleared comment name.
            LoginWindow.mainWin.RefreshUserDisplay(friendId);
        }

        /// <summary>
        /// The OnPeerNotify.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPeerNotify(string userId)
        {
            // The peer notification is marshalled to the UI thread, but DoPeerNotify has no body,
            // so the event has no visible effect.
            DelegateRunner.RunAction1<string>(DoPeerNotify, userId);
        }

        /// <summary>
        /// The DoPeerNotify.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoPeerNotify(string userId)
        {
        }

        /// <summary>
        /// The OnChatMessageReceived.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        /// <param name="clientType">The clientType<see cref="ClientType"/>.</param>
        /// <param name="record">The record<see cref="ChatMessageRecord"/>.</param>
        /// <param name="display">The display<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChatMessageReceived(string userId, ClientType clientType, ChatMessageRecord record, bool display = true)
        {
            // The display flag defaults to true. A caller passing false asks for the message not
            // to be shown in an open session.
            DelegateRunner.RunAction4<string, ClientType, ChatMessageRecord, bool>(DoChatMessageReceived, userId, clientType, record, display);
        }

        /// <summary>
        /// The DoChatMessageReceived.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        /// <param name="clientType">The clientType<see cref="ClientType"/>.</param>
        /// <param name="record">The record<see cref="ChatMessageRecord"/>.</param>
        /// <param name="display">The display<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoChatMessageReceived(string userId, ClientType clientType, ChatMessageRecord record, bool display = true)
        {
            bool fromMyself = false;
            // A message whose sender ID equals the current user's ID, such as one sent from
            // another device, is flagged so that the session can render it as the user's own.
            if (userId == context.AccountId())
            {
                fromMyself = true;
            }

            ChatSessions.ChatSession session = ChatRegistry.ChatSessionCache.FindChatSession(userId);
            // The message is shown only when display is requested and a session for this user is
            // cached. Otherwise it is not rendered here.
            if (display && session != null)
            {
                session.HandleChatMessage(record, fromMyself);
            }

            // This call runs for every received message, whether or not it was displayed and
            // whether or not a session exists.
            MainWindow.GetSharedThemeSet().ActivateWindow(userId);
        }

        /// <summary>
        /// The OnChatMessageEchoed.
        /// </summary>
        /// <param name="clientType">The clientType<see cref="ClientType"/>.</param>
        /// <param name="friendId">The friendId<see cref="string"/>.</param>
        /// <param name="record">The record<see cref="ChatMessageRecord"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChatMessageEchoed(ClientType clientType, string friendId, ChatMessageRecord record)
        {
            // Echoes are the current user's own messages reported back to this client.
            DelegateRunner.RunAction3<ClientType, string, ChatMessageRecord>(DoChatMessageEchoed, clientType, friendId, record);
        }

        /// <summary>
        /// The DoChatMessageEchoed.
        /// </summary>
        /// <param name="clientType">The clientType<see cref="ClientType"/>.</param>
        /// <param name="friendId">The friendId<see cref="string"/>.</param>
        /// <param name="record">The record<see cref="ChatMessageRecord"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoChatMessageEchoed(ClientType clientType, string friendId, ChatMessageRecord record)
        {
            // The safe "as" cast here means a non-friend view is ignored rather than throwing. The
            // other friend handlers use an explicit cast instead.
            IFriendChatView<TUser> friendView = MainWindow.GetSharedThemeSet().GetWindowByKey(friendId) as IFriendChatView<TUser>;
            if (friendView != null)
            {
                friendView.HandleChatMessageOfMine(record);
            }
        }

        /// <summary>
        /// The OnMessageRecalled.
        /// </summary>
        /// <param name="unitId">The unitId<see cref="string"/>.</param>
        /// <param name="messageId">The messageId<see cref="string"/>.</param>
        /// <param name="isMine">The isMine<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMessageRecalled(string unitId, string messageId, bool isMine)
        {
            // Recalls are posted through a dispatcher like OnAllGroupBan. The isMine flag travels
            // with the recall so that the view can word the notice.
            ThreeArgDispatcher<string, string, bool> dispatcher = new ThreeArgDispatcher<string, string, bool>(DoMessageRecalled, unitId, messageId, isMine);
            dispatcher.Post();
        }

        /// <summary>
        /// The DoMessageRecalled.
        /// </summary>
        /// <param name="unitId">The unitId<see cref="string"/>.</param>
        /// <param name="messageId">The messageId<see cref="string"/>.</param>
        /// <param name="isMine">The isMine<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoMessageRecalled(string unitId, string messageId, bool isMine)
        {
            // Private chat sessions are checked before group boxes. An ID that matched both would
            // be handled only as a session.
            bool hasSession = ChatRegistry.ChatSessionCache.HasChatSession(unitId);
            if (hasSession)
            {
                ChatSessions.ChatSession session = ChatRegistry.ChatSessionCache.FindChatSession(unitId);
                // The second null check covers the session disappearing between HasChatSession and
                // FindChatSession.
                if (session != null)
                {
                    session.HandleRecallMessage(unitId, messageId, isMine);
                }
            }
            else
            {
                // When neither a session nor a group box exists, the recall is not shown.
                if (ChatRegistry.ChatSessionCache.HasGroupBox(unitId))
                {
                    FlatChatGroupBox groupBox = ChatRegistry.ChatSessionCache.FindGroupBox(unitId);
                    groupBox?.ShowNotice(unitId, messageId, isMine);
                }
            }
        }

        /// <summary>
        /// The OnSnapchatMessageRead.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        /// <param name="read">The read<see cref="SnapchatMessageRead"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSnapchatMessageRead(string userId, SnapchatMessageRead read)
        {
            // The read receipt is matched to its message by read.GUID.
            DelegateRunner.RunAction2<string, SnapchatMessageRead>(DoSnapchatMessageRead, userId, read);
        }

        /// <summary>
        /// The DoSnapchatMessageRead.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        /// <param name="read">The read<see cref="SnapchatMessageRead"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoSnapchatMessageRead(string userId, SnapchatMessageRead read)
        {
            ChatSessions.ChatSession session = ChatRegistry.ChatSessionCache.FindChatSession(userId);
            // A receipt for a user with no cached session is ignored.
            if (session == null) return;
            session.GetChatPanel().ApplyLastWords(read.GUID, true, false);
        }

        /// <summary>
        /// The OnMediaCommunicate.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        /// <param name="clientType">The clientType<see cref="ClientType"/>.</param>
        /// <param name="mediaType">The mediaType<see cref="CommunicateMediaType"/>.</param>
        /// <param name="communicateType">The communicateType<see cref="CommunicateType"/>.</param>
        /// <param name="tag">The tag<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMediaCommunicate(string userId, ClientType clientType, CommunicateMediaType mediaType, CommunicateType communicateType, string tag)
        {
            // Media call requests are marshalled, but DoMediaCommunicate has no body, so they have
            // no visible effect here.
            DelegateRunner.RunAction5<string, ClientType, CommunicateMediaType, CommunicateType, string>(DoMediaCommunicate, userId, clientType, mediaType, communicateType, tag);
        }

        /// <summary>
        /// The DoMediaCommunicate.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        /// <param name="clientType">The clientType<see cref="ClientType"/>.</param>
        /// <param name="mediaType">The mediaType<see cref="CommunicateMediaType"/>.</param>
        /// <param name="communicateType">The communicateType<see cref="CommunicateType"/>.</param>
        /// <param name="tag">The tag<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoMediaCommunicate(string userId, ClientType clientType, CommunicateMediaType mediaType, CommunicateType communicateType, string tag)
        {
        }

        /// <summary>
        /// The RequestGroupVideoCall.
        /// </summary>
        /// <param name="memberIds">The memberIds<see cref="string[]"/>.</param>
        /// <param name="tag">The tag<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RequestGroupVideoCall(string[] memberIds, string tag)
        {
            // Each member except the current user receives a separate video-and-sound start
            // request carrying the same tag. An empty array sends nothing, and a null array throws
            // in the foreach.
            foreach (string memberId in memberIds)
            {
                if (memberId == context.AccountId())
                {
                    continue;
                }
                context.Session().SendMediaCommunicate(memberId, CommunicateMediaType.VideoSound, CommunicateType.Request, tag);
            }
        }

        /// <summary>
        /// The OnMediaCommunicateAnswerOnOtherDevice.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        /// <param name="clientType">The clientType<see cref="ClientType"/>.</param>
        /// <param name="mediaType">The mediaType<see cref="CommunicateMediaType"/>.</param>
        /// <param name="agreed">The agreed<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMediaCommunicateAnswerOnOtherDevice(string userId, ClientType clientType, CommunicateMediaType mediaType, bool agreed)
        {
            // This event reports that the call was answered from another client of the same
            // account.
            DelegateRunner.RunAction4<string, ClientType, CommunicateMediaType, bool>(DoMediaCommunicateAnswerOnOtherDevice, userId, clientType, mediaType, agreed);
        }

        /// <summary>
        /// The DoMediaCommunicateAnswerOnOtherDevice.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        /// <param name="clientType">The clientType<see cref="ClientType"/>.</param>
        /// <param name="mediaType">The mediaType<see cref="CommunicateMediaType"/>.</param>
        /// <param name="agreed">The agreed<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoMediaCommunicateAnswerOnOtherDevice(string userId, ClientType clientType, CommunicateMediaType mediaType, bool agreed)
        {
            // An open call window for the user takes precedence. It is handled and the method
            // returns, so in that case the chat view is never told.
            MediaCallWindow callWindow = (MediaCallWindow)MainWindow.GetSharedThemeSet().GetWindowByTitle(userId);
            if (callWindow != null)
            {
                callWindow.ClearNotices();
                return;
            }

            // Without a call window, the friend chat view receives the device type, the media type
            // and the answer. If that view is also closed, the event is dropped.
            IFriendChatView<TUser> friendView = (IFriendChatView<TUser>)MainWindow.GetSharedThemeSet().GetWindowByKey(userId);
            if (friendView == null)
            {
                return;
            }
            friendView.OnMediaCommunicateAnswerOnOtherDevice(clientType, mediaType, agreed);
        }

        /// <summary>
        /// The OnInputingNotify.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnInputingNotify(string userId)
        {
            // Typing notifications reach only an open private chat window. They are not stored.
            DelegateRunner.RunAction1<string>(DoInputingNotify, userId);
        }

        /// <summary>
        /// The DoInputingNotify.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoInputingNotify(string userId)
        {
            IFriendChatView<TUser> friendView = (IFriendChatView<TUser>)MainWindow.GetSharedThemeSet().GetWindowByKey(userId);
            if (friendView != null)
            {
                friendView.HandleInptingNotify();
            }
        }

        /// <summary>
        /// The OnGroupChatMessageReceived.
        /// </summary>
        /// <param name="senderId">The senderId<see cref="string"/>.</param>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        /// <param name="record">The record<see cref="ChatMessageRecord"/>.</param>
        /// <param name="tag">The tag<see cref="string"/>.</param>
        /// <param name="display">The display<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnGroupChatMessageReceived(string senderId, string groupId, ChatMessageRecord record, string tag, bool display = true)
        {
            // As with private messages, display=false keeps the record from being shown.
            DelegateRunner.RunAction5<string, string, ChatMessageRecord, string, bool>(DoGroupChatMessageReceived, senderId, groupId, record, tag, display);
        }

        /// <summary>
        /// The DoGroupChatMessageReceived.
        /// </summary>
        /// <param name="senderId">The senderId<see cref="string"/>.</param>
        /// <param name="groupId">The groupId<see cref="string"/>.</param>
        /// <param name="record">The record<see cref="ChatMessageRecord"/>.</param>
        /// <param name="tag">The tag<see cref="string"/>.</param>
        /// <param name="display">The display<see cref="bool"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoGroupChatMessageReceived(string senderId, string groupId, ChatMessageRecord record, string tag, bool display = true)
        {
            // Without a cached group box the method returns at once. Unlike a private message, the
            // follow-up call at the end is then skipped as well.
            bool hasGroupBox = ChatRegistry.ChatSessionCache.HasGroupBox(groupId);
            if (!hasGroupBox)
            {
                return;
            }

            FlatChatGroupBox groupBox = ChatRegistry.ChatSessionCache.FindGroupBox(groupId);
            if (display)
            {
                // The tag is forwarded only together with the record, so when display is false it
                // goes nowhere.
                groupBox.AddChatRecord(senderId, record, tag);
            }
            // This runs for a cached group box whether or not the record was displayed.
            MainWindow.GetSharedThemeSet().ActivateWindow(groupId);
        }

        /// <summary>
        /// The OnConnectionInterrupted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnConnectionInterrupted()
        {
            // A lost connection is reported to every window that acts as a contact event sink.
            DelegateRunner.RunAction(DoConnectionInterrupted);
        }

        /// <summary>
        /// The DoConnectionInterrupted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoConnectionInterrupted()
        {
            // The same cast rule as DoMyInfoChanged applies: each window in the collection must
            // implement IContactEventSink.
            foreach (ContactEvents.IContactEventSink<TUser> sink in MainWindow.GetSharedThemeSet().GetAllWindows())
            {
                sink.MyselfOffline();
            }
        }

        /// <summary>
        /// The OnFriendInfoChanged.
        /// </summary>
        /// <param name="user">The user<see cref="TUser"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFriendInfoChanged(TUser user)
        {
            // user must not be null, because DoFriendInfoChanged reads user.ID without a check.
            DelegateRunner.RunAction1<TUser>(DoFriendInfoChanged, user);
        }

        /// <summary>
        /// The DoFriendInfoChanged.
        /// </summary>
        /// <param name="user">The user<see cref="TUser"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoFriendInfoChanged(TUser user)
        {
            // The friend's own chat window is updated before the group windows. Neither step
            // depends on the other.
            IFriendChatView<TUser> friendView = (IFriendChatView<TUser>)MainWindow.GetSharedThemeSet().GetWindowByKey(user.ID);
            if (friendView != null)
            {
                friendView.FriendInfoChanged(user);
            }

            // Group windows are updated too, since the friend may appear in their member lists.
            // Non-group windows are skipped by the "as" test.
            foreach (Window win in MainWindow.GetSharedThemeSet().GetAllWindows())
            {
                IGroupChatView<TUser> groupView = win as IGroupChatView<TUser>;
                if (groupView != null)
                {
                    groupView.FriendInfoChanged(user);
                }
            }
        }

        /// <summary>
        /// The OnFriendStatusChanged.
        /// </summary>
        /// <param name="user">The user<see cref="TUser"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFriendStatusChanged(TUser user)
        {
            // Status changes are reported by user object. The ID and status are read on the UI
            // thread when the Do method runs, not at the moment the event fires.
            DelegateRunner.RunAction1<TUser>(DoFriendStatusChanged, user);
        }

        /// <summary>
        /// The DoFriendStatusChanged.
        /// </summary>
        /// <param name="user">The user<see cref="TUser"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoFriendStatusChanged(TUser user)
        {
            // Every window must implement IContactEventSink, as in DoMyInfoChanged. Each sink
            // receives only the ID and the new status.
            foreach (ContactEvents.IContactEventSink<TUser> sink in MainWindow.GetSharedThemeSet().GetAllWindows())
            {
                sink.FriendStateChanged(user.ID, user.UserStatus);
            }
        }
    }
}
