/*
 * Shows the signed-in user's contacts as a two-level tree, with catalogs (friend groups) on top
 * and member items beneath, plus context menus to rename, create and delete catalogs and to
 * message, move, delete or share a contact. All of the tree's state lives in _bindingFriendList, a
 * collection of CatalogItem that each hold a UserList. Edits change that collection, and many then
 * call FlushFriendList, which sorts the catalogs and rebinds a fresh FriendListModel to the tree.
 * LoadFriends must run first: it installs the comparers and builds the fixed 默认分组 and 群聊 catalogs
 * around the user's own catalogs, and only then places friends. Menu actions change the chat
 * session and mirror the change locally, and the paged helpers at the end fetch or search users
 * and groups from the session.
 */
using Assets;
using CatalogModels;
using ChatInfo.Views;
using ChatRecords2;
using ChatStart;
using Client2;
using CPF;
using CPF.Controls;
using CPF.Input;
using Dialogs3;
using FriendListModels;
using Imaging;
using InputDialogs2;
using Invocation;
using ItemPicking;
using Login;
using EvteMex;
using EvteMex.Flat.Linux.Controls;
using EvteMex.Flat.Linux.Views;
using DialogResults;
using Resources;
using System;
using System.Collections.Generic;
using TalkBase;
using Contacts;
using TreeViewItems;
using Utilities;

namespace FriendTree
{

    /// <summary>
    /// 联系人列表
    /// </summary>
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls/Stylesheet1.css")]
    internal class FriendListControl : Control
    {
        /// <summary>
        /// Found by name after InitializeComponent adds the tree, and stays null in design mode.
        /// The menu actions read the current row from its SelectedValue rather than from the
        /// clicked sender.
        /// </summary>
        TreeView treeView;
        /// <summary>
        /// Taken by the methods that add, remove, replace or move member items. C# locks are
        /// re-entrant on the same thread, so AddUser can hold it while AddUserToCatalog locks it
        /// again.
        /// </summary>
        private object lockerObj = new object();//通知锁

        /// <summary>
        /// 排序
        /// </summary>
        Comparison<CatalogItem> selectComparison;

        /// <summary>
        /// 用户排序
        /// </summary>
        Comparison<MemberItem> userComparison;

        /// <summary>
        /// Never assigned in this class. Left-clicking a contact and CanViewUser both dereference
        /// it, so the owner must set it before those can run.
        /// </summary>
        internal MainWindow OwnerWindow;
        /// <summary>
        /// Holds one CatalogItem per catalog name, because AddCatalog rejects duplicates and
        /// RenameCatalog rejects names already in use. RefreshTree hands this same instance to
        /// every new FriendListModel it builds.
        /// </summary>
        private CPF.Collection<CatalogItem> _bindingFriendList = new Collection<CatalogItem>();

        /// <summary>
        /// treeview数据集
        /// </summary>
        FriendListModel treeData;

        /// <summary>
        /// 分组菜单
        /// </summary>
        private ContextMenu catalogmenu;

        /// <summary>
        /// 用户菜单
        /// </summary>
        private ContextMenu contentmenu;

        /// <summary>
        /// Set on the first InitializeComponent run so the tree and menus are built only once, even
        /// if the method is called again.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// 构造方法
        /// </summary>
        internal FriendListControl()
        {
            // Builds the TreeView bound to CatalogAndNumber and UserList, wires the pointer
            // handlers for catalog and contact rows, and creates both context menus. No data is
            // loaded here; LoadFriends fills the tree later.
            InitializeComponent();
        }

        /// <summary>
        /// 加载分组及好友
        /// </summary>
        internal void LoadFriends()
        {
            // Any failure anywhere in the load is logged and shown to the user, which leaves
            // whatever catalogs and users were added before the failure in place.
            try
            {
                // The comparers must exist before the first AddCatalog call, because AddCatalog
                // sorts _bindingFriendList with selectComparison after every insert.
                selectComparison = new Comparison<CatalogItem>(CompareCatalogs);
                userComparison = new Comparison<MemberItem>(CompareUsers);
                // AddCatalog returns early while the current user's status is OffLine. When that
                // happens no catalogs exist, GetListByUser finds none, and every AddUserToCatalog
                // call below becomes a no-op.
                CydebexUser currentUser = AppServices.GetChatContext().GetTalkDirectory().GetSelf();
                List<string> catalogs = currentUser.GetFriendCatalogList();
                // The default catalog is added ahead of the user's own catalogs and the group-chat
                // catalog after them. CompareCatalogs keeps them at the first and last positions
                // whatever names the user has chosen.
                AddCatalog("默认分组", false, false);
                foreach (string catalog in catalogs)
                {
                    AddCatalog(catalog, false, false);
                }
                AddCatalog("群聊", false, false);
                // The signed-in user gets a row of their own. Its signature text is replaced with
                // the online device types, the same value UpdateUser sets when this user changes.
                MemberItem self = new MemberItem(currentUser);
                self.Signature = UiResources.GetOnlineDeviceTypes();
                // Passing false defers the tree refresh. The one FlushFriendList call at the end
                // rebinds everything once instead of once per user.
                AddUserToCatalog(self, false);
                List<string> friendIds = currentUser.GetAllFriendList();
                foreach (string friendId in friendIds)
                {
                    // The friend list can include the user's own ID, which was already added
                    // above; skipping it avoids a second row for the same account.
                    if (friendId == currentUser.UserID)
                        continue;
                    CydebexUser friend = AppServices.GetChatContext().GetTalkDirectory().GetUser(friendId);
                    // IDs that the directory cannot resolve are skipped rather than shown as empty
                    // rows.
                    if (friend != null)
                    {
                        AddUserToCatalog(new MemberItem(friend), false);
                    }
                }
                // The true argument expands every catalog after the rebind, so the freshly loaded
                // list opens fully.
                FlushFriendList(true);
            }
            catch (Exception ex)
            {
                // The same fixed text is used both as the log caption and as the prefix of the
                // message shown to the user.
                AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(36832), ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(StringDecryptor.GetStringAt(36832) + ex.Message);
            }
        }

