/*
 * Keeps the chat client's friend list, group tree, recent-chat panel and organization tree in step
 * with events raised by the chat context, its talk directory, the organization manager and the
 * connection engine. The constructor stores the controls, builds a default name formatter and
 * subscribes one On* method per event. Each On* method hands its arguments, through
 * Invocation.DelegateRunner, to a Handle* method with the same parameters, and that method updates
 * whichever controls are present. Every control field may be null and each handler checks it
 * before use, so a bridge built with only some controls still serves the rest. The name formatter
 * is shared state that SetNameResolver can replace at any time.
 */
using TalkBase;
using ESBasic;

namespace TalkBridge
{
    /// <summary>
    /// The same bridge serves any user, group and organization item types that implement the
    /// TalkBase interfaces and have parameterless constructors; TUser must also be a reference
    /// type.
    /// </summary>
    internal class TalkSessionBridge<TUser,TGroup,TOrgItem>
        where TUser : class,TalkBase.IUser,new()
        where TGroup : TalkBase.IGroup,new()
        where TOrgItem : TalkBase.IOrgItem,new()
    {
        /// <summary>
        /// Source of every subscription made in the constructor and of the self user read by the
        /// self-status and self-info handlers.
        /// </summary>
        TalkClient.ChatContext<TUser,TGroup,TOrgItem> context;
        OrgTree.OrgTreeControl orgTree;
        FriendTree.FriendListControl friendList;
        GroupTree.GroupTreeControl groupTree;
        RecentChats.RecentChatPanel recentChats;
        /// <summary>
        /// Turns a unit into the text shown in the recent-chat panel. It starts as a
        /// LastWordsPreviewBuilder over the context and can be replaced, or set to null, through
        /// SetNameResolver.
        /// </summary>
        UnitNaming.IUnitNameFormatter nameFormatter;



        /// <summary>
        /// Any control argument may be null; the matching handlers then skip that control. No
        /// handler is unsubscribed in this class, so the bridge stays referenced by these event
        /// sources for as long as they live.
        /// </summary>
        public TalkSessionBridge(TalkClient.ChatContext<TUser, TGroup, TOrgItem> chatContext, FriendTree.FriendListControl friendListControl, GroupTree.GroupTreeControl groupTreeControl, RecentChats.RecentChatPanel recentChatPanel, OrgTree.OrgTreeControl orgTreeControl)
        {
            context = chatContext; friendList = friendListControl; groupTree = groupTreeControl; recentChats = recentChatPanel; orgTree = orgTreeControl;
            // The default formatter is built before any subscription, so a unit-changed notice
            // that arrives right after subscribing already finds one.
            nameFormatter = new ChatPreview.LastWords.LastWordsPreviewBuilder<TUser, TGroup, TOrgItem>(context);

            // Unit-changed notices from the session drive the preview text in the recent-chat
            // panel.
            context.Session().SubscribeUnitChanged(OnLastWordsChanged);
            context.GetTalkDirectory().AddUserAddedHandler(OnUserAdded);
            context.GetTalkDirectory().AddSelfInfoChangedHandler(OnMyInfoChanged);
            context.GetTalkDirectory().AddSelfStatusChangedHandler(OnMyStatusChanged);
            context.GetTalkDirectory().AddUnitCommentChangedHandler(OnUnitCommentChanged);
            context.GetTalkDirectory().AddUserInfoChangedHandler(OnUserInfoChanged);
            context.GetTalkDirectory().AddUserStatusChangedHandler(OnUserStatusChanged);
            // The user-deleted event is routed to OnFriendRemoved, which receives an ID, and the
            // contact-removed event to OnUserDeleted, which receives the user object; what each
            // removes is decided by the handler bodies below.
            context.GetTalkDirectory().AddUserDeletedHandler(OnFriendRemoved);
            context.GetTalkDirectory().AddContactRemovedHandler(OnUserDeleted);
            context.GetTalkDirectory().AddContactAddedHandler(OnFriendAdded);
            context.GetTalkDirectory().AddFriendAcceptedHandler(OnFriendAccepted);
            context.GetTalkDirectory().AddFriendCatalogMovedHandler(OnFriendCatalogMoved);
            context.GetTalkDirectory().AddCatalogAddedHandler(OnCatalogAdded);
            context.GetTalkDirectory().AddCatalogRemovedHandler(OnCatalogRemoved);
            context.GetTalkDirectory().AddCatalogRenamedHandler(OnCatalogRenamed);
            context.GetTalkDirectory().AddGroupMemberChangedHandler(OnGroupChanged);

            // The organization manager exposes plain events rather than Add*Handler methods, so
            // these three are attached with +=.
            context.GetTalkDirectory().GetOrganizationManager().OrgItemChanged += OnOrgItemChanged;
            context.GetTalkDirectory().GetOrganizationManager().OrgItemDeleted += OnOrgItemDeleted;
            context.GetTalkDirectory().GetOrganizationManager().OrgItemAdded += OnOrgItemAdded;
            // Self-info changes are subscribed twice, once here and once for OnMyInfoChanged
            // above.
            context.GetTalkDirectory().AddSelfInfoChangedHandler(OnMyOrgChanged);
            context.GetTalkDirectory().AddDataRefreshedHandler(OnOrgRefreshed);
            // A connection loss marks friends offline through HandleConnectionInterrupted.
            context.RapidEngine().ConnectionInterrupted += OnConnectionInterrupted;

        }

        /// <summary>
        /// Every On* method has this shape: it does no work itself and passes its arguments to
        /// Invocation.DelegateRunner together with the Handle* method taking the same parameters.
        /// </summary>
        private void OnCatalogRenamed(string oldName, string newName)
        {
            Invocation.DelegateRunner.RunAction2<string,string>(HandleCatalogRenamed, oldName, newName);
        }

        /// <summary>
        /// A rename reloads the whole friend list instead of renaming one catalog in place, so
        /// neither name is used here.
        /// </summary>
        private void HandleCatalogRenamed(string oldName,string newName)
        {
            if (friendList != null)
            {
                friendList.LoadFriends();
            }
        }

        private void OnCatalogRemoved(string catalogName)
        {
            Invocation.DelegateRunner.RunAction1<string>(HandleCatalogRemoved, catalogName);
        }

        private void HandleCatalogRemoved(string catalogName)
        {
            if (friendList != null)
            {
                friendList.RemoveCatalog(catalogName);
            }
        }

        private void OnCatalogAdded(string catalogName)
        {
            Invocation.DelegateRunner.RunAction1<string>(HandleCatalogAdded, catalogName);
        }

        /// <summary>
        /// Like the rename and remove handlers, a catalog-added notice is skipped when there is
        /// no friend list.
        /// </summary>
        private void HandleCatalogAdded(string catalogName)
        {
            if (friendList != null)
            {
                friendList.AddCatalog(catalogName, true,true);
            }
        }

        private void OnFriendCatalogMoved(string friendID, string oldCatalog, string newCatalog)
        {
            Invocation.DelegateRunner.RunAction3<string,string,string>(HandleFriendCatalogMoved, friendID, oldCatalog, newCatalog);
        }

        /// <summary>
        /// Does nothing when there is no friend list.
        /// </summary>
        private void HandleFriendCatalogMoved(string friendID, string oldCatalog,string newCatalog)
        { 
            if (friendList != null)
            {
                friendList.MoveUserToCatalog(friendID,oldCatalog,newCatalog);
            }
        }
        private void OnOrgRefreshed()
        {
            Invocation.DelegateRunner.RunAction(HandleOrgRefreshed);
        }
        private void HandleOrgRefreshed()
        {
        }
        private void OnMyOrgChanged()
        {
        }
        private void OnOrgItemAdded(TOrgItem orgItem)
        {
            Invocation.DelegateRunner.RunAction1<TOrgItem>(HandleOrgItemAdded, orgItem);
        }
        private void HandleOrgItemAdded(TOrgItem orgItem)
        {
            if (orgTree != null)
            {
                orgTree.AddOrganizationNode(orgItem);
            }
        }
        private void OnOrgItemDeleted(string orgID)
        {
            Invocation.DelegateRunner.RunAction1<string>(HandleOrgItemDeleted, orgID);
        }
        private void HandleOrgItemDeleted(string orgID)
        {
            if (orgTree != null)
            {
                orgTree.RemoveNodeById(orgID);
            }
        }
        private void OnOrgItemChanged(TOrgItem orgItem)
        {
            Invocation.DelegateRunner.RunAction1<TOrgItem>(HandleOrgItemChanged, orgItem);
        }
        /// <summary>
        /// After setting the node's display name, every user whose OrgID matches the changed item
        /// is collected and queued for refresh; for example, if users A, B and C exist and A and C
        /// belong to the changed item, RefreshUsers receives [A, C]. The scan runs only when an org
        /// tree exists.
        /// </summary>
        private void HandleOrgItemChanged(TOrgItem orgItem)
        {
            if (orgTree != null)
            {
                orgTree.SetOrgDisplayName(orgItem.OrgID, orgItem.Name);

                // Users are read from the chat context held by Client2.AppServices, not from the
                // context field.
                var iter = Client2.AppServices.GetChatContext().GetTalkDirectory().GetAllUsers();
                var o = new System.Collections.Generic.List<string>();
                foreach (var user in iter)
                {
                    if (user.OrgID == orgItem.OrgID)
                    {
                        o.Add(user.ID);
                    }
                }
                UserRefresh.UserRefreshQueue.RefreshUsers(o);
            }
        }

        private void OnUserDeleted(TUser user)
        {
            Invocation.DelegateRunner.RunAction1<TUser>(HandleUserDeleted, user);
        }
        /// <summary>
        /// Removes the user by ID from all three user-bearing controls; the group tree is not
        /// touched.
        /// </summary>
        private void HandleUserDeleted(TUser user)
        {
            if (friendList != null)
            {
                friendList.RemoveFriendById(user.ID);
            }
            if (recentChats != null)
            {
                recentChats.RemoveChatItem(user.ID);
            }
            if (orgTree != null)
            {
                orgTree.RemoveNodeById(user.ID);
            }
        }

        private void OnLastWordsChanged(TalkBase.IUnit unit)
        {
            Invocation.DelegateRunner.RunAction1<TalkBase.IUnit>(HandleLastWordsChanged, unit);
        }

        /// <summary>
        /// Both the recent-chat panel and a formatter are needed; if SetNameResolver cleared the
        /// formatter, the preview update is skipped entirely.
        /// </summary>
        private void HandleLastWordsChanged(TalkBase.IUnit unit)
        {
            if (recentChats != null)
            {
                if (nameFormatter != null)
                {
                    string displayName = nameFormatter.FormatUnitName(unit);
                    recentChats.UpdateRecentItem(unit, displayName, true);
                }
            }
        }


        private void OnMyStatusChanged()
        {
            Invocation.DelegateRunner.RunAction(HandleMyStatusChanged);
        }
        /// <summary>
        /// The self user is read from the directory on each call. The friend list gets the whole
        /// user object while the org tree gets only its ID and status.
        /// </summary>
        private void HandleMyStatusChanged()
        {
            if (friendList != null)
            {
                friendList.OnUserChanged(context.GetTalkDirectory().GetSelf());  
            }
            if (orgTree != null)
            {
                orgTree.OnUserStatusChanged(context.GetTalkDirectory().GetSelf().ID, context.GetTalkDirectory().GetSelf().UserStatus);
            }
        }

        private void OnMyInfoChanged()
        {
            Invocation.DelegateRunner.RunAction(HandleMyInfoChanged);
        }

        /// <summary>
        /// The cached display name and avatar for the logged-in account are dropped before the
        /// controls refresh, so the redraw reads fresh values. The account ID comes from the chat
        /// context held by Client2.AppServices.
        /// </summary>
        private void HandleMyInfoChanged()
        {
            ChatRegistry.ChatSessionCache.DisplayNameCache.RemoveDisplayName(Client2.AppServices.GetChatContext().AccountId());
            ChatRegistry.ChatSessionCache.AvatarCache.RemoveAvatar(Client2.AppServices.GetChatContext().AccountId());
            if (friendList != null)
            {
                friendList.OnUserChanged(context.GetTalkDirectory().GetSelf());
            }
            if (orgTree != null)
            {
                orgTree.RefreshUser(context.GetTalkDirectory().GetSelf());
            }

        }


        /// <summary>
        /// Replacing the formatter affects only later last-words updates; passing null turns them
        /// off.
        /// </summary>
        public void SetNameResolver(UnitNaming.IUnitNameFormatter formatter)
        {
            nameFormatter = formatter;
        }

        public UnitNaming.IUnitNameFormatter GetNameResolver()
        {
            return nameFormatter;
        }



        private void OnUserAdded(TUser user)
        {
            Invocation.DelegateRunner.RunAction1<TUser>(HandleUserAdded, user);
        }


        /// <summary>
        /// When an org tree exists and AddUserToTree returns false, the method returns before the
        /// navigation and guest presenters are told. Without an org tree the presenters are updated
        /// whenever a current profile exists. Each presenter is optional and checked on its own.
        /// </summary>
        private void HandleUserAdded(TUser user)
        {
            if (orgTree != null)
            {
                bool added = orgTree.AddUserToTree(user);
                if (!added)
                {
                    return;
                }
            }
            // The profile is fetched again from the static main window for each check rather than
            // held in a local.
            if (Login.LoginWindow.mainWin.GetCurrentUserProfile() != null)
            {
                if (Login.LoginWindow.mainWin.GetCurrentUserProfile().GetNavigationPresenter() != null)
                {
                    Login.LoginWindow.mainWin.GetCurrentUserProfile().GetNavigationPresenter().AddUserById(user.ID);
                }
                if (Login.LoginWindow.mainWin.GetCurrentUserProfile().GetGuestPresenter() != null)
                {
                    Login.LoginWindow.mainWin.GetCurrentUserProfile().GetGuestPresenter().AddUserById(user.ID);
                }
            }

        }

        private void OnFriendAdded(TUser user)
        {
            Invocation.DelegateRunner.RunAction1<TUser>(HandleFriendAdded, user);
        }


        /// <summary>
        /// The main window refresh runs first and unconditionally, so Login.LoginWindow.mainWin
        /// must be set before this handler runs.
        /// </summary>
        private void HandleFriendAdded(TUser user)
        {
            Login.LoginWindow.mainWin.RefreshUserDisplay(user.ID);
            if (friendList != null)
            {
                friendList.AddFriendById(user.ID);
            }
            if (orgTree != null)
            {
                orgTree.RefreshUser(user);
            }
        }

        private void OnUnitCommentChanged(TalkBase.IUnit unit)
        {
            Invocation.DelegateRunner.RunAction1<TalkBase.IUnit>(HandleUnitCommentChanged, unit);
        }

        /// <summary>
        /// Branches on unit type. Research-group units get no update, groups update their comment
        /// in the group tree, and any other unit is passed to the user controls, which is why the
        /// last branch casts it to TalkBase.IUser for the org tree.
        /// </summary>
        private void HandleUnitCommentChanged(TalkBase.IUnit unit)
        {
            if (unit.UnitType == TalkBase.UnitType.ResearchGroup)
            { }
            else if (unit.UnitType == TalkBase.UnitType.Group)
            {
                // A group comment notice is skipped when there is no group tree.
                if (groupTree != null)
                {
                    groupTree.UpdateComment((TalkBase.IGroup)unit);
                }
            }
            else
            {
                if (friendList != null)
                {
                    // A comment change on a user refreshes its friend-list entry through the
                    // status-change path.
                    friendList.OnUserStatusChanged(unit);
                }
                if (recentChats != null)
                {
                    recentChats.RefreshUserItem(unit);
                }
                if (orgTree != null)
                {
                    orgTree.SyncNodeDisplayName((TalkBase.IUser)unit);
                }
            }
        }

        private void OnConnectionInterrupted()
        {
            //断网正在尝试进行连接.  
            Invocation.DelegateRunner.RunAction(HandleConnectionInterrupted);
        }
        /// <summary>
        /// Only the friend list reacts; the org tree and recent-chat panel keep the statuses they
        /// already show.
        /// </summary>
        private void HandleConnectionInterrupted()
        {
            if (friendList != null)
            {
                friendList.SetAllUsersOffline();
            }
        }






        private void OnUserInfoChanged(TUser user)
        {
            Invocation.DelegateRunner.RunAction1<TUser>(HandleUserInfoChanged, user);
        }
      
        /// <summary>
        /// Refreshes the main window display first, then drops the cached display name and avatar
        /// for this user, as HandleMyInfoChanged does for the account. After that each present
        /// control refreshes the user.
        /// </summary>
        private void HandleUserInfoChanged(TUser user)
        {
            Login.LoginWindow.mainWin.RefreshUserDisplay(user.ID);
            ChatRegistry.ChatSessionCache.DisplayNameCache.RemoveDisplayName(user.ID);
            ChatRegistry.ChatSessionCache.AvatarCache.RemoveAvatar(user.ID);
            if (friendList != null)
            {
                friendList.OnUserChanged(user);
            }
            if (recentChats != null)
            {
                recentChats.RefreshUserItem(user);
            }
            if (orgTree != null)
            {
                orgTree.RefreshUser(user);
            }
        }


        private void OnGroupChanged(TGroup group, TalkBase.GroupChangedType changedType, string operatorID, string targetID)
        {
            Invocation.DelegateRunner.RunAction4<TGroup, TalkBase.GroupChangedType, string, string>(HandleGroupChanged, group, changedType, operatorID, targetID);
        }
     
        /// <summary>
        /// Invite adds the group, Dissolve and Kick remove it by ID, and the six listed membership
        /// or naming changes update it in place. Any other change type reaches only the main window
        /// refresh, which runs first whether or not a group tree exists. For example, a MemberQuit
        /// change with a group tree calls RefreshUserDisplay(group.ID) and then UpdateGroup(group).
        /// </summary>
        private void HandleGroupChanged(TGroup group, TalkBase.GroupChangedType changedType, string operatorID, string targetID)
        {
            Login.LoginWindow.mainWin.RefreshUserDisplay(group.ID); ;
            if (groupTree != null)
            {
                if (changedType == TalkBase.GroupChangedType.Invite)
                {
                    groupTree.AddGroup(group, true);
                }
                else if (changedType == TalkBase.GroupChangedType.Dissolve || changedType == TalkBase.GroupChangedType.Kick)
                {
                    groupTree.RemoveGroup(group.ID);
                }
                else if (changedType == TalkBase.GroupChangedType.MemberAdd || changedType == TalkBase.GroupChangedType.ChangeName || changedType == TalkBase.GroupChangedType.MemberKick || changedType == TalkBase.GroupChangedType.SetChairman || changedType == TalkBase.GroupChangedType.MemberQuit || changedType == TalkBase.GroupChangedType.SetMajor)
                {
                    groupTree.UpdateGroup(group);
                }
            }
        }
       

        private void OnFriendAccepted(TUser user)
        {
            Invocation.DelegateRunner.RunAction1<TUser>(HandleFriendAccepted, user);
        }
      
        /// <summary>
        /// Unlike HandleFriendAdded, accepting a friend does not refresh the main window display.
        /// </summary>
        private void HandleFriendAccepted(TUser user)
        {
            if (friendList != null)
            {
                friendList.AddFriendById(user.ID);
            }
            if (orgTree != null)
            {
                orgTree.RefreshUser(user);
            }
        }

        private void OnFriendRemoved(string friendID)
        {
            Invocation.DelegateRunner.RunAction1<string>(HandleFriendRemoved, friendID);
        }

        /// <summary>
        /// Removal by ID touches the friend list and recent chats but, unlike HandleUserDeleted,
        /// leaves the user's org tree node in place.
        /// </summary>
        private void HandleFriendRemoved(string friendID)
        {
            if (friendList != null)
            {
                friendList.RemoveFriendById(friendID);
            }
            if (recentChats != null)
            {
                recentChats.RemoveChatItem(friendID);
            }
        }

        private void OnUserStatusChanged(TUser user)
        {
            Invocation.DelegateRunner.RunAction1<TUser>(HandleUserStatusChanged, user);
        }

        /// <summary>
        /// Status updates reach all three user controls; as in HandleMyStatusChanged, the org tree
        /// receives only the ID and status.
        /// </summary>
        private void HandleUserStatusChanged(TUser user)
        {
            if (friendList != null)
            {
                friendList.OnUserChanged(user);
            }
            if (recentChats != null)
            {
                recentChats.RefreshUserItem(user);
            }
            if (orgTree != null)
            {
                orgTree.OnUserStatusChanged(user.ID, user.UserStatus);
            }
        }
    }
}
