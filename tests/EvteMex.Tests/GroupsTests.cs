using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ChatServer;
using Client2;
using Contacts;
using EvteMex;
using CPF;
using CPF.Controls;
using ESPlus.Serialization;
using EvteMex.Flat.Linux.Views;
using TalkBase;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// Groups: create, details, rename and announcement, members, quit and dissolve, join and the
    /// creator's requests page, bans. The other member is a Peer, which also keeps the group
    /// broadcasts the server sends it.
    /// </summary>
    public class GroupsTests : ProgramTest
    {
        /// <summary>The windows earlier tests left open.</summary>
        private readonly HashSet<Window> earlier = new HashSet<Window>(CPF.Platform.Application.Windows);

        private GroupRecord Stored(string groupID)
        {
            return this.server.Store.GetGroup(groupID);
        }

        /// <summary>A second user who also keeps the group broadcasts (ContactsOutter.BroadcastReceived) with what it receives.</summary>
        private Peer Member(string userID, string password)
        {
            Peer peer = new Peer(this.server.Port, userID, password);
            peer.Engine.ContactsOutter.BroadcastReceived += (broadcaster, clientType, groupID, type, content, tag) => peer.Received.Enqueue(Tuple.Create(broadcaster, type, content));
            return peer;
        }

        /// <summary>Waits for the open window of this type that the program showed in this test.</summary>
        private T Shown<T>(Func<T, bool> accept = null) where T : Window
        {
            T found = null;
            WaitFor(() =>
            {
                ProgramHost.OnUi(() => found = CPF.Platform.Application.Windows.OfType<T>().LastOrDefault(w => !this.earlier.Contains(w) && (accept == null || accept(w))));
                return found != null;
            });
            return found;
        }

        /// <summary>
        /// Opens the create-group dialog as ShowCreateGroupDialog does (the handler stops first at
        /// TogglePanels, whose footer grid is a hidden name). Its OnInitialized builds the group ID
        /// with hidden number formats and stops there: the test goes on from the next line, with
        /// an ID of its own, listing the users as the dialog does through the window's friend list
        /// (a hidden name: the window gets its tree's own).
        /// </summary>
        private static CreateGroup OpenCreateGroup(MainWindow main, string groupID)
        {
            CreateGroup dialog = null;
            ProgramHost.OnUi(() =>
            {
                main.SetSession(main.FindPresenterByName<FriendTree.FriendListControl>("DefaultBorder"));
                dialog = new CreateGroup();
                dialog.RefreshOnClose = true;
                main.SetGroupCreator(dialog);
                Assert.IsType<FormatException>(Record.Exception(() => { dialog.ShowDialog((Window)null); }));
                typeof(CreateGroup).GetField("groupId", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(dialog, groupID);
                dialog.allMembers = new Collection<MemberItem>();
                dialog.allMembers.AddRange(main.GetSession().GetAllUsers().Where(u => u.ID != "10001").Select(u => new MemberItem(u)));
                Field<ListBox>(dialog, "friendListBox").Items = dialog.allMembers;
            });
            return dialog;
        }

        /// <summary>Ticks the user in the dialog's list, names the group and presses OK (its command is bound to a hidden event name: its handler is called).</summary>
        private static void Create(CreateGroup dialog, string memberID, string name)
        {
            ProgramHost.OnUi(() =>
            {
                ListBox friends = Field<ListBox>(dialog, "friendListBox");
                friends.SelectedIndexs.Add(dialog.allMembers.IndexOf(dialog.allMembers.Find(m => m.ID == memberID)));
                friends.RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "MouseUp");
                Field<TextBox>(dialog, "groupNameTextBox").Text = name;
                Call(dialog, "OnOkClick", null, null);
            });
        }

        [Fact]
        public void Create_TheGroupIsKeptWithThePickedMembers_WhoAreToldTheyWerePulledIn()
        {
            using (Peer bob = this.Member("10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                CreateGroup dialog = OpenCreateGroup(main, "G100");
                Create(dialog, "10002", "Lunch");

                ManageGroupMembersNotifyContract notice = bob.WaitFor<ManageGroupMembersNotifyContract>(this.Types.PulledIntoGroupNotify);
                Assert.Equal("G100", notice.GroupID);
                GroupRecord kept = this.Stored("G100");
                Assert.Equal(new object[] { "Lunch", "10001", "10001" }, new object[] { kept.Name, kept.CreatorID, notice.OperatorID });
                Assert.Equal(new[] { "10001", "10002" }, kept.Members);
                Assert.Equal(new[] { "10002" }, notice.GuestList);
                Assert.Contains("G100", AppServices.GetChatContext().GetTalkDirectory().GetSelf().GroupList);
                ProgramHost.OnUi(() =>
                {
                    Assert.True(dialog.IsClosed);
                    GroupModels.GroupModel groups = main.GetSessionHost().groupTree.Items.Cast<GroupModels.GroupModel>().Single();
                    Assert.Contains("G100", groups.GroupList.Select(g => g.GroupID));
                });
            }
        }

        [Fact]
        public void Create_AnEmptyNameIsRefused()
        {
            MainWindow main = LogIn("10001", "alice123", "10003");
            CreateGroup dialog = OpenCreateGroup(main, "G100");
            Create(dialog, "10002", " ");

            Shown<MessageDialogs.MessageDialog>(d => d.FindPresenterByName<TextBlock>(Resources.StringDecryptor.GetStringAt(20738))?.Text == Resources.StringDecryptor.GetStringAt(5504));
            ProgramHost.OnUi(() => Assert.False(dialog.IsClosed));
            Assert.Null(this.Stored("G100"));
        }

        [Fact]
        public void Create_AMemberPickedThroughTheSearchAndRemoved_StaysOut()
        {
            MainWindow main = LogIn("10001", "alice123", "10003");
            CreateGroup dialog = OpenCreateGroup(main, "G100");
            ProgramHost.OnUi(() =>
            {
                ListBox friends = Field<ListBox>(dialog, "friendListBox");
                friends.RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "MouseUp");
                // The search box and the result rows' selection are hidden names: their handlers are called.
                Call(dialog, "OnSearchTextChanged", new TextBox { Text = "Bob" }, EventArgs.Empty);
                Call(dialog, "OnSearchItemSelected", new ListBoxItem { DataContext = Field<Collection<MemberItem>>(dialog, "searchResults").Single(), IsSelected = true }, null);
                Call(dialog, "OnSearchTextChanged", new TextBox { Text = "" }, EventArgs.Empty);
                dialog.OnRemoveMemberClick(new Button { Tag = "10002" }, null);
                friends.RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "MouseUp");
                Assert.Empty(Field<Collection<MemberItem>>(dialog, "selectedMembers"));
            });
        }

        /// <summary>
        /// Opens the group's chat and its side panel. The group name's click (OnOpenDetailsClick) stops at the chat panel, a hidden
        /// name, and GroupDetsils at ChatContainer and at its extra entries' images (hidden paths): the panel is made as they make
        /// it, with the members GroupDetsils lists, for the chat the window has open (PendingMessage, as OpenGroupChat sets it).
        /// </summary>
        private static EvteMex.Flat.Linux.Controls.GroupDetails OpenDetails(MainWindow main, string groupID)
        {
            OpenChat(main, groupID);
            EvteMex.Flat.Linux.Controls.GroupDetails details = null;
            ProgramHost.OnUi(() =>
            {
                main.PendingMessage = groupID;
                EvteMex.Flat.Linux.Controls.FlatChatGroupBox box = main.GetGroupChatBoxes().Get(groupID);
                box.viewModel.UserList = new Collection<MemberItem>();
                box.viewModel.UserList.AddRange(box.group.MemberList.Select(id => new MemberItem(AppServices.GetChatContext().GetTalkDirectory().GetUser(id))));
                MainWindow.AppConfig = box.viewModel;
                details = new EvteMex.Flat.Linux.Controls.GroupDetails { Width = 250, DataContext = MainWindow.AppConfig, IsOwner = MainWindow.IsGroupCreator(box.group), IsCompact = true };
                main.Children.Add(details);
            });
            return details;
        }

        /// <summary>
        /// Presses the side panel's quit or delete button and answers the question (its yes and no buttons are bound to hidden event
        /// names: their handlers are called). The panels close through the footer grid, a hidden name: the test gives the window one,
        /// shown, and tells whether it was closed. After a yes the handler stops first at the chat container, a hidden name.
        /// </summary>
        private bool QuitOrDelete(EvteMex.Flat.Linux.Controls.GroupDetails details, string text, bool yes = true)
        {
            Grid footer = new Grid { Visibility = Visibility.Visible };
            MainWindow.FooterGrid = footer;
            ProgramHost.OnUi(() =>
            {
                Button button = details.Find<Button>().Single(b => b.Content as string == text);
                button.RaiseEvent(new RoutedEventArgs(button), "Click");
            });
            MessageDialogs.MessageDialog confirm = this.Shown<MessageDialogs.MessageDialog>(d => Field<object>(d, "dialogKind").ToString() == "yesNo");
            ProgramHost.OnUi(() => Call(confirm, yes ? "CancelButton_Click" : "NoButton_Click"));
            bool closed = ProgramHost.Invoke(() => footer.Visibility == Visibility.Collapsed);
            MainWindow.FooterGrid = null;
            return closed;
        }

        [Fact]
        public void Details_TheInfoWindowThePanelAndTheSidePanel_ShowTheGroupAsTheServerHasIt()
        {
            MainWindow main = LogIn("10001", "alice123", "10003");
            CydebexGroup group = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup("G001", false);
            ProgramHost.OnUi(() =>
            {
                // As the admin's group list and a request row open it.
                GroupInfo.GroupInfoWindow info = new GroupInfo.GroupInfoWindow(group);
                info.ShowDialog(null);
                Assert.Equal(new[] { "G001", "Project team", "Alice", "Welcome to the team." }, new[] { "groupIdText", "groupNameText", "creatorNameText", "announceText" }.Select(f => Field<TextBlock>(info, f).Text));
                // The member list binds its items through hidden names, so it shows none; the members are in its data.
                Assert.Equal(new[] { "10001", "10002", "10003" }, ((UserListModels.UserListModel)info.DataContext).UserList.Select(m => m.ID));

                ChatInfo.Views.ChatInfoPanel panel = ShowGroupInfo(main, group);
                Assert.Equal(new[] { "Project team", "Welcome to the team.", "Alice", "3" }, new[] { "nameText", "signatureText", "phoneText", "orgText" }.Select(f => Field<TextBlock>(panel, f).Text));
                // A friend shown after the group gets the user's labels and mode back.
                panel.ShowUser(new MemberItem(AppServices.GetChatContext().GetTalkDirectory().GetUser("10002")));
                Assert.False(Field<bool>(panel, "isGroup"));
                Assert.Equal(Resources.StringDecryptor.GetStringAt(45516), Field<TextBlock>(panel, "commentLabel").Text);
            });

            EvteMex.Flat.Linux.Controls.GroupDetails details = OpenDetails(main, "G001");
            ProgramHost.OnUi(() =>
            {
                Assert.Equal(new[] { "Project team", "Welcome to the team.", "Alice" }, new[] { "__CreateName", "__AnnouceTextBlock", "__GroupChatTextBlock" }.Select(f => Field<TextBlock>(details, f).Text));
                Assert.Equal(new[] { "10001", "10002", "10003" }, Field<App.Layout.WrapListBox>(details, "__ShowMemberList").Items.Cast<MemberItem>().Select(m => m.ID));
            });
        }

        [Fact]
        public void Details_AnAnnouncementSetInTheSidePanel_StaysWhenTheOwnerRenamesTheGroup()
        {
            this.Stored("G001").Announce = "";
            MainWindow main = LogIn("10001", "alice123", "10003");
            EvteMex.Flat.Linux.Controls.GroupDetails details = OpenDetails(main, "G001");
            // The announcement's click is bound to a hidden event name, and so is the dialog's edit button.
            ProgramHost.OnUi(() =>
            {
                Assert.Equal("暂未设置", Field<TextBlock>(details, "__AnnouceTextBlock").Text);
                Call(details, "OnAnnounceClick", null, null);
            });
            EditGroupAnnouce announce = this.Shown<EditGroupAnnouce>();
            ProgramHost.OnUi(() =>
            {
                Field<TextBox>(announce, "txtAnnouce").Text = "Ship on Friday.";
                Field<Button>(announce, "btn_Del").RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "MouseUp");
            });
            WaitFor(() => this.Stored("G001").Announce == "Ship on Friday.");
            // The name box, left after an edit, sends the name with the announcement shown.
            ProgramHost.OnUi(() =>
            {
                Field<TextBox>(details, "__EditNameTextBox").Text = "Release team";
                Call(details, "EditGroupNameLostFocus");
            });
            WaitFor(() => this.Stored("G001").Name == "Release team");
            Assert.Equal("Ship on Friday.", this.Stored("G001").Announce);
        }

        /// <summary>The group page's detail panel is found by a hidden name: the window gets its tree's own and shows the group in it.</summary>
        private static ChatInfo.Views.ChatInfoPanel ShowGroupInfo(MainWindow main, CydebexGroup group)
        {
            main.SentNotices = main.FindPresenterByName<ChatInfo.Views.ChatInfoPanel>("PART_LoadingRightGrid");
            main.ShowGroupInfo(group);
            return main.SentNotices;
        }

        [Fact]
        public void RenameAndAnnouncement_AreKeptByTheServer_AndReachTheMembers()
        {
            using (Peer bob = this.Member("10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                OpenChat(main, "G001");
                ProgramHost.OnUi(() =>
                {
                    // The admin's group list, in the organisation window that the main window's menu opens (the menu button's command is a
                    // hidden event name; the window's users come through its friend list, a hidden name: it gets its tree's own).
                    main.SetSession(main.FindPresenterByName<FriendTree.FriendListControl>("DefaultBorder"));
                    Call(main, "ToggleFlatMenu", null, null);
                    MenuItem item = Field<ContextMenu>(main, "MessageContextMenu").Items.OfType<MenuItem>().Single(i => (string)i.Header == "组织管理");
                    item.RaiseEvent(new RoutedEventArgs(item), "Click");
                    // A row's edit button opens the dialog; the stand-in grid makes no cells, so the handler gets a button holding the row's ID.
                    main.GetCurrentUserProfile().GetSettingsHost().OpenGroupDialog(new Button { Tag = "G001" }, null);
                });
                GroupDialogs.GroupEditDialog edit = this.Shown<GroupDialogs.GroupEditDialog>();
                ProgramHost.OnUi(() =>
                {
                    Field<TextBox>(edit, "groupNameTextBox").Text = "Release team ";
                    // The save button's command is bound to a hidden event name: its handler is called.
                    Call(edit, "SaveButton_Click", null, null);
                    Assert.True(edit.IsClosed);
                });
                ChangeGroupInfoContract renamed = bob.WaitFor<ChangeGroupInfoContract>(this.Types.GroupInfoChanged);
                Assert.Equal(new[] { "G001", "Release team", "Welcome to the team.", "10001" }, new[] { renamed.GroupID, renamed.GroupName, renamed.Announce, renamed.OperatorID });
                Assert.Equal("Release team", this.Stored("G001").Name);
                // The open group chat shows the new name (MainWindow.RefreshUserDisplay).
                WaitFor(() => ProgramHost.Invoke(() => main.GetGroupChatBoxes().Get("G001").nameBlock.Text) == "Release team");

                ProgramHost.OnUi(() =>
                {
                    // The group page's announcement: its click is bound to a hidden event name, and so is the dialog's edit button.
                    Call(ShowGroupInfo(main, AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup("G001", false)), "SignatureText_Click", null, null);
                });
                EditGroupAnnouce announce = this.Shown<EditGroupAnnouce>();
                ProgramHost.OnUi(() =>
                {
                    Field<TextBox>(announce, "txtAnnouce").Text = "Ship on Friday.";
                    Field<Button>(announce, "btn_Del").RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "MouseUp");
                    Assert.True(announce.IsClosed);
                });
                bob.WaitFor<ChangeGroupInfoContract>(this.Types.GroupInfoChanged, c => c.Announce == "Ship on Friday." && c.GroupName == "Release team");
                Assert.Equal("Ship on Friday.", this.Stored("G001").Announce);
                Assert.Equal("Ship on Friday.", AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup("G001", false).Announce);

                // The group page's name box, left after an edit, renames the group too (its ID is in the label's Tag).
                ProgramHost.OnUi(() =>
                {
                    ChatInfo.Views.ChatInfoPanel panel = ShowGroupInfo(main, AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup("G001", false));
                    Field<TextBox>(panel, "commentBox").Text = "Ship team";
                    Call(panel, "CommentBox_LostFocus", null, null);
                });
                bob.WaitFor<ChangeGroupInfoContract>(this.Types.GroupInfoChanged, c => c.GroupName == "Ship team");
                Assert.Equal("Ship team", this.Stored("G001").Name);
            }
        }

        [Fact]
        public void AdminGroupList_ItsPageButtonsGoToTheFirstPreviousNextAndLastPage_AndItsRefreshReloadsIt()
        {
            for (int i = 0; i < 20; i++)
            {
                this.server.Store.Groups.Add(new GroupRecord { GroupID = "G2" + i.ToString("00"), Name = "Team " + i, CreatorID = "10002", Members = { "10002" } });
            }
            GroupViews.GroupListView groups = OpenAdminWindow().GetSettingsHost();
            ProgramHost.OnUi(() =>
            {
                groups.LoadGroups(null);
                // 21 groups, ten a page: pages 0 to 2. The buttons are told apart by their names (their tooltips: 首页, 末页, 上一页, 下一页).
                Func<string, string> press = name =>
                {
                    groups.Find<Button>().Single(b => b.Name == name).RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "MouseLeftButtonUp");
                    return Field<TextBlock>(groups, "pageLabel").Text;
                };
                Assert.Equal(new[] { "总计3页", "总计2页", "总计1页", "总计2页" }, new[] { press("down"), press("previous_page"), press("up"), press("next_page") });
                press("down");
                // Refreshed from the last page after 15 of the groups are gone: one page is left.
                this.server.Store.Groups.RemoveRange(6, 15);
                Button refresh = groups.Find<Button>().Single(b => b.Content as string == "刷新列表");
                refresh.RaiseEvent(new RoutedEventArgs(refresh), "Click");
                Assert.Equal("总计1页", Field<TextBlock>(groups, "pageLabel").Text);
                Assert.Equal(6, Field<DataGrid>(groups, "groupGrid").Items.Count);
            });
        }

        [Fact]
        public void AdminGroupList_AGroupPickedOnAPage_StaysPickedAcrossPages_AndABatchDeleteTakesItOnce()
        {
            for (int i = 0; i < 20; i++)
            {
                this.server.Store.Groups.Add(new GroupRecord { GroupID = "G2" + i.ToString("00"), Name = "Team " + i, CreatorID = "10002", Members = { "10002" } });
            }
            GroupViews.GroupListView groups = OpenAdminWindow().GetSettingsHost();
            string picked = null;
            // The window loads the groups on a thread of its own: the first page is picked from once that load is done.
            DataGrid grid = ProgramHost.Invoke(() => Field<DataGrid>(groups, "groupGrid"));
            WaitFor(() => ProgramHost.Invoke(() => grid.Items?.Count == 10));
            ProgramHost.OnUi(() =>
            {
                picked = Field<List<CydebexGroup>>(groups, "pageGroups")[1].ID;
                grid.SelectedIndexs.Add(1);
                foreach (string name in new[] { "next_page", "next_page", "up" })
                {
                    groups.Find<Button>().Single(b => b.Name == name).RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "MouseLeftButtonUp");
                }
                Assert.Equal(new[] { 1 }, grid.SelectedIndexs.ToArray());
            });

            // Nothing binds DelGroupsAsync: the test calls it, once with the group picked and once with nothing picked.
            System.Threading.Tasks.Task deleting = ProgramHost.Invoke(() => (System.Threading.Tasks.Task)Call(groups, "DelGroupsAsync"));
            WaitFor(() => deleting.IsCompleted);
            WaitFor(() => this.Stored(picked) == null);
            Assert.Equal(20, this.server.Store.Groups.Count);
            deleting = ProgramHost.Invoke(() => (System.Threading.Tasks.Task)Call(groups, "DelGroupsAsync"));
            WaitFor(() => deleting.IsCompleted);
            this.Shown<MessageDialogs.MessageDialog>(d => d.FindPresenterByName<TextBlock>(Resources.StringDecryptor.GetStringAt(20738))?.Text == "请至少勾选一个消除项");
        }

        /// <summary>
        /// Opens the member dialog from the group's info window (its add and remove pictures are bound to hidden event names: their
        /// handlers are called), picks the member and confirms. The dialog lists the users through the main window's friend list,
        /// a hidden name: the window gets its tree's own.
        /// </summary>
        private void EditMembers(MainWindow main, GroupInfo.GroupInfoWindow info, bool adding, string memberID)
        {
            EditGroupMember dialog = null;
            ProgramHost.OnUi(() =>
            {
                main.SetSession(main.FindPresenterByName<FriendTree.FriendListControl>("DefaultBorder"));
                Call(info, adding ? "AddMembersPicture_Click" : "RemoveMembersPicture_Click", null, null);
                dialog = CPF.Platform.Application.Windows.OfType<EditGroupMember>().Single(w => !w.IsClosed);
                ListBox candidates = Field<ListBox>(dialog, "candidateListBox");
                candidates.SelectedIndexs.Add(dialog.AllCandidates.IndexOf(dialog.AllCandidates.Find(m => m.ID == memberID)));
                candidates.RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "MouseUp");
                Button confirm = dialog.Find<Button>().Single(b => b.Content as string == "确定" && b.Name != "EMC8Bts9l4");
                confirm.RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "MouseDown");
                Assert.True(dialog.IsClosed);
            });
        }

        [Fact]
        public void Members_RemovedAndAdded_AreKeptByTheServer_AndTheMembersAreTold()
        {
            using (Peer bob = this.Member("10002", "bob123"))
            using (Peer carol = this.Member("10003", "carol123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                GroupInfo.GroupInfoWindow info = null;
                ProgramHost.OnUi(() =>
                {
                    info = new GroupInfo.GroupInfoWindow(AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup("G001", false));
                    info.ShowDialog(null);
                });

                this.EditMembers(main, info, false, "10003");
                ManageGroupMembersNotifyContract removed = carol.WaitFor<ManageGroupMembersNotifyContract>(this.Types.RemovedFromGroupNotify);
                Assert.Equal(new[] { "G001", "10001", "10003" }, new[] { removed.GroupID, removed.OperatorID, removed.GuestList.Single() });
                bob.WaitFor<ManageGroupMembersNotifyContract>(this.Types.RemovedFromGroupNotify);
                Assert.Equal(new[] { "10001", "10002" }, this.Stored("G001").Members);
                // Closed, the member dialog has the info window reload the group from the server.
                ProgramHost.OnUi(() => Assert.Equal(new[] { "10001", "10002" }, ((UserListModels.UserListModel)info.DataContext).UserList.Select(m => m.ID)));

                this.EditMembers(main, info, true, "10003");
                ManageGroupMembersNotifyContract pulled = carol.WaitFor<ManageGroupMembersNotifyContract>(this.Types.PulledIntoGroupNotify);
                Assert.Equal(new[] { "G001", "10001", "10003" }, new[] { pulled.GroupID, pulled.OperatorID, pulled.GuestList.Single() });
                bob.WaitFor<ManageGroupMembersNotifyContract>(this.Types.PulledIntoGroupNotify);
                Assert.Equal(new[] { "10001", "10002", "10003" }, this.Stored("G001").Members);
                ProgramHost.OnUi(() => Assert.Equal(new[] { "10001", "10002", "10003" }, ((UserListModels.UserListModel)info.DataContext).UserList.Select(m => m.ID)));
            }
        }

        [Fact]
        public void Quit_TheCreatorLeavesTheGroup_AndTheMembersLeftAreTold()
        {
            using (Peer bob = this.Member("10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                // Answered no, nothing changes and the panels stay.
                Assert.False(this.QuitOrDelete(OpenDetails(main, "G001"), "退出群组", false));
                Assert.Equal(new[] { "10001", "10002", "10003" }, this.Stored("G001").Members);
                this.QuitOrDelete(OpenDetails(main, "G001"), "退出群组");

                Peer.WaitUntil(() => bob.Received.Any(r => r.Item2 == this.Types.SomeoneQuitGroup && Encoding.UTF8.GetString(r.Item3) == "10001"));
                Assert.Equal(new[] { "10002", "10003" }, this.Stored("G001").Members);
                Assert.DoesNotContain("G001", AppServices.GetChatContext().GetTalkDirectory().GetSelf().GroupList);
                Assert.DoesNotContain(AppServices.GetChatContext().GetTalkDirectory().GetAllGroups(), g => g.ID == "G001");
                ProgramHost.OnUi(() => Assert.DoesNotContain(main.GetSessionHost().groupTree.Items.Cast<GroupModels.GroupModel>().SelectMany(m => m.GroupList), g => g.GroupID == "G001"));
            }
        }

        [Fact]
        public void Dissolve_AMembersDeleteEndsTheGroup_AndTheOthersAreTold()
        {
            using (Peer alice = this.Member("10001", "alice123"))
            {
                MainWindow main = LogIn("10002", "bob123", "10001");
                this.QuitOrDelete(OpenDetails(main, "G001"), "删除群组");

                Peer.WaitUntil(() => alice.Received.Any(r => r.Item2 == this.Types.GroupDeleted && Encoding.UTF8.GetString(r.Item3) == "10002"));
                Assert.Null(this.Stored("G001"));
                // Its chat is still open here while the user belongs to the group no more.
                ProgramHost.OnUi(() => Assert.True(main.IsDissolvedGroup("G001")));
            }
        }

        [Fact]
        public void Join_TheSearchFindsUsersAndGroupsBeyondTheContacts_AndTheFoundGroupsCreatorGetsTheRequest()
        {
            // Dave, whose one contact is Bob, sees the organisation on this test's server: the search lists its users.
            this.server.Store.GetUser("10004").OrgEnabled = true;
            using (Peer alice = this.Member("10001", "alice123"))
            {
                MainWindow main = LogIn("10004", "dave123", "10002");
                ProgramHost.OnUi(() =>
                {
                    UserListViews.UserListControl results = Search(main, "10003");
                    Assert.Equal(new[] { "Carol" }, results.MemberListBox.Items.Cast<MemberItem>().Select(m => m.Name));

                    // On the group page: a group Dave is not in, made by Alice, who is no contact of his either.
                    main.SetCurrentViewState(Resources.StringDecryptor.GetStringAt(14714));
                    Search(main, "Proj");
                    MemberItem found = results.MemberListBox.Items.Cast<MemberItem>().Single();
                    Assert.Equal(new object[] { "G001", "Alice", "搜索群没加入" }, new object[] { found.UserID, found.Phone, found.Tag });

                    // Picking it shows it in the group page's panel (a hidden name: the window gets its tree's own), whose
                    // button, bound to a hidden event name, offers to join.
                    main.SentNotices = main.FindPresenterByName<ChatInfo.Views.ChatInfoPanel>("PART_LoadingRightGrid");
                    results.MemberListBox.ItemElements().Single().RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "MouseUp");
                    Assert.Equal(Resources.StringDecryptor.GetStringAt(45952), Field<Button>(main.SentNotices, "sendButton").Content);
                    Call(main.SentNotices, "SendButton_Click", null, null);
                });
                GroupJoinDialogs.GroupJoinDialog dialog = this.Shown<GroupJoinDialogs.GroupJoinDialog>();
                ProgramHost.OnUi(() =>
                {
                    Assert.Equal(new[] { "Project team", "Alice" }, new[] { "lb_Name", "tb_Mastername" }.Select(f => Field<TextBox>(dialog, f).Text));
                    Field<TextBox>(dialog, "tb_title").Text = "Dave from sales";
                    Button ask = dialog.Find<Button>().Single(b => b.Content as string == "修改");
                    ask.RaiseEvent(new RoutedEventArgs(ask), "Click");
                    Assert.True(dialog.IsClosed);
                });

                RequestAddGroupContract request = alice.WaitFor<RequestAddGroupContract>(this.Types.RequestAddGroup);
                Assert.Equal(new[] { "10004", "G001", "Dave from sales" }, new[] { request.RequesterID, request.GroupID, request.Comment });
                AddGroupRequest kept = Field<List<AddGroupRequest>>(this.talkHandlers, "groupRequests").Single();
                Assert.Equal(new object[] { "10004", "G001", "10001", (int)RequsetType.N }, new object[] { kept.RequesterID, kept.GroupID, kept.AccepterID, kept.State });
            }
        }

        [Fact]
        public void Join_TheCreatorAcceptsOnTheRequestsPage_AndTheAskerJoins()
        {
            using (Peer dave = this.Member("10004", "dave123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                // Dave asks as the client does (TalkService.RequestAddGroup).
                dave.Engine.SendMessage(null, this.Types.RequestAddGroup, CompactPropertySerializer.Default.Serialize(new RequestAddGroupContract("10004", "G001", "Let me in")), null, true, null);
                WaitFor(() => Field<List<AddGroupRequest>>(this.talkHandlers, "groupRequests").Count == 1);
                App.Requests.ContactRequestItem row = null;
                ProgramHost.OnUi(() =>
                {
                    // UpdateRecentList, which opens the page, stops first at the recent list the window finds by a hidden name: the test
                    // makes and shows the page as it does.
                    if (main.GetVerificationPanel() == null) main.SetVerificationPanel(new VerifyMsg());
                    main.GetVerificationPanel().SetVisibility(Visibility.Visible);
                });
                WaitFor(() =>
                {
                    ProgramHost.OnUi(() => Field<Dictionary<string, App.Requests.ContactRequestItem>>(main.GetVerificationPanel(), "items").TryGetValue("10004" + "G001", out row));
                    return row != null;
                });
                ProgramHost.OnUi(() =>
                {
                    Assert.Equal("Let me in", Field<TextBlock>(row, "lblMsg").Text);
                    Field<Button>(row, "btnAccept").PerformClick();
                    Assert.Equal("已同意", Field<TextBlock>(row, "lblTips").Text);
                });

                HandleAddGroupRequestContract answer = dave.WaitFor<HandleAddGroupRequestContract>(this.Types.HandleAddGroupRequest);
                Assert.Equal(new object[] { "10004", "G001", true }, new object[] { answer.RequesterID, answer.GroupID, answer.IsAgreed });
                Assert.Equal(new[] { "10001", "10002", "10003", "10004" }, this.Stored("G001").Members);
                Assert.Equal((int)RequsetType.Y, Field<List<AddGroupRequest>>(this.talkHandlers, "groupRequests").Single().State);
                WaitFor(() => AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup("G001", false).MemberList.Contains("10004"));
            }
        }

        private static List<string> Heard(Peer peer, TalkBaseInfoTypes types)
        {
            return peer.Received.Where(r => r.Item2 == types.GroupChat).Select(r => CompactPropertySerializer.Default.Deserialize<ChatMessageRecord>(r.Item3, 0).ContentString).ToList();
        }

        [Fact]
        public void Bans_ABannedMemberOrAWholeBannedGroupIsNotHeard_UntilTheBanIsLifted()
        {
            using (Peer bob = this.Member("10002", "bob123"))
            using (Peer carol = this.Member("10003", "carol123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                // Nothing in the program's windows calls the bans: the chat core's own calls are made, as the group's creator.
                ChatClient.TalkService<CydebexUser, CydebexGroup, CydebexOrganization> session = AppServices.GetChatContext().Session();
                session.BanGroupUser("G001", "10002", "Too loud", 10);
                GroupBan4UserContract ban = bob.WaitFor<GroupBan4UserContract>(this.Types.GroupBan4User);
                Assert.Equal(new object[] { "G001", "10001", "10002", 10.0 }, new object[] { ban.GroupID, ban.OperatorID, ban.UserID, ban.Minutes });
                Assert.Equal(new[] { "10002" }, session.GetGroupBans("G001").Select(b => b.UserID));
                // The banned member's client asks again when it opens the group, and is told again.
                bob.Engine.SendMessage(null, this.Types.CheckGroupBan4CurrentUser, null, "G001", false, null);
                Peer.WaitUntil(() => bob.Received.Count(r => r.Item2 == this.Types.GroupBan4User) == 2);
                bob.SendChat(this.Types, "G001", "banned", true);
                bob.Flush(this.Types);

                session.RemoveGroupBanForUser("G001", "10002");
                Assert.Equal("10002", bob.WaitFor<RemoveGroupBan4UserContract>(this.Types.RemoveGroupBan4User).UserID);
                Assert.Empty(session.GetGroupBans("G001"));
                bob.SendChat(this.Types, "G001", "heard", true);
                carol.WaitFor<ChatMessageRecord>(this.Types.GroupChat, r => r.ContentString == "heard");

                session.BanGroup("G001");
                Peer.WaitUntil(() => carol.Received.Any(r => r.Item2 == this.Types.GroupBan4Group && r.Item1 == "10001"));
                Assert.True(session.IsAllGroupBanned("G001"));
                bob.SendChat(this.Types, "G001", "group banned", true);
                bob.Flush(this.Types);
                // The creator is still heard.
                ProgramHost.OnUi(() => session.SendGroupChatMessage("G001", new ChatBoxContent2("creator"), ""));
                carol.WaitFor<ChatMessageRecord>(this.Types.GroupChat, r => r.ContentString == "creator");

                session.RemoveGroupBan("G001");
                Peer.WaitUntil(() => carol.Received.Any(r => r.Item2 == this.Types.RemoveGroupBan4Group));
                Assert.False(session.IsAllGroupBanned("G001"));
                bob.SendChat(this.Types, "G001", "heard again", true);
                carol.WaitFor<ChatMessageRecord>(this.Types.GroupChat, r => r.ContentString == "heard again");
                Assert.Equal(new[] { "heard", "creator", "heard again" }, Heard(carol, this.Types));
            }
        }
    }
}