        /// <summary>
        /// 刷新好友列表
        /// </summary>
        /// <param name="isScroll">是否展开</param>
        private void FlushFriendList(bool isScroll = true)
        {
            // Passes RefreshTree and the expand flag to DelegateRunner.RunAction1 rather than
            // rebinding directly. Every refresh path in this class goes through this method.
            DelegateRunner.RunAction1<bool>(new Action<bool>(RefreshTree), isScroll);
        }

        /// <summary>
        /// 刷新好友列表
        /// </summary>
        /// <param name="isScroll">是否展开</param>
        private void RefreshTree(bool isScroll)
        {
            // Errors during sorting or rebinding are logged and shown rather than thrown, so a
            // failed refresh leaves the previous DataContext in place.
            try
            {
                // Only the catalogs are reordered here. Member rows keep the order they were
                // inserted in, because userComparison is never applied in this class.
                if (selectComparison != null)
                    _bindingFriendList.Sort(selectComparison);

                //刷新Datacontext值
                treeData = new FriendListModel();
                // The model is rebuilt around the same collection. Setting DataContext to null
                // first and then to the new model makes the tree bindings drop and re-read the
                // whole source.
                treeData.FriendListModelList = _bindingFriendList;
                this.DataContext = null;
                this.DataContext = treeData;

                // MoveUserToCatalog passes false so a move does not re-open catalogs the user has
                // collapsed. LoadFriends and RenameCatalog pass true.
                if (isScroll)
                {
                    // Calls ControlExtensions.ExpandAll on the tree, so every catalog row is
                    // expanded after this refresh.
                    ControlExtensions.ExpandAll(treeView);
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendList.FlushFriendList():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// 根据分组名称获取联系人列表
        /// </summary>
        /// <param name="catalogName">分组名</param>
        /// <returns>联系人列表</returns>
        private CatalogItem GetCatalogByName(string catalogName)
        {
            // Names are compared exactly with ==. The callers test the result for null when no
            // catalog carries the name, except GetListByUser, which first confirms the name
            // exists.
            var friendlist = _bindingFriendList.Find((a) =>
            {
                return a.CatalogName == catalogName;
            });
            return friendlist;
        }

        /// <summary>
        /// 判断是否已经在分组
        /// </summary>
        /// <param name="catalogName">分组名称</param>
        /// <returns>是否已经存在</returns>
        private bool CatalogExists(string catalogName)
        {
            // Uses the same exact name comparison as GetCatalogByName. GetListByUser and
            // RenameCatalog use it to decide whether a name is free or present.
            var result = _bindingFriendList.Exists((a) =>
            {
                return a.CatalogName == catalogName;
            });
            return result;
        }

        /// <summary>
        /// 获取分组集合
        /// </summary>
        /// <returns>分组集合</returns>
        private List<string> GetModelCatalogList()
        {
            // Returns a new list of names, so AddCatalog scans a snapshot instead of
            // _bindingFriendList itself. On failure the error is shown and an empty list comes
            // back, which lets AddCatalog go on to insert the catalog.
            try
            {
                List<string> clist = new List<string>();
                foreach (var x in _bindingFriendList)
                {
                    clist.Add(x.CatalogName);
                }
                return clist;
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendList.GetModelCatalogList():", ESBasic.Loggers.ErrorLevel.Standard);
                UiResources.ShowMessage("FriendList.GetModelCatalogList():" + ex.Message, "error");
                return new List<string>();
            }
        }

        /// <summary>
        /// 增加一个联系人（供主窗体调用）
        /// </summary>
        /// <param name="cydebexUser">联系人</param>
        /// <param name="Isflush">是否刷新</param>
        internal void AddUserToCatalog(MemberItem cydebexUser, bool Isflush = false)
        {
            // Adds the item only if its catalog exists and does not already contain the same ID.
            // Duplicates are checked within that one catalog, not across all of them.
            try
            {
                lock (lockerObj)
                {
                    // A null result means the user's catalog is missing from the tree, for example
                    // while the user is offline and no catalogs were added. The user is then
                    // silently not shown.
                    Collection<MemberItem> friendlist = GetListByUser(cydebexUser);
                    if (friendlist == null)
                    {
                        return;
                    }
                    // The ID check makes repeated add notifications harmless: a second call for
                    // the same ID returns without adding anything or refreshing.
                    foreach (var item in friendlist)
                    {
                        if (item.ID == cydebexUser.ID)
                        {
                            return;
                        }
                    }

                    friendlist.Add(cydebexUser);
                    // Recomputes the count label of the catalog the account assigns this ID to.
                    // For a user mapped to no catalog, that is the default catalog, the same one
                    // GetListByUser used.
                    RefreshUserCatalog(cydebexUser.ID);
                    // LoadFriends passes false to batch its adds, while AddUser passes true so a
                    // single new friend appears at once.
                    if (Isflush)
                    {
                        FlushFriendList();
                    }
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendList.NbdSRS5LSX():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage("FriendList.NbdSRS5LSX():" + ex.Message);
            }
        }

        /// <summary>
        /// 通过ID添加
        /// </summary>
        /// <param name="userID">用户ID</param>
        internal void AddFriendById(string userID)
        {
            // A null result from the directory is passed on, and AddUser ignores it.
            CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(userID);
            AddUser(cydebexUser);
        }

        /// <summary>
        /// 根据User对象添加对应联系人
        /// </summary>
        /// <param name="user"></param>
        private void AddUser(CydebexUser user)
        {
            // Holds the lock across the null check and the add. The nested lock inside
            // AddUserToCatalog is taken again by the same thread.
            lock (lockerObj)
            {
                if (user == null)
                    return;
                AddUserToCatalog(new MemberItem(user), true);
            }
        }

        /// <summary>
        /// 移除指定UserID的联系人
        /// </summary>
        /// <param name="userID">用户ID</param>
        internal void RemoveFriendById(string userID)
        {
            // Removes the first row with this ID, updates that catalog's count label and
            // refreshes. If no row has the ID, nothing changes and nothing is refreshed.
            try
            {
                lock (lockerObj)
                {
                    foreach (var item in _bindingFriendList)
                    {
                        foreach (var item2 in item.UserList)
                        {
                            // Rows whose ID does not match are skipped; the first match ends the
                            // whole search.
                            if (item2.ID != userID)
                                continue;
                            // Returns right after this removal, so neither loop moves on over the
                            // list that has just changed.
                            item.UserList.Remove(item2);

                            // UpdateCatalogCounts takes a list, so the single changed catalog is
                            // wrapped in one. For example, a catalog named 同事 with four users,
                            // after one is removed, is relabelled 同事(3).
                            List<CatalogItem> friendListModelList = new List<CatalogItem>();
                            friendListModelList.Add(item);

                            UpdateCatalogCounts(friendListModelList);
                            FlushFriendList();
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendList.SBnS1YM6m():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage("FriendList.SBnS1YM6m():" + ex.Message);
            }
        }

        /// <summary>
        /// 更新好友
        /// </summary>
        /// <param name="cydebexUser">cydebexUser对象</param>
        internal void OnUserChanged(IUnit cydebexUser)
        {
            // Same handling as a status change: the user's row is rebuilt from the new data.
            UpdateUser(cydebexUser);
        }

        internal void UpdateUser(IUnit unit)
        {
            // Replaces the matching row with a new MemberItem built from the fresh user object
            // rather than editing the old row, then refreshes the tree whether or not a row
            // matched.
            try
            {
                lock (lockerObj)
                {
                    Collection<MemberItem> list = null;
                    // unit must be a CydebexUser; any other IUnit throws here and the error is
                    // logged by the catch.
                    CydebexUser cydebexUser = (CydebexUser)unit;
                    // A user sits in at most one catalog after a normal load, so the search stops
                    // at the first catalog where a row matched.
                    foreach (CatalogItem item in _bindingFriendList)
                    {
                        for (int i = 0; i < item.UserList.Count; i++)
                        {
                            if (item.UserList[i].ID == unit.ID)
                            {
                                MemberItem newMember = new MemberItem(cydebexUser);
                                // For the signed-in account, the signature text is replaced with
                                // the online device types again, as LoadFriends does, so the
                                // user's own row keeps showing them after an update.
                                if (newMember.ID == AppServices.GetChatContext().AccountId())
                                    newMember.Signature = UiResources.GetOnlineDeviceTypes();
                                item.UserList[i] = newMember;
                                // Records the list in which the replacement happened; a non-null
                                // value is the signal to stop the outer loop.
                                list = item.UserList;
                                break;
                            }
                        }
                        if (list != null)
                            break;
                    }
                    // Refreshes with the default expand flag, so all catalogs are expanded again
                    // after any user update.
                    FlushFriendList();
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendList.Ncf4xhtQv8():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage("FriendList.Ncf4xhtQv8():" + ex.Message);
            }
        }

        /// <summary>
        /// 清除当前用户状态全部为离线
        /// </summary>
        internal void SetAllUsersOffline()
        {
            // Sets every row to OffLine on the existing items, leaving rows and catalogs in place
            // and their order unchanged.
            try
            {
                lock (lockerObj)
                {
                    foreach (CatalogItem item in _bindingFriendList)
                    {
                        for (int i = 0; i < item.UserList.Count; i++)
                        {
                            // Changes the items that are already bound rather than replacing them,
                            // so no catalog count changes.
                            item.UserList[i].UserStatus = UserStatus.OffLine;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendList.GetListByID():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage("FriendList.GetListByID():" + ex.Message);
            }
        }

        /// <summary>
        /// 联系人状态变更
        /// </summary>
        /// <param name="user">指定的联系人</param>
        internal void OnUserStatusChanged(IUnit user)
        {
            // Status changes rebuild the row through UpdateUser, which then re-sorts the catalogs
            // and rebinds.
            UpdateUser(user);
        }

        /// <summary>
        /// 获取列中包含联系人的联系人列表
        /// </summary>
        /// <param name="user">联系人</param>
        /// <returns>联系人信息</returns>
        private Collection<MemberItem> GetListByUser(IUser user)
        {
            // Any directory failure is logged and shown, and null is returned, which
            // AddUserToCatalog treats as "no catalog".
            try
            {
                // An ID with no assigned catalog is treated as belonging to 默认分组. For example, a
                // friend never moved by the user lands in the default catalog.
                string catalogName = AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetFriendCatalog(user.ID) ?? "默认分组";

                // Returns null when the catalog name has no CatalogItem in the tree, so the caller
                // adds nothing rather than creating catalogs on the fly.
                if (String.IsNullOrEmpty(catalogName) || !CatalogExists(catalogName))
                    return null;
                return GetCatalogByName(catalogName).UserList;
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendList.GetListByID():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 添加分组
        /// </summary>
        /// <param name="catalogName">分组名</param>
        /// <param name="newAdd">是否为新建的分组</param>
        /// <param name="isFilterAdd">是否通知被过滤</param>
        internal void AddCatalog(string catalogName, bool newAdd, bool isFilterAdd = false)
        {
            // Catalogs are added only while the signed-in user is not OffLine. Any failure is
            // logged and shown.
            try
            {
                if (AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus == UserStatus.OffLine)
                    return;
                // Duplicate names are refused. A user-created duplicate (newAdd true, isFilterAdd
                // false) shows a message, while duplicates during loading are dropped silently.
                var list = GetModelCatalogList();
                foreach (var item in list)
                {
                    if (item == catalogName)
                    {
                        if (newAdd && !isFilterAdd)
                            Notifier.ShowMessage(StringDecryptor.GetStringAt(11098));
                        return;
                    }
                }
                // A new catalog starts with an empty user list, and its label is the bare name,
                // because UpdateCatalogCounts adds a count only when the list is not empty.
                _bindingFriendList.Add(new CatalogItem()
                {
                    CatalogName = catalogName,
                    CatalogAndNumber = catalogName,
                    UserList = new Collection<MemberItem>()
                });
                // The sort runs on every insert, so selectComparison must be set first, as
                // LoadFriends does. The tree is not refreshed here.
                _bindingFriendList.Sort(selectComparison);
                // Only catalogs the user creates are sent to the session. Catalogs built while
                // loading already come from the account.
                if (newAdd)
                {
                    AppServices.GetChatContext().Session().AddFriendCatalog2(catalogName);
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendControl.MrpJbKNiu():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage("FriendControl.MrpJbKNiu():" + ex.Message);
            }
        }

        /// <summary>
        /// 删除分组，联系人移到默认分组
        /// </summary>
        /// <param name="catalogName">分组名</param>
        internal void RemoveCatalog(string catalogName)
        {
            // Moves the catalog's users to 默认分组 and then drops the catalog from the tree. Unlike
            // DeleteCatalogAsync, it does not tell the session about the deletion.
            try
            {
                CatalogItem friendList = GetCatalogByName(catalogName);
                if (friendList == null)
                    return;

                // The IDs are copied first because MoveUserToCatalog removes each user from this
                // very list; walking the live list while it shrinks would skip or break.
                var users = friendList.UserList;
                var userids = new List<string>();
                foreach (var item in users)
                {
                    userids.Add(item.ID);
                }
                foreach (var item in userids)
                {
                    // Each move refreshes the tree and updates both catalogs' counts. If 默认分组 is
                    // missing, MoveUserToCatalog does nothing and the users leave along with the
                    // catalog.
                    MoveUserToCatalog(item, friendList.CatalogName, "默认分组");
                }
                _bindingFriendList.Remove(friendList);
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendControl.KCRJPxnSLc():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage("FriendControl.KCRJPxnSLc():" + ex.Message);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        protected override void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            this.DataContext = null;
            this.Children.Add(new TreeView
            {
                Classes = "FriendList",
                Name = "treeView",
                PresenterFor = this,
                Size = SizeField.Fill,
                DisplayMemberPath = "CatalogAndNumber",
                ItemsMemberPath = "UserList",
                ItemTemplate = new FlatGroupItem
                {
                    Commands =
                    {
                        { "PointerPressed.Tunnel", this.OnCatalogItemPointerPressed }
                    },
                    ItemTemplate = new UserTreeViewItem
                    {
                        Commands =
                        {
                            { "PointerPressed.Tunnel", this.OnUserItemPointerPressed },
                            { "DoubleTapped.Tunnel", this.OnUserItemDoubleTapped }
                        }
                    }
                },
                Bindings =
                {
                    { StringDecryptor.GetStringAt(8232), StringDecryptor.GetStringAt(25766), null, BindingMode.OneWay }
                }
            });
            if (!DesignMode)
            {
                treeView = FindPresenterByName<TreeView>("treeView");
                catalogmenu = new ContextMenu()
                {
                    Items = new UIElement[]
                        {
                            new MenuItem()
                            {
                                Header="修改分组名",
                                Commands={ { "PointerPressed.Tunnel", this.OnRenameCatalogMenu } }
                            }
                            ,new MenuItem()
                            {
                                Header="创建分组",
                                Commands={ { "PointerPressed.Tunnel", this.OnAddCatalogMenu } }
                            }
                            ,new MenuItem()
                            {
                                Header="删除分组",
                                Commands={ { "PointerPressed.Tunnel", this.OnDeleteCatalogMenu } }
                            }
                        }
                };
                contentmenu = new ContextMenu()
                {
                    Items = new[]
                    {
                    new MenuItem()
                    {
                        Header="发送信息",
                        Commands={
                             { "PointerPressed.Tunnel", this.OnSendMessageMenu }
                        }
                    },
                    new  MenuItem()
                    {
                        Header="把TA移动至",
                        Commands={
                            { "PointerPressed.Tunnel", this.OnMoveFriendMenu }
                        }
                    },
                    new MenuItem()
                    {
                        Header="删除好友",
                        Commands = {
                            { "PointerPressed.Tunnel", this.OnDeleteFriendMenu }
                        }
                    },
                    new MenuItem()
                    {
                        Header="发送名片",
                        Commands = {
                            { "PointerPressed.Tunnel", this.OnSendCardMenu }
                        }
                    }
                    }
                };
            }
        }

        /// <summary>
        /// 没用
        /// </summary>
        /// <param name="sender"></param>
        private void OnUserItemDoubleClick(CPF.UIElement sender)
        {
        }

        /// <summary>
        /// 排序算法
        /// </summary>
        private int CompareCatalogs(CatalogItem modelx, CatalogItem modely)
        {
            // Orders catalogs with 默认分组 first, 群聊 last and the rest by CompareTo on their names.
            // For example, [群聊, B, 默认分组, A] sorts to [默认分组, A, B, 群聊].
            try
            {
                // The same instance compares equal. Two distinct items with one of the fixed names
                // cannot both exist, because AddCatalog rejects duplicate names.
                if (modelx == modely)
                {
                    return 0;
                }
                if (modelx.CatalogName == "默认分组")
                {
                    return -1;
                }
                if (modely.CatalogName == "默认分组")
                {
                    return 1;
                }
                if (modelx.CatalogName == "群聊")
                {
                    return 1;
                }
                if (modely.CatalogName == "群聊")
                {
                    return -1;
                }
                // string.CompareTo compares by the current culture, so the order of user-named
                // catalogs follows that culture's rules.
                return modelx.CatalogName.CompareTo(modely.CatalogName);
            }
            catch (Exception ex)
            {
                // A failure, such as a null name, is shown to the user and treated as "greater",
                // so the sort still finishes.
                AvatarCache.GetLogger().Log(ex, "FriendControl.CompareCydebexUser():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// 排序算法
        /// </summary>
        public int CompareUsers(MemberItem userx, MemberItem usery)
        {
            // Orders members with null first, then the signed-in account, then by status and name.
            // This comparer is built in LoadFriends but is not applied to the lists in this class.
            try
            {
                if (userx == usery)
                {
                    return 0;
                }
                if (userx == null)
                {
                    return -1;
                }
                if (usery == null)
                {
                    return 1;
                }
                // The signed-in account always sorts ahead of every other non-null member,
                // whatever its status.
                if (userx.ID == AppServices.GetChatContext().AccountId())
                {
                    return -1;
                }
                if (usery.ID == AppServices.GetChatContext().AccountId())
                {
                    return 1;
                }
                // When both are offline or both are not offline, the members are ordered by
                // DisplayName.
                if (userx.UserStatus == UserStatus.OffLine && usery.UserStatus == UserStatus.OffLine)
                {
                    return userx.DisplayName.CompareTo(usery.DisplayName);
                }
                if (!(userx.UserStatus == UserStatus.OffLine) && !(usery.UserStatus == UserStatus.OffLine))
                {
                    return userx.DisplayName.CompareTo(usery.DisplayName);
                }
                // Mixed statuses put the member who is not offline first. For example, an offline
                // Ann sorts after an online Zed.
                if (userx.UserStatus == UserStatus.OffLine)
                {
                    return 1;
                }
                return -1;
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendControl.CompareCydebexUser():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// 删除分组
        /// </summary>
        private async void DeleteCatalogAsync(CpfObject sender)
        {
            try
            {
                // Nothing happens while the user is offline or when the selected row is not a
                // catalog. The two fixed catalogs cannot be deleted.
                if (AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus == UserStatus.OffLine)
                    return;
                // The catalog is taken from the tree selection rather than from the menu sender.
                CatalogItem friendList = treeView.SelectedValue as CatalogItem;
                if (friendList == null)
                    return;
                string catalogName = friendList.CatalogName;
                if ("默认分组" == catalogName)
                {
                    Notifier.ShowMessage("无权删除" + catalogName);
                    return;
                }
                if (catalogName == "群聊")
                {
                    Notifier.ShowMessage("无权删除" + "群聊");
                    return;
                }
                // The catalog is removed only after the user confirms with Yes; any other answer
                // leaves it unchanged.
                var result = await Notifier.ConfirmAsync(
                    "确定删除分组[" + friendList.CatalogName + "]?");
                if (result == ConfirmResult.Yes)
                {
                    var users = friendList.UserList;
                    // The IDs are copied before moving, for the same reason as in RemoveCatalog:
                    // every move shrinks the list being walked.
                    var userids = new List<string>();
                    foreach (var item in users)
                    {
                        userids.Add(item.ID);
                    }
                    foreach (var item in userids)
                    {
                        MoveUserToCatalog(item, friendList.CatalogName, "默认分组");
                    }
                    // The catalog is removed locally first and then on the session. The tree is
                    // not refreshed again after this removal.
                    _bindingFriendList.Remove(friendList);
                    AppServices.GetChatContext().Session().RemoveFriendCatalog(friendList.CatalogName);
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "删除失败", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage("删除失败" + ex.Message);
            }
        }

        /// <summary>
        /// 创建新分组
        /// </summary>
        private async void AddCatalogAsync()
        {
            try
            {
                // Does nothing while the signed-in user is offline. Otherwise it opens an input
                // dialog centred on the root window.
                if (AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus == UserStatus.OffLine)
                    return;
                InputDialog friendCatalog = new InputDialog();
                // The dialog result is converted to a bool; only a true result creates the
                // catalog.
                if (Convert.ToBoolean(await ControlExtensions.ShowDialogCentered(friendCatalog, (Window)Root)))
                {
                    // newAdd is true, so a duplicate name shows a message, and a new name is sent
                    // to the session through AddFriendCatalog2.
                    AddCatalog(friendCatalog.EnteredText(), true, false);
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendControl.Add():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// 重命名分组名
        /// </summary>
        private async void RenameCatalogAsync(CpfObject sender)
        {
            try
            {
                // The two fixed catalogs are refused here. The input dialog is prefilled with the
                // current name, and a true result leads to RenameCatalog.
                if (AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus == UserStatus.OffLine)
                    return;
                CatalogItem friendList = treeView.SelectedValue as CatalogItem;
                if (friendList == null)
                    return;
                string catalogName = friendList.CatalogName;
                if (catalogName == "群聊" || catalogName == "默认分组")
                {
                    Notifier.ShowMessage(StringDecryptor.GetStringAt(37576));
                    return;
                }
                InputDialog renameCatalog = new InputDialog(catalogName);
                if (Convert.ToBoolean(await ControlExtensions.ShowDialogCentered(renameCatalog, (Window)Root)))
                {
                    // RenameCatalog applies its own checks: an empty or already used new name is
                    // ignored without a message.
                    RenameCatalog(catalogName, renameCatalog.EnteredText());
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendControl.Rename():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// 修改分组名
        /// </summary>
        /// <param name="oldName">原分组名</param>
        /// <param name="newName">新分组名</param>
        public void RenameCatalog(string oldName, string newName)
        {
            try
            {
                // Renames the local catalog, relabels it with its count, re-sorts, tells the
                // session and refreshes with every catalog expanded.
                if (AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus == UserStatus.OffLine)
                    return;
                // Only 群聊 is refused at this level. RenameCatalogAsync also refuses 默认分组 before
                // calling here.
                if (oldName == "群聊")
                {
                    Notifier.ShowMessage(StringDecryptor.GetStringAt(37576));
                    return;
                }
                // Renaming to the same name counts as "exists" and is ignored. For example,
                // renaming 同事 to 同事 returns with no message and no session call.
                if (String.IsNullOrEmpty(newName) || CatalogExists(newName))
                    return;
                CatalogItem catalog = GetCatalogByName(oldName);
                if (catalog != null)
                {
                    // For example, 同事 with two users renamed to 同学 is relabelled 同学(2) and sorted
                    // into its new alphabetical position.
                    catalog.CatalogName = newName;
                    List<CatalogItem> catalogs = new List<CatalogItem> { catalog };
                    UpdateCatalogCounts(catalogs);
                }
                _bindingFriendList.Sort(selectComparison);
                // The session is told about the rename even when no local catalog had the old
                // name.
                AppServices.GetChatContext().Session().ChangeFriendCatalogName2(oldName, newName, false);
                FlushFriendList(true);
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(37604), ESBasic.Loggers.ErrorLevel.Standard);
                UiResources.ShowMessage(ex.Message, "error");
            }
        }

        /// <summary>
        /// 把联系人移动到另一个分组
        /// </summary>
        /// <param name="userID">联系人ID</param>
        /// <param name="fromCatalog">原分组</param>
        /// <param name="toCatalog">目标分组</param>
        public void MoveUserToCatalog(string userID, string fromCatalog, string toCatalog)
        {
            try
            {
                // Moves a row only when the source catalog, the target catalog and the user in the
                // source all exist; otherwise it does nothing, without any message.
                lock (lockerObj)
                {
                    CatalogItem source = GetCatalogByName(fromCatalog);
                    // The null-conditional operator leaves user null when the source catalog is
                    // missing, instead of throwing.
                    MemberItem user = source?.UserList.Find(a => a.ID == userID);
                    CatalogItem target = GetCatalogByName(toCatalog);
                    if (source != null && target != null && user != null)
                    {
                        // Remove then Add appends the user to the end of the target list. Member
                        // rows are not re-sorted afterwards.
                        source.UserList.Remove(user);
                        target.UserList.Add(user);
                        List<CatalogItem> catalogs = new List<CatalogItem> { source, target };
                        UpdateCatalogCounts(catalogs);
                        // The refresh passes false, so catalogs the user has collapsed stay
                        // collapsed after a move.
                        FlushFriendList(false);
                    }
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(37680), ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// 删除选中的联系人
        /// </summary>
        private void DeleteSelectedFriend(CpfObject sender)
        {
            // Anything other than a member row, such as a catalog row, gives null, and
            // DeleteFriendAsync ignores null.
            MemberItem selected = treeView.SelectedValue as MemberItem;
            DeleteFriendAsync(selected);
        }

        /// <summary>
        /// 删除联系人
        /// </summary>
        internal async void DeleteFriendAsync(MemberItem cydebexUser)
        {
            // A null item, the offline state or the user's own ID each end the call before any
            // prompt.
            if (cydebexUser == null)
                return;
            try
            {
                if (AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus == UserStatus.OffLine)
                    return;
                if (cydebexUser.ID == AppServices.GetChatContext().RapidEngine().CurrentUserID)
                    return;
                // The confirmation text is built from a format string with the friend's Name and
                // ID as its two arguments.
                var result = await Notifier.ConfirmAsync(
                    string.Format(StringDecryptor.GetStringAt(52158), cydebexUser.Name, cydebexUser.ID));
                AvatarCache.GetLogger().LogWithTime(result.ToString());
                if (result == ConfirmResult.Yes)
                {
                    // After Yes, the friend is removed on the session, the row is removed from
                    // this tree, and the friend's chat is hidden in the main window.
                    AppServices.GetChatContext().Session().RemoveFriend2(cydebexUser.ID);
                    RemoveFriendById(cydebexUser.ID);
                    LoginWindow.mainWin.HideClosedChat(cydebexUser.ID, true);
                    CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetUser(cydebexUser.ID);
                    if (user is not null)
                    {
                        // The directory entry, if present, loses its comment name, so views that
                        // show it fall back to the user's own name.
                        user.CommentName = "";
                    }
                    // The message history and startup settings views are refreshed only when the
                    // main window has them.
                    if (LoginWindow.mainWin.GetMessageHistory() is not null)
                    {
                        LoginWindow.mainWin.GetMessageHistory().RefreshUserItem(cydebexUser);
                    }
                    if (LoginWindow.mainWin.StartupSettings is not null)
                    {
                        LoginWindow.mainWin.StartupSettings.RefreshUser(cydebexUser);
                    }
                    // The friend's ID is also removed from the main window's selected-user and
                    // pending-file collections.
                    LoginWindow.mainWin.GetSelectedUserIds().Remove(cydebexUser.ID);
                    LoginWindow.mainWin.GetPendingFilePaths().Remove(cydebexUser.ID);
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendControl.MenuItemDelete_MouseDown():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// 发送名片
        /// </summary>
        private void SendCard(CpfObject sender)
        {
            try
            {
                // The selected row's ID opens a ForwardMsg dialog with true as its second
                // argument; any exception is logged and shown.
                MemberItem selected = treeView.SelectedValue as MemberItem;

                ForwardMsg msg = new ForwardMsg(selected.ID, true, null);

                msg.ShowDialog(null);
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendControl.MenuItemPin_PointerPressed():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// 移动联系人到其他分组
        /// </summary>
        private async void MoveFriendAsync(CpfObject sender)
        {
            try
            {
                // Nothing happens for a non-member selection or for the user's own row.
                MemberItem selected = treeView.SelectedValue as MemberItem;
                if (selected == null || selected.ID == AppServices.GetChatContext().AccountId())
                    return;
                CydebexUser currentUser = AppServices.GetChatContext().GetTalkDirectory().GetSelf();
                // As in GetListByUser, an unassigned friend is treated as being in 默认分组. That name
                // is the picker's starting value and the source of the move.
                string oldCatalog = currentUser.GetFriendCatalog(selected.ID) ?? "默认分组";
                ItemPickerDialog picker = new ItemPickerDialog(oldCatalog, currentUser.GetFriendCatalogList());
                // The picker lists the account's catalog names. Only a true dialog result moves
                // the friend.
                if (Convert.ToBoolean(await ControlExtensions.ShowDialogCentered(picker, (Window)Root)))
                {
                    // The session is told first, then the tree is updated. If the local move finds
                    // no matching catalogs, only the session changes.
                    AppServices.GetChatContext().Session().MoveFriend2(selected.ID, oldCatalog, picker.GetSelectedValue());
                    MoveUserToCatalog(selected.ID, oldCatalog, picker.GetSelectedValue());
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(52280), ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// 菜单 发送信息
        /// </summary>
        private void SendMessage(CpfObject sender)
        {
            try
            {
                // Builds a chat summary for the selected friend, fills its preview from the first
                // record of the fetched chat page, and opens that chat in the main window.
                MemberItem selected = treeView.SelectedValue as MemberItem;
                if (selected == null)
                    return;
                ChatInfoPanel chatInfo = new ChatInfoPanel();
                ChatSummary model = chatInfo.ToListItem(selected);
                //获取最后一条记录
                ChatRecordPage chatRecord = chatInfo.GetChatRecordPage2(selected);
                // Content[0] is taken as the latest record. Type 0 shows its text, type 1 shows
                // [文件] and type 2 shows [图片]; any other type leaves LastWords as built.
                if (chatRecord != null && chatRecord.Content.Count > 0)
                {
                    ChatMessageRecord lastItem = chatRecord.Content[0];
                    if (lastItem.ChatMessageType == 0)
                    {
                        model.LastWords = lastItem.ContentString;
                    }
                    if (lastItem.ChatMessageType == 1)
                    {
                        model.LastWords = "[文件]";
                    }
                    if (lastItem.ChatMessageType == 2)
                    {
                        model.LastWords = "[图片]";
                    }
                }
                // A chat with no recorded time gets the current local time in the yyyy/MM/dd
                // HH:mm:ss pattern, for example 2024/03/05 14:07:09.
                if (string.IsNullOrEmpty(model.SpeakTime))
                    model.SpeakTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                LoginWindow.mainWin.OpenUserChat(model, true);
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "FriendControl.MenuItemMsg_PointerPressed():", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// 从分组中移除联系人
        /// </summary>
        internal void RemoveUserFromCatalogs(string userID)
        {
            try
            {
                // Removes the first row with this ID from whichever catalog holds it, then
                // refreshes. If the ID is in no catalog, nothing happens.
                foreach (CatalogItem item in _bindingFriendList)
                {
                    Collection<MemberItem> users = item.UserList;
                    var user = users.Find(a => a.ID == userID);
                    if (user != null)
                    {
                        users.Remove(user);
                        FlushFriendList();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "LoadTreeViewItemContext:", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage("LoadTreeViewItemContext:" + ex.Message);
            }
        }

        /// <summary>
        /// 更新分组显示的人数
        /// </summary>
        /// <param name="friendListModels">需要更新的分组集合</param>
        internal void UpdateCatalogCounts(List<CatalogItem> friendListModels)
        {
            // Builds each catalog's label from its name and member count. Null entries are
            // skipped, which covers RefreshUserCatalog when the catalog is not found.
            foreach (var item in friendListModels)
            {
                if (item == null)
                    continue;
                string userNumberStr = string.Empty;
                // Empty catalogs show just the name. For example, 同事 with 3 users becomes 同事(3),
                // and with 0 users stays 同事.
                if (item.UserList.Count > 0)
                {
                    userNumberStr = $"({item.UserList.Count})";
                }
                item.CatalogAndNumber = item.CatalogName + userNumberStr;
            }
        }

        /// <summary>
        /// 更新联系人所在分组的人数
        /// </summary>
        /// <param name="userID"></param>
        internal void RefreshUserCatalog(string userID)
        {
            // Resolves the catalog the account assigns this user to, using 默认分组 when none is
            // assigned, and relabels only that catalog.
            String catalogName = AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetFriendCatalog(userID) ?? "默认分组";
            // Find returns null when no catalog has that name; UpdateCatalogCounts then skips the
            // null entry.
            var temp = _bindingFriendList.Find(a => { return a.CatalogName == catalogName; });
            List<CatalogItem> tempList = new List<CatalogItem> { temp };
            UpdateCatalogCounts(tempList);
        }

        /// <summary>
        /// 联系人是否可查看
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        internal bool CanViewUser(string userID)
        {
            // Returns true when friendship checks are switched off, when the ID is a friend, or
            // when it is the user's own ID.
            var ifFriend = AppServices.GetChatContext().GetTalkDirectory().GetSelf().IsFriend(userID);
            if (AppServices.IgnoreFriendship || ifFriend || userID == AppServices.GetChatContext().AccountId())
            {
                return true;
            }
            else
            {
                // For anyone else, it starts FriendChatLauncher.StartChat for that user with the
                // owner window and returns false.
                FriendChatLauncher.StartChat(OwnerWindow, AppServices.GetChatContext(), userID);
                return false;
            }
        }

        /// <summary>
        /// 获取所有好友列表
        /// </summary>
        /// <returns>联系人列表</returns>
        internal List<CydebexUser> GetAllUsers()
        {
            // When friendship checks are switched off, every user in the directory is returned;
            // otherwise users come from the session.
            if (AppServices.IgnoreFriendship)
                return AppServices.GetChatContext().GetTalkDirectory().GetAllUsers();
            // The first page of 10 is fetched only to learn the total. For example, a total of 37
            // triggers a second call with page size 37, which returns all of them at once.
            var friendUserPage = AppServices.GetChatContext().Session().GetUserPage("", 0, 10);
            var list = friendUserPage.UserList;
            if (friendUserPage.TotalEntityCount > 10)
            {
                var friendUserPage1 = AppServices.GetChatContext().Session().GetUserPage("", 0, friendUserPage.TotalEntityCount);
                list = friendUserPage1.UserList;
            }
            return list;
        }

        /// <summary>
        /// 按条件删选联系人列表
        /// </summary>
        /// <param name="queryCondition"></param>
        /// <returns></returns>
        internal List<CydebexUser> SearchUsers(string queryCondition)
        {
            // Starts with an empty list, so an exception still returns a usable empty result to
            // the caller.
            List<CydebexUser> users = new List<CydebexUser>();
            try
            {
                if (AppServices.IgnoreFriendship)
                {
                    var list = AppServices.GetChatContext().GetTalkDirectory().GetAllUsers();
                    foreach (var item in list)
                    {
                        // string.Contains is case-sensitive and ordinal. An empty query matches
                        // every user, while a null query throws and is caught below.
                        if (item.ID.Contains(queryCondition)||item.DisplayName.Contains(queryCondition)||item.Name.Contains(queryCondition))
                        {
                            users.Add(item);
                        }
                    }
                }
                else
                {
                    // Filtering is done by the session, using the same two-step paging as
                    // GetAllUsers, with the query passed to both calls.
                    var friendUserPage = AppServices.GetChatContext().Session().GetUserPage(queryCondition, 0, 10);
                    users = friendUserPage.UserList;
                    if (friendUserPage.TotalEntityCount > 10)
                    {
                        var friendUserPage1 = AppServices.GetChatContext().Session().GetUserPage(queryCondition, 0, friendUserPage.TotalEntityCount);
                        users = friendUserPage1.UserList;
                    }
                }
                return users;
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "LoadTreeViewItemContext:", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage("LoadTreeViewItemContext:" + ex.Message);
                return users;
            }
        }

        /// <summary>
        /// 获取所有的群信息
        /// </summary>
        /// <returns></returns>
        internal List<CydebexGroup> GetAllGroups()
        {
            // Returns the directory's groups when friendship checks are switched off. Otherwise it
            // uses session paging, refetching with the full total when there are more than 10
            // groups.
            if (AppServices.IgnoreFriendship)
                return AppServices.GetChatContext().GetTalkDirectory().GetAllGroups();
            var groupPage = AppServices.GetChatContext().Session().GetGroupPage("", 0, 10);
            var list = groupPage.GroupList;
            if (groupPage.TotalEntityCount > 10)
            {
                var groupPage1 = AppServices.GetChatContext().Session().GetGroupPage("", 0, groupPage.TotalEntityCount);
                list = groupPage1.GroupList;
            }
            return list;
        }

        /// <summary>
        /// 根据关键字模糊搜索群聊列表
        /// </summary>
        /// <param name="queryCondition"></param>
        /// <returns></returns>
        internal List<CydebexGroup> SearchGroups(string queryCondition)
        {
            List<CydebexGroup> groups = new List<CydebexGroup>();
            try
            {
                // Fetches all groups unfiltered, with the same two-step paging, and filters them
                // locally whatever IgnoreFriendship is set to.
                var groupPage = AppServices.GetChatContext().Session().GetGroupPage("", 0, 10);
                var list = groupPage.GroupList;
                if (groupPage.TotalEntityCount > 10)
                {
                    var groupPage1 = AppServices.GetChatContext().Session().GetGroupPage("", 0, groupPage.TotalEntityCount);
                    list = groupPage1.GroupList;
                }
                foreach (var item in list)
                {
                    // A group matches when the query occurs in its ID or display name, or in its
                    // creator's ID, display name or name.
                    var info = AppServices.GetChatContext().GetTalkDirectory().FindUnit(item.CreatorID);
                    if (item.ID.Contains(queryCondition) || item.DisplayName.Contains(queryCondition) || info.ID.Contains(queryCondition) || info.DisplayName.Contains(queryCondition)|| info.Name.Contains(queryCondition))
                    {
                        groups.Add(item);
                    }
                }
                return groups;
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "LoadTreeViewItemContext:", ESBasic.Loggers.ErrorLevel.Standard);
                Notifier.ShowMessage("LoadTreeViewItemContext:" + ex.Message);
                return groups;
            }
        }

        /// <summary>
        /// 联系人项鼠标按下
        /// </summary>
        private void OnUserItemPointerPressed(CpfObject sender, object e)
        {
            // A right-click opens the contact menu for any row except the user's own. A left-click
            // focuses this control and shows that user's messages in the owner window.
            MouseButtonEventArgs pbea = e as MouseButtonEventArgs;
            if (pbea.MouseButton == MouseButton.Right)
            {
                // Both button branches mark the event handled, so the press is not passed on to
                // other handlers.
                pbea.Handled = true;
                MemberItem model = sender.DataContext as MemberItem;
                if (model == null)
                {
                    return;
                }
                if (model.ID == AppServices.GetChatContext().AccountId())
                {
                    return;
                }
                contentmenu.PlacementTarget = (UIElement)sender;
                contentmenu.IsOpen = true;
            }
            else if (pbea.MouseButton == MouseButton.Left)
            {
                pbea.Handled = true;
                MemberItem friend = sender.DataContext as MemberItem;

                this.Focus();

                OwnerWindow.ShowUserMessage(friend);
            }
        }

        /// <summary>
        /// 双击联系人项
        /// </summary>
        private void OnUserItemDoubleTapped(CpfObject sender, object e)
        {
            OnUserItemDoubleClick((UIElement)sender);
        }

        /// <summary>
        /// 分组项鼠标按下
        /// </summary>
        private void OnCatalogItemPointerPressed(CpfObject sender, object e)
        {
            // Only a right-click reacts, opening the catalog menu at the pressed row. The event is
            // not marked handled, so other handlers still see the press.
            MouseButtonEventArgs pbea = e as MouseButtonEventArgs;
            if (pbea.MouseButton == MouseButton.Right)
            {
                catalogmenu.PlacementTarget = (UIElement)sender;
                catalogmenu.IsOpen = true;
            }
        }

        /// <summary>
        /// These adapters connect the menu items built in InitializeComponent to the actions above;
        /// the event arguments are ignored. The async void actions catch their own errors, so
        /// nothing escapes to the menu.
        /// </summary>
        private void OnRenameCatalogMenu(CpfObject sender, object e) => RenameCatalogAsync(sender);
        private void OnAddCatalogMenu(CpfObject sender, object e) => AddCatalogAsync();
        private void OnDeleteCatalogMenu(CpfObject sender, object e) => DeleteCatalogAsync(sender);
        private void OnSendMessageMenu(CpfObject sender, object e) => SendMessage(sender);
        private void OnMoveFriendMenu(CpfObject sender, object e) => MoveFriendAsync(sender);
        private void OnDeleteFriendMenu(CpfObject sender, object e) => DeleteSelectedFriend(sender);
        private void OnSendCardMenu(CpfObject sender, object e) => SendCard(sender);
    }
}
