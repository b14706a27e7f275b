/*
 * Shows organizations, and optionally their member users, as a CPF tree, and lets a right-click
 * menu add, rename and delete sub-organizations. LoadOrganizations reads the directory's
 * organizations, groups them by level, sorts each level by the number in its ID, then recursively
 * hangs child organization nodes under a start node and, on request, appends user nodes under
 * their organizations. Two ObjectManager lookups mirror the tree so later updates can find nodes
 * without walking it: orgNodes maps organization ID to node, and usersByOrg maps organization ID
 * to its user nodes. Several incremental update methods hold locker while they edit the tree and
 * these lookups. Left clicks raise the nodeSelected handlers, and right clicks open the menu only
 * while contextMenuEnabled is set.
 */
namespace OrgTree {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using CPF;
    using CPF.Controls;
    using CPF.Input;

    using static Resources.StringDecryptor;
    using static Assets.AvatarCache;
    using static Utilities.UiResources;
    using static Client2.AppServices;
    using Imaging;
    using TalkBase;
    using EvteMex;
    using ESBasic.Loggers;
    using ESBasic.ObjectManagement.Managers;
    using App.Organizations;
    using App.OrganizationModels;
    using Contacts;
    using App.Chat.Contacts;
    using InputDialogs;

    internal class OrgTreeControl : Control
    {
        /// <summary>
        /// Holds OrganizationList, which becomes the DataContext once LoadOrganizations has filled
        /// it.
        /// </summary>
        private OrgTreeViewModel viewModel; 

        /// <summary>
        /// Maps an organization ID to the user nodes placed under it, so user nodes can be found
        /// and removed without searching the tree.
        /// </summary>
        private ObjectManager<string, List<ContactModel>> usersByOrg = new ObjectManager<string, List<ContactModel>>();

        /// <summary>
        /// Maps an organization ID to its tree node. AddUserToTree, AddOrganizationNode and
        /// RemoveNode look up parents here.
        /// </summary>
        private ObjectManager<string, ContactModel> orgNodes = new ObjectManager<string, ContactModel>();

        /// <summary>
        /// Gates the right-click menu in OnTreeMouseCommand. LoadOrganizations clears it whenever
        /// it loads users.
        /// </summary>
        private bool contextMenuEnabled = false;

        private object locker = new object();
        /// <summary>
        /// ID of the first organization the manager returned on the last load. It keeps its old
        /// value when that list is empty.
        /// </summary>
        internal string DefaultOrgId;

        private TreeView treeView;

        private ContextMenu contextMenu;

        /// <summary>
        /// Keeps InitializeComponent from building the panel and menu a second time.
        /// </summary>
        private bool initialized = false;

