/*
 * Keeps the user's chat groups in named catalogues and shows them as a two-level tree: catalogue
 * nodes with their groups beneath. LoadGroups fills the catalogues from the chat directory and
 * then rebuilds the tree. AddGroup, RemoveGroup, UpdateGroup, UpdateComment, RemoveGroupById and
 * RenameGroup then edit the same catalogue lists, and some of them rebuild the tree afterwards.
 * Every group is filed under the single catalogue "CompanyColleagues". Double-clicking a group
 * node opens its info through the mainWindow field, which must be set before that happens.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;
using ESFramework.Boost;
using EvteMex;
using EvteMex.Flat.Linux.Controls;
using EvteMex.Flat.Linux.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using TalkBase;
using App.Tree;
using Assets;
using ChatRegistry;
using Client2;
using GroupListModels;
using GroupModels;
using Imaging;
using Login;
using Resources;
using TextUtilities;
using TreeViewItems2;
using Utilities;

namespace GroupTree
{
    class GroupTreeControl : Control
    {
        /// <summary>
        /// Catalogues keyed by catalogue name; each value's GroupList holds the groups shown under
        /// that node.
        /// </summary>
        ObjectManager<string, GroupModel> groupCatalogueManager;
        /// <summary>
        /// Taken by AddGroup, RemoveGroup, UpdateGroup and UpdateComment around their edits to the
        /// catalogue lists.
        /// </summary>
        private object lockObj;
        internal TreeView groupTree;
        /// <summary>
        /// Set the first time InitializeComponent runs, so a second call does not add a second
        /// tree.
        /// </summary>
        private volatile bool isInit;
        public MainWindow mainWindow;

        public GroupTreeControl()
        {
            this.groupCatalogueManager = new ObjectManager<string, GroupModel>();
            this.lockObj = new object();
            this.isInit = false;
            this.InitializeComponent();
        }

        public void LoadGroups()
        {
            try
            {
                foreach (CydebexGroup group in AppServices.GetChatContext().GetTalkDirectory().GetAllGroups())
                {
                    this.AddGroup(group);
                }

                // The catalogue is created here even when the directory returned no groups, so the
                // tree still shows an empty "CompanyColleagues" node.
                GroupModel model=this.groupCatalogueManager.Get("CompanyColleagues");
                if(model==null)
                {
                    GroupModel temp = new GroupModel();
                    temp.CatalogName = "CompanyColleagues";
                    temp.GroupList = new Collection<EvteMex.CydebexGroup>();
                    this.groupCatalogueManager.Add("CompanyColleagues", temp);
                }
                // AddGroup does not rebuild the tree, so it is rebuilt once here after the whole
                // loop.
                this.TestAndShowGroupList();
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "TalkGroupControl.LoadGroups", ErrorLevel.Standard);
                UiResources.ShowMessage("TalkGroupControl.LoadGroups" + ex.Message, StringDecryptor.GetStringAt(1522));
            }
        }

        /// <summary>
        /// Rebuilds the tree from scratch. It copies the current catalogues into a new collection,
        /// gives that to the tree as its items, and then expands the first node.
        /// </summary>
        private void TestAndShowGroupList()
        {
            Collection<GroupModel> groupListCatalogueList = new Collection<GroupModel>();
            groupListCatalogueList.AddRange(this.groupCatalogueManager.GetAll());

            var dataSource = new GroupListModel();
            dataSource.GroupListModelList = groupListCatalogueList;

            this.groupTree.Items = groupListCatalogueList;

            ControlExtensions.ExpandFirstItem(this.groupTree);
        }

        /// <summary>
        /// Files a group under its catalogue, creating the catalogue if it is missing. A unit that
        /// is not a CydebexGroup is ignored. When isJustJoin is true, the current user is added to
        /// the group's members if not already listed. The tree is not rebuilt here.
        /// </summary>
        public void AddGroup(IUnit unit,bool isJustJoin=false)
        {
            try
            {
                CydebexGroup group = unit as CydebexGroup;
                if (group == null)
                {
                    return;
                }

                //加入该单位
                if(isJustJoin)
                {
                    if(!group.MemberList.Contains(AppServices.GetRapidPassiveEngine().CurrentUserID))
                    {
                        group.AddMember(AppServices.GetRapidPassiveEngine().CurrentUserID);
                    }
                }

                //不允许重复
                foreach(GroupModel groupListModel in this.groupCatalogueManager.GetAll())
                {
                    for (int i = 0; i < groupListModel.GroupList.Count; i++)
                    {
                        if(groupListModel.GroupList[i].ID==unit.ID)
                        {
                            return;
                        }
                    }
                }
               

                lock (this.lockObj)
                {
                    string catalog = this.GetGroupCatalogue(group);
                    if(!this.groupCatalogueManager.Contains(catalog))
                    {
                        this.AddGroupCataLogue(catalog);
                    }
                    this.groupCatalogueManager.Get(catalog).GroupList.Add(group);
                }
            }
            catch(Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "TalkGroupControl.AddGroup", ErrorLevel.Standard);
                UiResources.ShowMessage("TalkGroupControl.AddGroup" + ex.Message, StringDecryptor.GetStringAt(1522));
            }
        }

        /// <summary>
        /// Does nothing if the catalogue name is already a key, so calling it twice is harmless.
        /// </summary>
        private void AddGroupCataLogue(string catalog)
        {
            if (this.groupCatalogueManager.Contains(catalog))
            {
                return;
            }

            this.groupCatalogueManager.Add(catalog, new GroupModel() { CatalogName = catalog, GroupList = new Collection<CydebexGroup>() });
        }

        /// <summary>
        /// Removes only the first group whose ID matches and then stops. The tree is not rebuilt.
        /// </summary>
        internal void RemoveGroup(string id)
        {
            try
            {
                lock (this.lockObj)
                {
                    foreach (GroupModel groupListModel in this.groupCatalogueManager.GetAll())
                    {
                        for (int i = 0; i < groupListModel.GroupList.Count; i++)
                        {
                            if(groupListModel.GroupList[i].ID==id)
                            {
                                groupListModel.GroupList.RemoveAt(i);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "TalkGroupControl.RemoveGroup", ErrorLevel.Standard);
                UiResources.ShowMessage("TalkGroupControl.RemoveGroup" + ex.Message, StringDecryptor.GetStringAt(1522));
            }
        }

        /// <summary>
        /// The stored group is found by ID and then replaced by reference through IndexOf, so the
        /// new object takes the old one's place in its list. If the unit is not a CydebexGroup, or
        /// no stored group has its ID, nothing changes.
        /// </summary>
        public void UpdateGroup(IUnit unit)
        {
            lock (this.lockObj)
            {
                CydebexGroup newGroup = unit as CydebexGroup;
                CydebexGroup oldGroup = this.GetGroup(unit.ID);
                if (newGroup == null || oldGroup == null)
                {
                    return;
                }
                else
                {
                    // Puts the new group object in place of the stored one in its catalogue, then
                    // rebuilds the tree.
                    foreach (GroupModel catalog in this.groupCatalogueManager.GetAll())
                    {
                        int index = catalog.GroupList.IndexOf(oldGroup);
                        if (index >= 0)
                        {
                            catalog.GroupList[index] = newGroup;
                        }
                    }
                    this.TestAndShowGroupList();
                }
            }
        }

        /// <summary>
        /// Whatever the group, the result is "CompanyColleagues", so every group ends up in one
        /// catalogue.
        /// </summary>
        private string GetGroupCatalogue(CydebexGroup group)
        {
            return "CompanyColleagues";
        }

        /// <summary>
        /// Copies the unit's CommentName onto the stored group with the same ID. The tree is not
        /// rebuilt, and an unknown ID is ignored.
        /// </summary>
        public void UpdateComment(IUnit unit)
        {
            lock (this.lockObj)
            {
                CydebexGroup group = this.GetGroup(unit.ID);
                if (group == null)
                {
                    return;
                }
                else
                {
                    group.CommentName = unit.CommentName;
                }
            }
        }

        /// <summary>
        /// Scans every catalogue in order and returns the first group with a matching ID. Returns
        /// null when there is no match, and also after logging and showing any exception.
        /// </summary>
        private CydebexGroup GetGroup(string id)
        {
            try
            {
                foreach (GroupModel catalog in this.groupCatalogueManager.GetAll())
                {
                    foreach (CydebexGroup group in catalog.GroupList)
                    {
                        if (group.ID == id)
                        {
                            return group;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "TalkGroupControl.GetGroup", ErrorLevel.Standard);
                UiResources.ShowMessage("TalkGroupControl.GetGroup" + ex.Message, StringDecryptor.GetStringAt(1522));
                return null;
            }
        }

        /// <summary>
        /// Each catalogue node shows CatalogName and takes its children from GroupList. The leaf
        /// template routes a double-click to onlineTreeView_NodeMouseDoubleClick.
        /// </summary>
        protected override void InitializeComponent()
        {
            if(isInit)
            {
                return;
            }

            isInit = true;
            this.DataContext = null;
            
            this.Children.Add(new CPF.Controls.Panel()
            {
                Size=SizeField.Fill,
                Children=
                {
                    new CPF.Controls.TreeView()
                    {
                        Name = "onlineTreeView",
                        PresenterFor=this,
                        Size=SizeField.Fill,
                        
                        DisplayMemberPath="CatalogName",
                        ItemsMemberPath="GroupList",
                        
                        ItemTemplate= new ExpandableTreeItem()
                        {
                            ItemTemplate = new EntryTreeItem()
                            {
                                Commands={
                                    { "DoubleClick",new Action<CPF.CpfObject,Object> ((o,e) => onlineTreeView_NodeMouseDoubleClick((CPF.UIElement)o)) }
                                }
                            }
                        }
                    }.Bind(CPF.Controls.ItemsControl.ItemsProperty, "GroupCatalogueList"),
                },
            }
            );

            if (!DesignMode)
            {
                this.groupTree = this.FindPresenterByName<CPF.Controls.TreeView>("onlineTreeView");
            }
        }

        private void onlineTreeView_NodeMouseDoubleClick(CPF.UIElement sender)
        {
            // If the clicked node's data is not an CydebexGroup, group is null and is passed on as
            // such.
            CydebexGroup group = sender.DataContext as CydebexGroup;
            // mainWindow is public and is not set in this class; it must be assigned before any
            // node can be double-clicked.
            this.Focus();
            mainWindow.ShowGroupInfo(group);
        }
        
        /// <summary>
        /// Removes the group with this ID from every catalogue and rebuilds the tree after each
        /// removal. It then drops the group's chat entry from the message history and hides its
        /// chat. Those last two steps run even when no catalogue held the ID.
        /// </summary>
        internal void RemoveGroupById(string systemMessageBody)
        {
            try
            {
                List<GroupModel> groupListCatalogueList = this.groupCatalogueManager.GetAll();
                foreach (GroupModel searchCatalog in groupListCatalogueList)
                {
                    CydebexGroup groupToSearch = searchCatalog.GroupList.Find(schRes => schRes.ID == systemMessageBody);
                    if (groupToSearch != null)
                    {
                        searchCatalog.GroupList.Remove(groupToSearch);
                        this.TestAndShowGroupList();
                    }
                }
                this.mainWindow.GetMessageHistory().RemoveChatItem(systemMessageBody);
                this.mainWindow.HideClosedChat(systemMessageBody, false);
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "TalkGroupControl.HandleRemoteRemove", ErrorLevel.Standard);
                UiResources.ShowMessage(ex.Message, StringDecryptor.GetStringAt(1522));
            }
        }

        internal void RenameGroup(CydebexGroup addGroup)
        {
            try
            {
                Collection<GroupModel> groupListCatalogueList = new Collection<GroupModel>();
                groupListCatalogueList.AddRange(this.groupCatalogueManager.GetAll());
                foreach (GroupModel searchCatalog in groupListCatalogueList)
                {
                    // Find returns only the first match in each catalogue, so at most one entry
                    // per catalogue is replaced.
                    CydebexGroup groupToSearch = searchCatalog.GroupList.Find(schRes => schRes.ID == addGroup.ID);
                    if (groupToSearch != null)
                    {
                        // The entry is removed and the new object appended, not swapped in place,
                        // so a renamed group moves to the end of its catalogue list.
                        searchCatalog.GroupList.Remove(groupToSearch);
                        searchCatalog.GroupList.Add(addGroup);
                    }
                }
                this.TestAndShowGroupList();

                LoginWindow.mainWin.GetMessageHistory().RefreshUserItem(addGroup);

                // The open chat box is updated only when the group is the one held in
                // PendingMessage; FindGroupBox is assumed to return a box in that case.
                bool isCurrentGroup = LoginWindow.mainWin.PendingMessage == addGroup.ID;
                if (isCurrentGroup)
                {
                    FlatChatGroupBox tmpGroupChat = ChatSessionCache.FindGroupBox(addGroup.ID);
                    tmpGroupChat.nameBlock.Text = addGroup.Name;
                    
                    // The name block is resized to the measured width of the new name at 18
                    // points, so a longer or shorter name keeps a matching width.
                    tmpGroupChat.nameBlock.Width = TextMeasurer.MeasureText(addGroup.Name, new Font("微软雅黑", 18f, FontStyles.Regular), 0).Width;
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "TalkGroupControl.HandleRemoteAdd", ErrorLevel.Standard);
                UiResources.ShowMessage("TalkGroupControl.HandleRemoteAdd" + ex.Message, StringDecryptor.GetStringAt(1522));
            }
        }
    }
}
