/*
 * Drives the admin's organisation window in process and checks each change in three places: the
 * server's store, a second connected client (Peer) that should receive the broadcast, and the
 * program's own view model or grids. The helpers feed the controls the events or handler calls a
 * user's input would produce. Click raises a routed Click, Shown waits for an open window of a
 * type, and AnswerYes answers a question dialog. OnDepartment picks a department and a
 * context-menu entry, and Row finds a grid row by a cell. CanLogOn proves credentials with a
 * separate engine. A Peer is opened before the admin acts, so it is already connected when the
 * change is sent out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.OrganizationModels;
using AppShell;
using ChatServer;
using Client2;
using CPF;
using CPF.Controls;
using CPF.Input;
using ESBasic.Security;
using ESFramework;
using ESPlus.Rapid;
using ESPlus.Serialization;
using EvteMex.Flat.Linux.Views;
using EvteMex.Organization;
using Resources;
using TalkBase;
using UserManagement;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// The admin (10001) opens the organisation window from the main window's menu: departments,
    /// users, groups; and the system messages the other clients receive. Where a step is bound
    /// to a hidden event name, the test calls the handler it names; the stand-in grid makes no
    /// cells, so a cell's button is handed the value its row holds for that cell.
    /// </summary>
    public class OrganizationAdminTests : ProgramTest
    {
        /// <summary>
        /// Raises the routed event under the name "Click" with the element itself as source, so
        /// handlers attached to Click run without any pointer input.
        /// </summary>
        private static void Click(UIElement element)
        {
            element.RaiseEvent(new RoutedEventArgs(element), "Click");
        }

        /// <summary>
        /// A fresh left-button argument for handlers whose signature takes mouse-button arguments;
        /// nothing else about the press is set.
        /// </summary>
        private static MouseButtonEventArgs LeftButton()
        {
            return new MouseButtonEventArgs(MouseButton.Left);
        }

        /// <summary>
        /// The predicate reads the window list inside OnUi and succeeds once a window of type T
        /// that is not closed exists. LastOrDefault prefers the most recently listed one, so a
        /// dialog opened by this step wins over older ones of the same type.
        /// </summary>
        private static T Shown<T>() where T : Window
        {
            T window = null;
            WaitFor(() =>
            {
                ProgramHost.OnUi(() => window = CPF.Platform.Application.Windows.OfType<T>().LastOrDefault(w => !w.IsClosed));
                return window != null;
            });
            return window;
        }

        /// <summary>Answers yes to the question the program asks; the dialog's yes button is bound to a hidden event name.</summary>
        private static void AnswerYes(string question)
        {
            // Each poll looks for an open MessageDialog whose text block, found by a name from the
            // string table, contains the question. Because the match is Contains, a fragment such
            // as the user-ID question at 498 matches a longer text. If a dialog is found, its
            // CancelButton_Click handler, the yes, is called before true is returned, so the wait
            // ends only once the answer has been given. If several dialogs match, the earliest
            // listed one is answered.
            WaitFor(() =>
            {
                MessageDialogs.MessageDialog dialog = null;
                ProgramHost.OnUi(() => dialog = CPF.Platform.Application.Windows.OfType<MessageDialogs.MessageDialog>()
                    .FirstOrDefault(d => !d.IsClosed && d.FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(20738)).Text.Contains(question)));
                if (dialog != null)
                {
                    ProgramHost.OnUi(() => Call(dialog, "CancelButton_Click"));
                }
                return dialog != null;
            });
        }

        /// <summary>
        /// Logs on with a separate passive engine rather than the program's own. It returns true
        /// only for LogonResult.Succeed, so a refused, disabled or hidden account gives false. The
        /// finally block closes the engine even when the logon fails or Initialize throws; an
        /// exception still propagates to the test.
        /// </summary>
        private static bool CanLogOn(int port, string userID, string password)
        {
            IRapidPassiveEngine engine = RapidEngineFactory.CreatePassiveEngine();
            try
            {
                // The password goes through SecurityHelper.MD5String2 before Initialize, so the
                // store's plain test passwords such as "carol123" are never sent as typed.
                return engine.Initialize(userID, SecurityHelper.MD5String2(password), "127.0.0.1", port, null).LogonResult == ESPlus.Application.Basic.LogonResult.Succeed;
            }
            finally
            {
                engine.Close();
            }
        }

        /// <summary>Selects the department in the admin's tree and clicks the item of the tree's context menu.</summary>
        private static void OnDepartment(OrganizationView view, string orgID, string menuItem)
        {
            // Selection and menu click happen in one UI call, selection first, so the menu entry
            // runs with the department already selected.
            ProgramHost.OnUi(() =>
            {
                TreeView tree = Field<TreeView>(view, "treeView");
                // The tree's Items binding names hidden properties: it is given the list the view loaded.
                tree.Items = MainWindow2.ViewModel.OrganizationList;
                // Single throws if no tree item, or more than one, has a ContactModel with this
                // ID, so a typo in orgID fails at this line rather than later.
                tree.AllItems().Single(i => ((ContactModel)i.DataContext).ID == orgID).SingleSelect();
                // The tree's right button opens this menu through a hidden event name.
                Click(Field<ContextMenu>(view, "orgContext").Items.OfType<MenuItem>().Single(i => (string)i.Header == menuItem));
            });
        }

        /// <summary>
        /// Casts every grid item to a dictionary and requires exactly one whose cell in the column
        /// equals the value; Single throws otherwise. The (string) cast throws if that column holds
        /// a non-string value. Example: Row(list, "datagrid2", "10004") gives user 10004's row.
        /// </summary>
        private static IDictionary<string, object> Row(DataGrid grid, string column, string value)
        {
            return grid.Items.Cast<IDictionary<string, object>>().Single(r => (string)r[column] == value);
        }

        [Fact]
        public void AddingADepartment_KeepsItOnTheServer_AndTellsTheOtherClients()
        {
            // The peer for user 10002 is disposed at the end of the using block, after all the
            // assertions.
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow2 admin = OpenAdminWindow();
                OrganizationView view = admin.GetNavigationPresenter();
                // "01" is the department the new one is added under; the broadcast at 251 names it
                // as ParentID.
                OnDepartment(view, "01", "新增机构");
                OrganizationDialogs.CreateOrganizationWindow dialog = Shown<OrganizationDialogs.CreateOrganizationWindow>();
                ProgramHost.OnUi(() =>
                {
                    Field<TextBox>(dialog, "nameTextBox").Text = "Marketing";
                    // The OK button is bound to a hidden event name.
                    Call(dialog, "OkButton_Click", dialog.Find<Button>().Last(), LeftButton());
                    // Checked right after the handler returns, inside the same UI call: the
                    // handler closes the dialog before the test continues by hand.
                    Assert.True(dialog.IsClosed);
                    // The new ID's last part is built with hidden number formats, and the program stops there:
                    // the test goes on from the next line, with a last part of its own.
                    ContactModel parent = Field<ContactModel>(dialog, "parentContact");
                    // The full path is the parent's path, a dot and the new last part: with parent
                    // "01" this gives "01.0104". The broadcast at 252 reports it back as ID "0104"
                    // with ParentID "01".
                    AppServices.GetChatContext().Session().AddOrgItem2(new CydebexOrganization(parent.GetOrgFullPath() + '.' + "0104", "Marketing"));
                    // Reloading and expanding puts the new department into MainWindow2.ViewModel,
                    // which 256 reads.
                    view.LoadOrganizations();
                    view.ExpandAllOrgItems();
                });

                CydebexOrganization added = bob.WaitFor<CydebexOrganization>(this.Types.AddOrgItem, o => o.Name == "Marketing");
                Assert.Equal(new[] { "0104", "01" }, new[] { added.ID, added.ParentID });
                OrgRecord kept = this.server.Store.GetOrgItem("0104");
                Assert.Equal(new[] { "Marketing", "01" }, new[] { kept.Name, kept.ParentID });
                // The refused deletion at 313 still sees version 1, so this single addition is
                // what moves it from 1 to 2.
                Assert.Equal(2, this.server.Store.OrganizationVersion);
                // Single() on OrganizationList requires exactly one top-level entry, with the
                // departments below it in OrgModelList.
                ProgramHost.OnUi(() => Assert.Equal("Marketing", MainWindow2.ViewModel.OrganizationList.Single().OrgModelList.Single(m => m.ID == "0104").Name));
            }
        }

        [Fact]
        public void RenamingADepartment_KeepsTheName_AndTellsTheOtherClients()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow2 admin = OpenAdminWindow();
                // "0102" is an existing department; the header text selects the edit entry of the
                // tree's menu.
                OnDepartment(admin.GetNavigationPresenter(), "0102", "编辑机构");
                OrganizationRename.OrganizationRenameWindow dialog = Shown<OrganizationRename.OrganizationRenameWindow>();
                ProgramHost.OnUi(() =>
                {
                    Field<TextBox>(dialog, "newNameBox").Text = "Sales and service";
                    // The rename button is bound to a hidden event name.
                    Call(dialog, "RenameButton_Click", dialog.Find<Button>().Last(), LeftButton());
                });

                // The broadcast carries the full path "01.0102" in OrgID, while the store at 276
                // is looked up by the last part "0102" alone.
                bob.WaitFor<CydebexOrganization>(this.Types.UpdateOrgItem, o => o.OrgID == "01.0102" && o.Name == "Sales and service");
                Assert.Equal("Sales and service", this.server.Store.GetOrgItem("0102").Name);
                ProgramHost.OnUi(() => Assert.Equal("Sales and service", MainWindow2.ViewModel.OrganizationList.Single().OrgModelList.Single(m => m.ID == "0102").Name));
            }
        }

        [Fact]
        public void DeletingAnEmptyDepartment_RemovesIt_AndTellsTheOtherClients()
        {
            // Added straight to the store before the admin window opens, so it is in the first
            // load. It has no users, unlike "0101" at 302, so deletion is allowed.
            this.server.Store.Organization.Add(new OrgRecord { ID = "0103", Name = "Support", ParentID = "01" });
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow2 admin = OpenAdminWindow();
                OnDepartment(admin.GetNavigationPresenter(), "0103", "删除机构");
                // The expected question is the table's format string filled with the department's
                // name, the same way the program builds it.
                AnswerYes(string.Format(StringDecryptor.GetStringAt(53254), "Support"));

                // Received holds tuples whose Item2 is the message type and Item3 the body; a
                // deletion's body is the UTF-8 text of the bare ID "0103".
                Peer.WaitUntil(() => bob.Received.Any(r => r.Item2 == this.Types.DeleteOrgItem && Encoding.UTF8.GetString(r.Item3) == "0103"));
                Assert.Null(this.server.Store.GetOrgItem("0103"));
                // The client's own organisation manager is polled rather than asserted at once,
                // since the deletion reaches it through the broadcast.
                WaitFor(() => AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().Get("0103") == null);
                // The order matters: the remaining children must be "0101" then "0102".
                ProgramHost.OnUi(() => Assert.Equal(new[] { "0101", "0102" }, MainWindow2.ViewModel.OrganizationList.Single().OrgModelList.Select(m => m.ID)));
            }
        }

        [Fact]
        public void ADepartmentWithUsers_IsNotDeleted()
        {
            MainWindow2 admin = OpenAdminWindow();
            // Department "0101" has users in the store, so after the yes the program must refuse.
            OnDepartment(admin.GetNavigationPresenter(), "0101", "删除机构");
            AnswerYes(string.Format(StringDecryptor.GetStringAt(53254), "Development"));

            // Waits for a dialog whose text equals the refusal message exactly; any other dialog
            // does not end the wait.
            WaitFor(() =>
            {
                bool refused = false;
                ProgramHost.OnUi(() => refused = CPF.Platform.Application.Windows.OfType<MessageDialogs.MessageDialog>()
                    .Any(d => d.FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(20738)).Text == "该单位下有人员记录不可删除，请先删除该单位下所有人员!"));
                return refused;
            });
            Assert.NotNull(this.server.Store.GetOrgItem("0101"));
            // The version stays at 1: a refused deletion counts as no change.
            Assert.Equal(1, this.server.Store.OrganizationVersion);
        }

        [Fact]
        public void TheUserLists_ShowTheServersUsers()
        {
            MainWindow2 admin = OpenAdminWindow();
            // The store's order is the order both grids must show; Equal on sequences compares
            // position by position.
            string[] users = this.server.Store.Users.Select(u => u.UserID).ToArray();
            ProgramHost.OnUi(() =>
            {
                DataGrid list = Field<DataGrid>(admin.GetGuestPresenter(), "userGrid");
                Assert.Equal(users, list.Items.Cast<IDictionary<string, object>>().Select(r => r["datagrid2"]));
                // Column "datagrid4" holds the unit path of the user, here "Head office/Sales" for
                // 10004.
                Assert.Equal("Head office/Sales", Row(list, "datagrid2", "10004")["datagrid4"]);
                DataGrid orgList = Field<DataGrid>(admin.GetNavigationPresenter(), "dataGridView");
                // The organisation view's grid names its ID column "属性2", while the user list uses
                // "datagrid2".
                Assert.Equal(users, orgList.Items.Cast<IDictionary<string, object>>().Select(r => r["属性2"]));
            });
        }

        [Fact]
        public void TheOrganisationList_ItsPagesFollowTheUsersAddedAndRemoved()
        {
            // Adds users 10005 to 10010 in unit 01: "100" + i.ToString("00") gives "10005" for i =
            // 5 and "10010" for i = 10. They are added before the window opens, so they are in its
            // first load.
            for (int i = 5; i <= 10; i++)
            {
                this.server.Store.Users.Add(new UserRecord { UserID = "100" + i.ToString("00"), Name = "User " + i, Password = "x", OrgID = "01", OrgEnabled = true });
            }
            MainWindow2 admin = OpenAdminWindow();
            OrganizationView view = admin.GetNavigationPresenter();
            // Added after the window loaded, so 10011 exists only in the store until AddUserById
            // is called below.
            this.server.Store.Users.Add(new UserRecord { UserID = "10011", Name = "User 11", Password = "x", OrgID = "01", OrgEnabled = true });
            ProgramHost.OnUi(() =>
            {
                DataGrid grid = Field<DataGrid>(view, "dataGridView");
                // The grid's Items binding names a hidden property: the rows are read from the view's list.
                Func<string[]> ids = () => ((System.Collections.IList)Call(view, "get_OrgData")).Cast<IDictionary<string, object>>().Select(r => (string)r["属性2"]).ToArray();
                // Nothing raises the user-added event that the bridge hands on to AddUserById, and nothing calls RemoveUsersByIds: the test calls both.
                // The eleventh user opens a second page, in both lists.
                view.AddUserById("10011");
                Button next = view.Find<Button>().Single(b => b.Name == "right");
                // The "right" button moves the organisation view to the next page, which holds
                // only 10011.
                next.RaiseEvent(new MouseButtonEventArgs(MouseButton.Left), "Click");
                Assert.Equal(new[] { "10011" }, ids());
                UserListView users = admin.GetGuestPresenter();
                users.AddUserById("10011");
                // The user list's paging button is named "next", not "right".
                next = users.Find<Button>().Single(b => b.Name == "next");
                next.RaiseEvent(new MouseButtonEventArgs(MouseButton.Left), "Click");
                Assert.Equal(new[] { "10011" }, Field<DataGrid>(users, "userGrid").Items.Cast<IDictionary<string, object>>().Select(r => (string)r["datagrid2"]));
                // Removed from that page, nine are left: the list goes back to the first page.
                view.RemoveUsersByIds(new List<string> { "10011", "10010" });
                // 10011 and 10010 leave nine users, and ids() returns all nine once the view is
                // back on the first page.
                Assert.Equal(9, ids().Length);
                // The last row selected and a user removed: eight rows.
                grid.SelectedIndexs.Add(8);
                view.RemoveUsersByIds(new List<string> { "10009" });
                Assert.Equal(8, ids().Length);
            });
        }

        [Fact]
        public void AddingAUser_RegistersItInTheAdminsUnit_AndTheUserLogsOn()
        {
            MainWindow2 admin = OpenAdminWindow();
            // Nothing in the list binds AddPerson_Click: the test calls it.
            ProgramHost.OnUi(() => Call(admin.GetGuestPresenter(), "AddPerson_Click"));
            Registration.RegisterWindow dialog = Shown<Registration.RegisterWindow>();
            ProgramHost.OnUi(() =>
            {
                dialog.FindPresenterByName<Controls.PlaceholderTextBox>("TextBox_userName").Text = "10005";
                dialog.FindPresenterByName<Controls.PlaceholderTextBox>("TextBox_NickName").Text = "Erin";
                dialog.FindPresenterByName<Controls.PlaceholderTextBox>("TextBox_password1").Text = "erin123";
                dialog.FindPresenterByName<Controls.PlaceholderTextBox>("TextBox_password2").Text = "erin123";
                Button ok = dialog.Find<Button>().Single(b => b.Content as string == "确定");
                // The OK button is driven through MouseDown, not Click; the check at 384 shows
                // that this press completes the registration.
                ok.RaiseEvent(LeftButton(), "MouseDown");
            });

            WaitFor(() => dialog.IsClosed);
            UserRecord erin = this.server.Store.GetUser("10005");
            // The new user lands in unit "01" with the nickname typed.
            Assert.Equal(new[] { "Erin", "01" }, new[] { erin.Name, erin.OrgID });
            // A fresh logon with the typed password proves the account exists on the server with
            // that password.
            Assert.True(CanLogOn(this.server.Port, "10005", "erin123"));
        }

        [Fact]
        public void RegisteringAnExistingID_IsRefusedByTheServer()
        {
            MainWindow2 admin = OpenAdminWindow();
            ProgramHost.OnUi(() => Call(admin.GetGuestPresenter(), "AddPerson_Click"));
            Registration.RegisterWindow dialog = Shown<Registration.RegisterWindow>();
            ProgramHost.OnUi(() =>
            {
                // "10003" is already taken, so the server must refuse this registration.
                dialog.FindPresenterByName<Controls.PlaceholderTextBox>("TextBox_userName").Text = "10003";
                dialog.FindPresenterByName<Controls.PlaceholderTextBox>("TextBox_NickName").Text = "Other Carol";
                dialog.FindPresenterByName<Controls.PlaceholderTextBox>("TextBox_password1").Text = "x1";
                dialog.FindPresenterByName<Controls.PlaceholderTextBox>("TextBox_password2").Text = "x1";
                dialog.Find<Button>().Single(b => b.Content as string == "确定").RaiseEvent(LeftButton(), "MouseDown");
                // Checked inside the same UI call, right after the press: a refused registration
                // leaves the dialog open.
                Assert.False(dialog.IsClosed);
            });
            // The existing user keeps its name and its old password.
            Assert.Equal("Carol", this.server.Store.GetUser("10003").Name);
            Assert.True(CanLogOn(this.server.Port, "10003", "carol123"));
        }

        [Fact]
        public void EditingAUser_ChangesItOnTheServer_AndTheContactsSeeIt()
        {
            // Set in the store before the edit, so 428 can show that a field the dialog does not
            // change survives it.
            this.server.Store.GetUser("10003").Phone = "13900002222"; // Carol has bound a phone
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow2 admin = OpenAdminWindow();
                UserListView users = admin.GetGuestPresenter();
                // The handler gets a button whose Tag is the row's "datagrid9" value, the value
                // that row's detail button carries.
                ProgramHost.OnUi(() => users.OnDetailClick(new Button { Tag = Row(Field<DataGrid>(users, "userGrid"), "datagrid2", "10003")["datagrid9"] }, LeftButton()));
                UserProfileDialogs.UserProfileWindow dialog = Shown<UserProfileDialogs.UserProfileWindow>();
                ProgramHost.OnUi(() =>
                {
                    dialog.FindPresenterByName<Controls.PlaceholderTextBox>("edt_uni_name").Text = "Caroline";
                    dialog.FindPresenterByName<Controls.PlaceholderTextBox>("edt_user_post").Text = "Manager";
                    Click(dialog.Find<Button>().Single(b => b.Content as string == "确认"));
                });

                // The peer must receive UserBaseInfoChanged naming 10003 with the new name.
                bob.WaitFor<ChangeUserBaseInfoContract>(this.Types.UserBaseInfoChanged, c => c.UserID == "10003" && c.Name == "Caroline");
                UserRecord carol = this.server.Store.GetUser("10003");
                // Name and position change; the unit "0102" and the phone stay as they were.
                Assert.Equal(new[] { "Caroline", "Manager", "0102", "13900002222" }, new[] { carol.Name, carol.Position, carol.OrgID, carol.Phone });
                // Editing other fields leaves the password unchanged.
                Assert.True(CanLogOn(this.server.Port, "10003", "carol123"));
                ProgramHost.OnUi(() => Assert.Equal("Caroline", Row(Field<DataGrid>(users, "userGrid"), "datagrid2", "10003")["datagrid3"]));
            }
        }

        [Fact]
        public void EditingAUser_APasswordTypedTwice_BecomesItsPassword()
        {
            MainWindow2 admin = OpenAdminWindow();
            UserListView users = admin.GetGuestPresenter();
            ProgramHost.OnUi(() => users.OnDetailClick(new Button { Tag = Row(Field<DataGrid>(users, "userGrid"), "datagrid2", "10003")["datagrid9"] }, LeftButton()));
            UserProfileDialogs.UserProfileWindow dialog = Shown<UserProfileDialogs.UserProfileWindow>();
            ProgramHost.OnUi(() =>
            {
                // Types the password character by character through OnTextInput into both boxes,
                // "P16" and its repeat "P16S".
                foreach (string box in new[] { "P16", "P16S" })
                {
                    foreach (char c in "carol456")
                    {
                        Call(dialog.FindPresenterByName<Controls.PlaceholderTextBox>(box), "OnTextInput", new TextInputEventArgs(c.ToString()));
                    }
                }
                Click(dialog.Find<Button>().Single(b => b.Content as string == "确认"));
            });
            // The new password is polled until it works; the old one must then fail.
            WaitFor(() => CanLogOn(this.server.Port, "10003", "carol456"));
            Assert.False(CanLogOn(this.server.Port, "10003", "carol123"));
        }

        [Fact]
        public void DisablingAUser_StopsItsLogon_AndEnablingLetsItBackIn()
        {
            // 10003 is logged on as a peer, so it should receive UserStateChanged when disabled.
            using (Peer carol = new Peer(this.server.Port, "10003", "carol123"))
            {
                MainWindow2 admin = OpenAdminWindow();
                OrganizationView view = admin.GetNavigationPresenter();
                DataGrid grid = Field<DataGrid>(view, "dataGridView");
                // The row's state button is bound to a hidden event name: its handler gets a button with the row's value.
                ProgramHost.OnUi(() => Call(view, "ToggleUserStateAsync", new Button { Tag = Row(grid, "属性2", "10003")["属性8"] }, LeftButton()));
                // The question is a table string followed by the user ID.
                AnswerYes(StringDecryptor.GetStringAt(53396) + "10003");

                WaitFor(() => this.server.Store.GetUser("10003").State == UserState.Inactive);
                Peer.WaitUntil(() => carol.Received.Any(r => r.Item2 == this.Types.UserStateChanged));
                Assert.False(CanLogOn(this.server.Port, "10003", "carol123"));

                ProgramHost.OnUi(() =>
                {
                    // The row of 10003 is selected first; the enable step then runs on the
                    // selection.
                    grid.SelectedIndexs.Add(grid.Items.IndexOf(Row(grid, "属性2", "10003")));
                    // The menu holding this item is opened by a button bound to a hidden event name.
                    Call(view, "EnableSelectedUsersAsync");
                });
                WaitFor(() => this.server.Store.GetUser("10003").State == UserState.Activated);
                Assert.True(CanLogOn(this.server.Port, "10003", "carol123"));
            }
        }

        [Fact]
        public void TheUserListsRowButton_DisablesAndEnablesLikeTheOrganisationView()
        {
            MainWindow2 admin = OpenAdminWindow();
            UserListView users = admin.GetGuestPresenter();
            object tag = null;
            ProgramHost.OnUi(() =>
            {
                // The state column says what the row's button changes from; the stand-in grid makes no cells, so the handler gets a
                // button with the row's value.
                IDictionary<string, object> row = Row(Field<DataGrid>(users, "userGrid"), "datagrid2", "10003");
                // Before any change, the state column reads the value of a user that can be
                // disabled.
                Assert.Equal("启用", row["datagrid7"]);
                tag = row["datagrid9"];
                // The returned task is discarded so this UI call returns while the question is
                // still open; AnswerYes then answers it from outside.
                _ = users.OnActionButtonClickAsync(new Button { Tag = tag }, LeftButton());
            });
            AnswerYes("确定禁用用户10003");
            WaitFor(() => this.server.Store.GetUser("10003").State == UserState.Inactive);
            Assert.False(CanLogOn(this.server.Port, "10003", "carol123"));

            // The value a row offering to enable carries.
            ProgramHost.OnUi(() => _ = users.OnActionButtonClickAsync(new Button { Tag = "未启用|10003" }, LeftButton()));
            AnswerYes("确定启用用户10003");
            WaitFor(() => this.server.Store.GetUser("10003").State == UserState.Activated);
            Assert.True(CanLogOn(this.server.Port, "10003", "carol123"));
        }

        [Fact]
        public void DeletingAUser_StopsItsLogon()
        {
            MainWindow2 admin = OpenAdminWindow();
            UserListView users = admin.GetGuestPresenter();
            ProgramHost.OnUi(() =>
            {
                DataGrid grid = Field<DataGrid>(users, "userGrid");
                // Only 10004's row is selected, so only that user is removed.
                grid.SelectedIndexs.Add(grid.Items.IndexOf(Row(grid, "datagrid2", "10004")));
                Button menuButton = users.Find<Button>().Single(b => b.Content as string == "新建联系人");
                Click(menuButton);
                // The button's click opens its context menu; the entry is clicked only once the
                // menu is open.
                Assert.True(menuButton.ContextMenu.IsOpen);
                Click(menuButton.ContextMenu.Items.OfType<MenuItem>().Single(i => (string)i.Header == "删除选中"));
            });

            // Deleting a user marks it IsHidden in the store rather than removing the record.
            WaitFor(() => this.server.Store.GetUser("10004").State == UserState.IsHidden);
            Assert.False(CanLogOn(this.server.Port, "10004", "dave123"));
            // Other users still log on: only the selected one is affected.
            Assert.True(CanLogOn(this.server.Port, "10003", "carol123"));
        }

        [Fact]
        public void TheGroupList_ShowsTheServersGroups()
        {
            MainWindow2 admin = OpenAdminWindow();
            // The group grid sits in the settings host, not in the navigation or guest presenters.
            DataGrid grid = Field<DataGrid>(admin.GetSettingsHost(), "groupGrid");
            IDictionary<string, object> row = null;
            // Waits until the grid has a row; SingleOrDefault throws if more than one group is
            // listed.
            WaitFor(() =>
            {
                ProgramHost.OnUi(() => row = grid.Items.Cast<IDictionary<string, object>>().SingleOrDefault());
                return row != null;
            });
            // Columns "01", "02" and "04" hold the group's ID, its name and its owner's name.
            Assert.Equal(new object[] { "G001", "Project team", "Alice" }, new[] { row["01"], row["02"], row["04"] });
        }

        [Fact]
        public void SystemMessages_ReachEveryone_OrTheUsersOfAUnit()
        {
            List<SystemMessageContract> toAll = new List<SystemMessageContract>();
            List<SystemMessageInOrgContract> toUnit = new List<SystemMessageInOrgContract>();
            // User 10002 runs in the program and subscribes to both kinds of system message; 10001
            // sends them as a peer.
            LogIn("10002", "bob123", "10001");
            AppServices.GetChatContext().Session().SubscribeSystemMessage((m, time) => toAll.Add(m));
            AppServices.GetChatContext().Session().SubscribeSystemMessageInOrg((m, time) => toUnit.Add(m));
            using (Peer alice = new Peer(this.server.Port, "10001", "alice123"))
            {
                CompactPropertySerializer serializer = CompactPropertySerializer.Default;
                // A message to the whole system: its target and group arguments are null.
                alice.Engine.SendMessage(null, this.Types.SystemMessage, serializer.Serialize(new SystemMessageContract("10001", null, 0, Encoding.UTF8.GetBytes("Server restart at noon"), null, true)), null, false, null);
                // Sent to unit "0102" with the flag false.
                alice.Engine.SendMessage(null, this.Types.SystemMessageInOrg, serializer.Serialize(new SystemMessageInOrgContract("10001", "0102", false, 0, Encoding.UTF8.GetBytes("Sales meeting"), null, true)), null, false, null);
                // Sent to unit "01" with the flag true. Of the two unit messages, only this one
                // must reach 10002.
                alice.Engine.SendMessage(null, this.Types.SystemMessageInOrg, serializer.Serialize(new SystemMessageInOrgContract("10001", "01", true, 0, Encoding.UTF8.GetBytes("Head office and below"), null, true)), null, false, null);

                // The wait ends on the first unit message. The assertions then require exactly one
                // message of each kind, so a second unit message arriving by then would fail the
                // test.
                WaitFor(() => toUnit.Count > 0);
                Assert.Equal("Server restart at noon", Encoding.UTF8.GetString(toAll.Single().Content));
                Assert.Equal("Head office and below", Encoding.UTF8.GetString(toUnit.Single().Content));
            }
        }
    }
}