        public void SetContextMenuEnabled(bool enabled){
            this.contextMenuEnabled = enabled;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Action<ContactModel> nodeSelected;

        /// <summary>
        /// Adds the handler without a lock. It combines it with the delegate it read, then
        /// publishes the result only if the field still holds that delegate, and retries otherwise.
        /// A handler added at the same moment by another thread is therefore not lost.
        /// </summary>
        public void AddNodeSelected(Action<ContactModel> handler){
            Action<ContactModel> g=nodeSelected;
            Action<ContactModel> s;
            do{
                s=g;
                Action<ContactModel> t=(Action<ContactModel>)Delegate.Combine(s,handler);
                g=Interlocked.CompareExchange(ref nodeSelected,t,s);	
            }while((object)g!=(object)s);
        }

        /// <summary>
        /// Uses the same compare-and-retry loop as AddNodeSelected, with Delegate.Remove in place
        /// of Combine.
        /// </summary>
        public void RemoveNodeSelected(Action<ContactModel> handler){
            Action<ContactModel> g=nodeSelected;
            Action<ContactModel> s;
            do{
                s=g;
                Action<ContactModel> t=(Action<ContactModel>)Delegate.Remove(s,handler);
                g=Interlocked.CompareExchange(ref nodeSelected,t,s);	
            }while((object)g!=(object)s);
        }

        public OrgTreeControl()
        {
            this.InitializeComponent();
        }

        public void LoadOrganizations(bool loadUsers){
            try{
                // A user-loading tree always starts with the menu off. A plain organization load
                // leaves the flag as it was.
                if(loadUsers){
                    this.contextMenuEnabled = false;
                }
                List<CydebexOrganization> orgs = GetChatContext().GetTalkDirectory().GetOrganizationManager().GetItems();
                if(orgs.Count>0){
                    this.DefaultOrgId = orgs[0].ID;
                }

                List<IOrgItem> orgItems=new List<IOrgItem>();
                foreach(var org in orgs){
                    orgItems.Add(org);
                }

                //取开始节点
                Dictionary<int, List<IOrgItem>> orgsByLevel = new Dictionary<int, List<IOrgItem>>();
                // The start organization, picked for the current user, becomes the single root.
                // Nodes outside its subtree are grouped below but never attached.
                IOrgItem startOrg = FunctionHelper.GetStartOrgInView(GetChatContext().GetTalkDirectory().GetSelf(), orgItems);
                int maxLevel=startOrg.OrgLevel;
                // Buckets every organization by OrgLevel, so BuildChildOrgs only has to scan the
                // next level's list.
                foreach(var item in orgItems){
                    if(item.OrgLevel>maxLevel){
                        maxLevel=item.OrgLevel;
                    }
                    if(!orgsByLevel.ContainsKey(item.OrgLevel)){
                        orgsByLevel.Add(item.OrgLevel,new List<IOrgItem>());
                    }
                    orgsByLevel[item.OrgLevel].Add(item);
                }

                //单位ID前缀
                string idPrefix = GetStringAt(730);

                // Bubble-sorts each level's list in place by the number GetOrgNumber extracts. The
                // comparison is numeric, not textual: IDs ending in 12 and 3 are swapped so 3
                // comes first, which a string comparison would not do.
                for(int i=0;i<orgsByLevel.Count;i++){
                    List<IOrgItem> levelOrgs=orgsByLevel[i];
                    for(int j=0;j<levelOrgs.Count;j++){
                        for(var k=0;k<levelOrgs.Count-j-1;k++){
                            if(GetOrgNumber(levelOrgs[k],idPrefix)>GetOrgNumber(levelOrgs[k+1],idPrefix)){
                                IOrgItem temp = levelOrgs[k];
                                levelOrgs[k] = levelOrgs[k+1];
                                levelOrgs[k+1] = temp;
                            }
                        }
                    }
                }

                viewModel=new OrgTreeViewModel();
                viewModel.OrganizationList=new CPF.Collection<ContactModel>();

                // The cast requires the start item to be a CydebexOrganization.
                ContactModel rootNode=new ContactModel((CydebexOrganization)startOrg);
                rootNode.HeadImg=GetStringAt(26144);
                this.orgNodes.Add(rootNode.ID,rootNode);

                this.BuildChildOrgs(rootNode,orgsByLevel);
                if(loadUsers){
                    //注意，需要在完全达到实际子树后再继续加载用户
                    List<CydebexUser> users=GetChatContext().GetTalkDirectory().GetAllUsers();//当前网络中可见的用户
                    // Replaced wholesale on each user load, so user nodes from an earlier load are
                    // not kept.
                    this.usersByOrg = new ObjectManager<string, List<ContactModel>>();
                    foreach(var user in users){
                        // Users without an organization have no place in the tree and are skipped.
                        if(string.IsNullOrEmpty(user.OrgID)){
                            continue;
                        }
                        if(!this.usersByOrg.Contains(user.OrgID)){
                            this.usersByOrg.Add(user.OrgID,new List<ContactModel>());
                        }
                        this.usersByOrg.Get(user.OrgID).Add(new ContactModel(new MemberItem(user)));
                    }

                    this.AttachUsers(rootNode);
                }
                
                // The root is added only after its whole subtree is built, so the bound view sees
                // a complete tree.
                viewModel.OrganizationList.Add(rootNode);
                this.DataContext=viewModel;
                ControlExtensions.ExpandFirstItem(this.treeView);
            }catch(Exception ex){
                GetLogger().Log(ex,GetStringAt(41372),ErrorLevel.Standard);
                ShowMessage(GetStringAt(41372)+ex.Message,GetStringAt(1522));
            }
        }

        /// <summary>
        /// Removes every occurrence of the prefix and parses what remains, so the prefix followed
        /// by 7 yields 7. Leftover non-digits make int.Parse throw.
        /// </summary>
        private int GetOrgNumber(IOrgItem org,String prefix){
            string t=org.ID.Replace(prefix,"");
            return int.Parse(t);
        }

        /// <summary>
        /// Builds the subtree depth-first. It considers only organizations exactly one level deeper
        /// and keeps those whose ParentID equals this node's ID, so an organization whose level
        /// skips a step is never attached. Each recursive call catches its own exceptions, so a
        /// failing child is reported and its siblings are still built.
        /// </summary>
        private void BuildChildOrgs(ContactModel parent,Dictionary<int, List<IOrgItem>> orgsByLevel){
            try{
                if(!orgsByLevel.ContainsKey(parent.GetOrgLevel()+1)){
                    return;
                }
                List<IOrgItem> children=orgsByLevel[parent.GetOrgLevel()+1];
                foreach(var child in children){
                    if(child.ParentID!=parent.ID){//如果不是该节点的直接子节点
                        continue;
                    }
                    ContactModel childNode=new ContactModel((CydebexOrganization)child);
                    orgNodes.Add(childNode.ID,childNode);
                    if(parent.OrgModelList==null){
                        parent.OrgModelList=new CPF.Collection<ContactModel>();
                    }
                    parent.OrgModelList.Add(childNode);
                    BuildChildOrgs(childNode,orgsByLevel);
                }
            }catch(Exception ex){
                GetLogger().Log(ex,GetStringAt(41410),ErrorLevel.Standard);
                ShowMessage(GetStringAt(41410)+ex.Message,GetStringAt(1522));
            }
        }

        /// <summary>
        /// Works post-order. Child organizations are visited before this node's users are appended,
        /// so the user nodes just added are never recursed into.
        /// </summary>
        private void AttachUsers(ContactModel node){
            try{
                // RemoveNode treats IsUnitTypeUnset nodes as user nodes. Such nodes get no users
                // attached here.
                if(node==null||node.IsUnitTypeUnset()){
                    return;
                }

                // Makes sure an organization with no sub-organizations still has a list to receive
                // users.
                if(node.OrgModelList==null){
                    node.OrgModelList=new CPF.Collection<ContactModel>();
                }
                foreach(var child in node.OrgModelList){
                    this.AttachUsers(child);
                }

                if(!this.usersByOrg.Contains(node.ID)){
                    return;
                }

                List<ContactModel> userNodes=this.usersByOrg.Get(node.ID);
                if(userNodes==null){
                    return;
                }
                foreach(var userNode in userNodes){
                    node.OrgModelList.Add(userNode);
                }
            }catch(Exception ex){
                GetLogger().Log(ex,GetStringAt(41460),ErrorLevel.Standard);
                ShowMessage(GetStringAt(41460)+ex.Message,GetStringAt(1522));
            }
        }

        /// <summary>
        /// Returns false for a null user, an organization not in orgNodes, or a user already listed
        /// under that organization. Otherwise it adds the node to both the tree and usersByOrg.
        /// </summary>
        public bool AddUserToTree(IUser user){
            lock(this.locker){
                List<string> ids=GetChatContext().GetTalkDirectory().GetUserIds();
                if(user==null){
                    return false;
                }
                ContactModel orgNode=this.orgNodes.Get(user.OrgID);
                if(orgNode==null){
                    return false;
                }

                // The duplicate check covers only this organization's direct children, which
                // include its sub-organization nodes.
                ContactModel existing=orgNode.OrgModelList.Find(item=>item.ID==user.ID);
                if(existing!=null){
                    return false;
                }
                ContactModel userNode=new ContactModel(new MemberItem((CydebexUser)user));
                orgNode.OrgModelList.Add(userNode);
                // The member is recorded in the lookup, creating the department's list if needed.
                if(!usersByOrg.Contains(user.OrgID)){
                    usersByOrg.Add(user.OrgID,new List<ContactModel>());
                }
                usersByOrg.Get(user.OrgID).Add(userNode);
            }
            return true;
        }

        /// <summary>
        /// The duplicate-name check runs against the directory's organizations before the lock is
        /// taken. A clash shows a message and creates nothing.
        /// </summary>
        private void CreateSubOrg(ContactModel parent,string name){
            if(this.ContainsChildName(parent.ID,name)){
                ShowMessage(GetStringAt(41520));
                return;
            }

            lock(this.locker){
                // The new ID segment is formatted from the prefix and the current hour, minute and
                // second, each formatted with the same format string.
                string suffix = string.Format(GetStringAt(41538),GetStringAt(730),
                    DateTime.Now.Hour.ToString(GetStringAt(5468)),DateTime.Now.Minute.ToString(GetStringAt(5468)),DateTime.Now.Second.ToString(GetStringAt(5468)));

                // The child ID is the parent's full path, a dot, and the new segment, so an
                // organization's ID encodes its ancestry.
                CydebexOrganization org=new CydebexOrganization(parent.GetOrgFullPath()+'.'+suffix,name);

                // The organization is sent to the session before the local node exists. If that
                // call throws, the tree is left unchanged and the exception reaches AddSubOrg's
                // catch.
                GetChatContext().Session().AddOrgItem2(org);

                ContactModel orgNode=new ContactModel(org);
                parent.OrgModelList.Add(orgNode);
                this.orgNodes.Add(orgNode.ID,orgNode);

                // The menu acts on the selected node, which is the parent here, so expanding it
                // reveals the new child.
                this.treeView.SelectedItem.ExpandSubtree();
            }
        }

        /// <summary>
        /// Adds an organization that arrives from outside the menu. Its parent must already be in
        /// orgNodes, and an ID already present is ignored silently.
        /// </summary>
        public void AddOrganizationNode(IOrgItem org){
            lock(this.locker){
                ContactModel parentNode=this.FindOrgNode(org.ParentID);
                if(parentNode==null){
                    ShowMessage(GetStringAt(41566));
                    return;
                }

                List<CydebexOrganization> orgs = GetChatContext().GetTalkDirectory().GetOrganizationManager().GetItems();

                ContactModel existing=this.orgNodes.Get(org.ID);
                if(existing!=null){
                    return;
                }
                ContactModel orgNode=new ContactModel((CydebexOrganization)org);
                parentNode.OrgModelList.Add(orgNode);
                this.orgNodes.Add(orgNode.ID,orgNode);

                this.treeView.SelectedItem?.ExpandSubtree();
            }
        }

        /// <summary>
        /// Organization IDs are checked first. Otherwise the ID is searched among user nodes, and a
        /// miss reaches RemoveNode as null and does nothing.
        /// </summary>
        public void RemoveNodeById(string id){
            lock(this.locker){
                ContactModel node;
                if(this.orgNodes.Contains(id)){
                    node=this.orgNodes.Get(id);
                    this.RemoveNode(node);
                    return;
                }

                node=this.FindUserNode(id);
                this.RemoveNode(node);
            }
        }

        /// <summary>
        /// C# lock is re-entrant on the same thread, so taking locker here is fine when
        /// RemoveNodeById already holds it.
        /// </summary>
        private void RemoveNode(ContactModel node){
            lock(this.locker){
                if(node==null){
                    return;
                }

                // For both kinds of node the parent is found in orgNodes via GetParentId. A node
                // whose parent is unknown is left in place.
                ContactModel parentNode=this.FindOrgNode(node.GetParentId());
                if(parentNode==null){
                    return;
                }
                parentNode.OrgModelList.Remove(node);
                // User nodes are removed from their organization's list in usersByOrg.
                // Organization nodes are removed from orgNodes by ID.
                if(node.IsUnitTypeUnset()){
                    this.usersByOrg.Get(node.GetParentId())?.Remove(node);
                }else{
                    this.orgNodes.Remove(node.ID);
                }
            }
        }

        public void SetOrgDisplayName(string id,string displayName){
            lock(this.locker){
                ContactModel orgNode=this.orgNodes.Get(id);
                orgNode.DisplayName=displayName;
            }
        }

        /// <summary>
        /// Removes, then re-adds, so the user's node is rebuilt from the current data and moves if
        /// OrgID changed. The two steps take the lock separately.
        /// </summary>
        public void RefreshUser(IUser user){
            this.RemoveNodeById(user.ID);
            this.AddUserToTree(user);
        }

        public void OnUserStatusChanged(string userId, UserStatus status){
        }

        /// <summary>
        /// Updates only user nodes. An organization ID finds nothing and returns.
        /// </summary>
        public void SyncNodeDisplayName(IUnit unit){
            lock(this.locker){
                ContactModel node=this.FindUserNode(unit.ID);
                if(node==null){
                    return;
                }
                node.DisplayName=unit.DisplayName;
            }
        }

        /// <summary>
        /// Returns null for a null ID instead of querying the manager with it.
        /// </summary>
        private ContactModel FindOrgNode(string id)
        {
            if (id == null)
            {
                return null;
            }
            return orgNodes.Get(id);
        }

        /// <summary>
        /// Scans every organization's user list linearly and returns the first node with a matching
        /// ID. Errors are logged and shown, and yield null.
        /// </summary>
        private ContactModel FindUserNode(string id){
            try{
                List<List<ContactModel>> all=this.usersByOrg.GetAllReadonly();
                foreach(var userNodes in all){
                    foreach(var userNode in userNodes){
                        if(userNode.ID==id){
                            return userNode;
                        }
                    }
                }
                return null;
            }catch(Exception ex){
                GetLogger().Log(ex,GetStringAt(41588),ErrorLevel.Standard);
                ShowMessage(GetStringAt(41588)+ex.Message,GetStringAt(1522));
                return null;
            }
        }

        /// <summary>
        /// Builds the three-item context menu and a fill-size panel holding the TreeView with its
        /// templates, binding and mouse command. It then resolves treeView by name, outside design
        /// mode only, which every handler needs before it can read the selection.
        /// </summary>
        protected override void InitializeComponent()
        {
            if (this.initialized)
            {
                return;
            }
            this.initialized = true;
            this.DataContext=null;

            OrgTreeControl owner=this;
            var contextMenu1 = new ContextMenu()
            {Items = 
                    new UIElement[]{
                    new MenuItem() { Header = GetStringAt(41630), Commands = { { GetStringAt(3344), OnAddSubOrgCommand } } }
                    ,
                    new MenuItem() { Header = GetStringAt(40148), Commands = { { GetStringAt(3344), OnRenameCommand } } },
                    new MenuItem() { Header = GetStringAt(41642), Commands = { { GetStringAt(3344), OnDeleteCommand } } }},
            };

            owner.contextMenu = contextMenu1;

            var panel = new Panel()
            {
                Size=SizeField.Fill
                ,
                Children =
                {
                new TreeView()
                {
                    Name=GetStringAt(10768),
                    PresenterFor = this,
                    MarginLeft=0,
                    Size=SizeField.Fill,
                    HeaderTemplate = typeof(ContactTreeItem),
                    ItemsMemberPath = GetStringAt(26264),
                    ItemTemplate = typeof(ContactListItems.ContactTreeItem),
                    Bindings =
                    {
                        { GetStringAt(8232), GetStringAt(26108) }
                    },

                    Commands =
                    {
                        { GetStringAt(5248), OnTreeMouseCommand }
                    },
                } 
                }
                };
            this.Children.Add(panel);
            
            if (!DesignMode)
            {
                treeView = this.FindPresenterByName<TreeView>(GetStringAt(10768));
            }
        }

        //删除机构
        private void DeleteSelectedOrg(CpfObject sender){
            try{
                ContactModel selected = this.treeView.SelectedValue as ContactModel;
                if(selected==null){
                    return;
                }
                // Deletion is refused while the node has any children in the tree, including user
                // nodes. It is then refused if the directory still reports users in the
                // organization. Only then is it deleted in the session and removed locally.
                if(selected.OrgModelList.Count>0){
                    ShowMessage(GetStringAt(41656));
                }else{
                    bool inUse=GetChatContext().GetTalkDirectory().HasUserInOrganization(selected.ID);
                    if(inUse){
                        ShowMessage(GetStringAt(41684));
                    }else{
                        // The session delete comes first, so a throwing call leaves the node in
                        // the tree and only shows the message.
                        GetChatContext().Session().DeleteOrgItem2(selected.ID);
                        this.RemoveNode(selected);
                    }
                }
            }catch(Exception ex){
                ShowMessage(ex.Message);
            }
        }

        //修改机构名称
        private async void RenameSelectedOrg(CpfObject sender){
            // async void, so the catch here is the only place its errors are handled.
            // ConfigureAwait(true) resumes on the captured context, so the rename touches the tree
            // where the dialog ran.
            try{
                ContactModel selected = this.treeView.SelectedValue as ContactModel;
                if (selected != null)
                {
                    var dialog = new TextInputDialog(selected.Name);
                    var result = await ControlExtensions.ShowDialogCentered(dialog, (Window)this.Root).ConfigureAwait(true);
                    // A null dialog result converts to false, so closing the dialog without
                    // confirming changes nothing.
                    if (Convert.ToBoolean(result))
                    {
                        this.RenameOrg(selected,dialog.GetEnteredText());
                    }
                }
            }catch(Exception ex){
                ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Checks names against the directory's organizations rather than the tree, using exact,
        /// case-sensitive equality. Errors are logged and reported as no clash.
        /// </summary>
        private bool ContainsChildName(string parentId, string name)
        {
            try
            {
                List<CydebexOrganization> orgs = GetChatContext().GetTalkDirectory().GetOrganizationManager().GetItems();
                foreach (CydebexOrganization item in orgs)
                {
                    if (item.ParentID == parentId)
                    {
                        if (name == item.Name)
                        {
                            return true;
                        }
                        continue;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                GetLogger().Log(ex,GetStringAt(41716),ErrorLevel.Standard);
                ShowMessage(GetStringAt(41716)+ex.Message,GetStringAt(1522));
                return false;
            }
        }

        /// <summary>
        /// The dialog starts with the menu header text. A confirmed entry becomes the new child of
        /// the selected node.
        /// </summary>
        private async void AddSubOrg(CpfObject sender){
            try{
                ContactModel selected = this.treeView.SelectedValue as ContactModel;
                if (selected != null)
                {
                    var dialog = new TextInputDialog(GetStringAt(41630));
                    var result = await ControlExtensions.ShowDialogCentered(dialog, (Window)this.Root).ConfigureAwait(true);
                    if (Convert.ToBoolean(result))
                    {
                        this.CreateSubOrg(selected,dialog.GetEnteredText());
                    }
                }
            }catch(Exception ex){
                ShowMessage(ex.Message);
            }
        }

        //修改机构名称
        private void RenameOrg(ContactModel node, string name)
        {
            // Renaming to the current name is rejected too, because the organization matches
            // itself among its parent's children.
            if (ContainsChildName(node.GetParentId(), name))
            {
                ShowMessage(GetStringAt(41520));
                return;
            }

            // The node's Name and DisplayName are changed before the directory object is updated
            // and sent to the session.
            node.Name = name;
            node.DisplayName= name;
            CydebexOrganization org = GetChatContext().GetTalkDirectory().GetOrganizationManager().Get(node.ID);
            org.Name=name;
            GetChatContext().Session().UpdateOrgItem2(org);
        }

        /// <summary>
        /// These adapt the menu command signature to the handlers. The sender argument is passed
        /// along but not used by them.
        /// </summary>
        private void OnAddSubOrgCommand(CpfObject sender,object args) => AddSubOrg(sender);//add sub 
        private void OnRenameCommand(CpfObject sender,object args) => RenameSelectedOrg(sender);//rename
        private void OnDeleteCommand(CpfObject sender,object args) => DeleteSelectedOrg(sender);//delete

        /// <summary>
        /// A right click opens the menu at the clicked element only while contextMenuEnabled is
        /// true. A left click passes the selected ContactModel to the nodeSelected handlers, and
        /// skips them when nothing is selected or the selection is not a ContactModel.
        /// </summary>
        private void OnTreeMouseCommand(CpfObject sender,object args){
            var mouseArgs = args as MouseButtonEventArgs;
            if (mouseArgs.MouseButton == MouseButton.Right && this.contextMenuEnabled)
            {
                //ContextMenu菜单的显示位置目标UI元素
                this.contextMenu.PlacementTarget = (UIElement)sender;
                //显示ContextMenu
                this.contextMenu.IsOpen = true;
            }
            if(mouseArgs.MouseButton == MouseButton.Left){
                if(this.nodeSelected!=null){
                    ContactModel selected = this.treeView.SelectedValue as ContactModel;
                    if(selected==null){
                        return;
                    }
                    this.nodeSelected(selected);
                }
            }
        }
    }
}
