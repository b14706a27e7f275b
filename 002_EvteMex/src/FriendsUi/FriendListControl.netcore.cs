/*
 * Shows friends as a two-level tree: catalog groups whose children are member items, all held in
 * one model whose FriendListModelList the TreeView reads through its ItemsSource binding.
 * ShowFriends clears the list and rebuilds it for a single catalog from a given user list.
 * LoadAllFriends adds catalogs and users from the chat context's self record without clearing
 * first. Both end in RefreshBinding, which assigns the model as DataContext and expands the first
 * node. Catalogs must exist before users are added, because AddUser drops users whose catalog is
 * missing, and a double-click on a member raises UserSelected.
 */
namespace FriendsUi
{
    internal class FriendListControl : CPF.Controls.Control
    {
        private CPF.Controls.TreeView treeViewFriend;

        private FriendListModels.FriendListModel friendListModel;

        private object syncRoot;
        /// <summary>
        /// Private event. Subscribers attach through AddUserSelected and RemoveUserSelected, and
        /// OnItemDoubleClick invokes it.
        /// </summary>
        private event System.Action<Contacts.MemberItem> UserSelected;

        internal void AddUserSelected(System.Action<Contacts.MemberItem> handler)
        {
            this.UserSelected += handler;
        }

        internal void RemoveUserSelected(System.Action<Contacts.MemberItem> handler)
        {
            this.UserSelected -= handler;
        }

        protected override void InitializeComponent()
        {
            this.Children.Add(new CPF.Controls.Panel() { Background = "#fffffff", Size = CPF.SizeField.Fill, Children =
            {
                new CPF.Controls.TreeView() { Size = CPF.SizeField.Fill, Name = "treeViewFriend", DisplayMemberPath = "CatalogName", ItemsMemberPath = "UserList", PresenterFor = this, ItemTemplate = new TreeViewItems2.ExpandableTreeItem() { ItemTemplate = new TreeViewItems.TreeViewItemTemplate() { Commands = { { "MouseDoubleClick", new System.Action<CPF.CpfObject, object>((e, i) => this.OnItemDoubleClick(e)) } } } }, Bindings = { { "ItemsSource", "FriendListModelList", null, CPF.BindingMode.OneWay } } }
            } });

            if (!this.DesignMode)
            {
                this.treeViewFriend = this.FindPresenterByName<CPF.Controls.TreeView>("treeViewFriend");
            }
        }

        private void OnItemDoubleClick(CPF.CpfObject e)
        {
            if (this.UserSelected != null)
            {
                // Rows whose DataContext is not a MemberItem raise nothing.
                Contacts.MemberItem tmpUser = e.DataContext as Contacts.MemberItem;
                if (tmpUser != null)
                {
                    this.UserSelected(tmpUser);
                }
            }
        }

        internal void ShowFriends(string catalog, System.Collections.Generic.List<EvteMex.CydebexUser> friendList)
        {
            // Clearing drops every catalog, so after this call only the given catalog is shown.
            this.friendListModel.FriendListModelList.Clear();
            this.AddCatalog(catalog);

            foreach (EvteMex.CydebexUser user in friendList)
            {
                // Passing catalog explicitly bypasses the self record's lookup, so each user lands
                // in this catalog even if the self record files it elsewhere.
                this.AddUser(new Contacts.MemberItem(user), catalog);
            }
            this.RefreshBinding();
        }

        internal void LoadAllFriends()
        {
            // The default catalog is added first so it precedes the listed catalogs; AddCatalog
            // ignores it if the list repeats it.
            this.AddCatalog(FriendCatalogControl.DefaultCatalog);

            System.Collections.Generic.List<string> tmpList = new System.Collections.Generic.List<string>(Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetFriendCatalogList());

            // Removing the blacklist name keeps that catalog out of the tree (List.Remove drops
            // only the first occurrence). Users filed under it then find no catalog in AddUser and
            // are skipped.
            tmpList.Remove(FriendCatalogControl.BlackListCatalog);
            foreach (string catalog in tmpList)
            {
                this.AddCatalog(catalog);
            }

            // The self user is added once here and skipped in the loop below; AddUser's ID check
            // would also block a duplicate within the same catalog.
            this.AddUser(new Contacts.MemberItem(Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf()));

            foreach (string userID in Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetAllFriendList())
            {
                if (userID == Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserID)
                {
                    continue;
                }

                // IDs the directory cannot resolve give null and are left out.
                EvteMex.CydebexUser user = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(userID);
                if (user != null)
                {
                    this.AddUser(new Contacts.MemberItem(user));
                }
            }
            this.RefreshBinding();
        }

        private void AddCatalog(string catalog)
        {
            // Duplicate names are ignored, so repeated loads keep one node per catalog.
            if (this.friendListModel.FriendListModelList.Exists(e => e.CatalogName == catalog))
            {
                return;
            }

            lock (this.syncRoot)
            {
                this.friendListModel.FriendListModelList.Add(new CatalogModels.CatalogItem() { CatalogName = catalog, UserList = new CPF.Collection<Contacts.MemberItem>() });
            }
        }

        private CatalogModels.CatalogItem FindCatalog(string catalog)
        {
            return this.friendListModel.FriendListModelList.Find(e => e.CatalogName == catalog);
        }

        private void AddUser(Contacts.MemberItem user, string catalog = null)
        {
            lock (this.syncRoot)
            {
                // The catalog is resolved from the explicit argument, else from the catalog the
                // self record files this user ID under, else DefaultCatalog. Example: AddUser(m)
                // where GetFriendCatalog returns null puts m in DefaultCatalog.
                catalog = catalog ?? (Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetFriendCatalog(user.ID) ?? FriendCatalogControl.DefaultCatalog);

                CatalogModels.CatalogItem tmpItem = this.FindCatalog(catalog);

                // A resolved catalog that was never added, such as the removed blacklist, makes
                // the user vanish silently.
                if (tmpItem == null) return;

                // Matching is by ID, so an existing entry wins; ReplaceUser is the path to update
                // its data.
                if (tmpItem.UserList.Find(e => e.ID == user.ID) == null)
                {
                    tmpItem.UserList.Add(user);
                }
            }
        }

        internal void RemoveUserById(string userID)
        {
            lock (this.syncRoot)
            {
                CPF.Collection<CatalogModels.CatalogItem> tmp = this.friendListModel.FriendListModelList;
                // Only the first entry with this ID is removed. Returning right after Remove keeps
                // the loops from advancing over the collection that just changed.
                foreach (CatalogModels.CatalogItem item in tmp)
                {
                    foreach (Contacts.MemberItem user in item.UserList)
                    {
                        if (user.ID == userID)
                        {
                            item.UserList.Remove(user);
                            return;
                        }
                    }
                }
            }
        }

        internal void ReplaceUser(EvteMex.CydebexUser user)
        {
            lock (this.syncRoot)
            {
                foreach (CatalogModels.CatalogItem item in this.friendListModel.FriendListModelList)
                {
                    for (int i = 0; i < item.UserList.Count; i++)
                    {
                        if (item.UserList[i].ID == user.ID)
                        {
                            // Assigning through the indexer swaps the entry in place and keeps its
                            // position. Only the first match is replaced, and an unknown ID
                            // changes nothing.
                            item.UserList[i] = new Contacts.MemberItem(user);
                            return;
                        }
                    }
                }
            }
        }

        private void RefreshBinding()
        {
            // The TreeView's ItemsSource binds to FriendListModelList on this DataContext.
            this.DataContext = this.friendListModel;
            Imaging.ControlExtensions.ExpandFirstItem(this.treeViewFriend);
        }

        public FriendListControl()
        {
            // The model and the lock object are created here, and every list method dereferences
            // both.
            this.friendListModel = new FriendListModels.FriendListModel() { FriendListModelList = new CPF.Collection<CatalogModels.CatalogItem>() };
            this.syncRoot = new object();
        }
    }
}
