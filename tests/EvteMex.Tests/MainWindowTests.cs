using System;
using System.Collections.Generic;
using System.Linq;
using Client2;
using CPF;
using CPF.Controls;
using EvteMex.Flat.Linux.Views;
using TalkBase;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// The main window once a user has logged in: own status, contact lists, search, what waited
    /// while the user was away, and the server's pushes. The main window finds most of its parts by
    /// hidden names while its element tree names them in plain text; where a job's path meets such
    /// a part, the test hands the window the part its tree made, through the window's own setter.
    /// </summary>
    public class MainWindowTests : ProgramTest
    {
        private static void Click(UIElement element)
        {
            element.RaiseEvent(new RoutedEventArgs(element), "Click");
        }

        [Fact]
        public void StatusMenu_SendsTheChosenStatusToTheContacts()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ProgramHost.OnUi(() =>
                {
                    // The menu button's command is bound to a hidden event name: its handler opens the menu.
                    Call(main, "ToggleFlatMenu", null, null);
                    ContextMenu menu = Field<ContextMenu>(main, "MessageContextMenu");
                    Assert.True(menu.IsOpen);
                    Click(menu.Items.OfType<MenuItem>().Single(i => (string)i.Header == "忙碌"));
                });
                bob.WaitFor<UserStatusChangedContract>(this.Types.UserStatusChanged, c => c.UserID == "10001" && c.NewStatus == (int)UserStatus.Busy);
                Assert.Equal(UserStatus.Busy, AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus);
            }
        }

        [Fact]
        public void ContactLists_AreFilledFromTheChatCore_AndTheUserCardShowsTheUser()
        {
            MainWindow main = LogIn("10001", "alice123", "10003");
            ProgramHost.OnUi(() =>
            {
                // Initialize fills the lists through parts found by hidden names; the tree's own parts are filled the same way.
                FriendTree.FriendListControl friends = main.FindPresenterByName<FriendTree.FriendListControl>("DefaultBorder");
                friends.LoadFriends();
                main.GetSessionHost().LoadGroups();
                OrgTree.OrgTreeControl org = main.FindPresenterByName<OrgTree.OrgTreeControl>("PART_SearchSideGrid");
                org.LoadOrganizations(true);
            });
            ProgramHost.OnUi(() =>
            {
                FriendTree.FriendListControl friends = main.FindPresenterByName<FriendTree.FriendListControl>("DefaultBorder");
                Dictionary<string, string[]> catalogs = ((FriendListModels.FriendListModel)friends.DataContext).FriendListModelList
                    .ToDictionary(c => c.CatalogName, c => c.UserList.Select(u => u.UserID).ToArray());
                Assert.Equal(new[] { "默认分组", "My friends", "群聊" }, catalogs.Keys);
                Assert.Equal(new[] { "10001" }, catalogs["默认分组"]);
                Assert.Equal(new[] { "10002", "10003" }, catalogs["My friends"].OrderBy(id => id));

                GroupModels.GroupModel groups = main.GetSessionHost().groupTree.Items.Cast<GroupModels.GroupModel>().Single();
                Assert.Equal(new[] { "G001" }, groups.GroupList.Select(g => g.GroupID));

                OrgTree.OrgTreeControl org = main.FindPresenterByName<OrgTree.OrgTreeControl>("PART_SearchSideGrid");
                App.OrganizationModels.ContactModel root = Field<App.Organizations.OrgTreeViewModel>(org, "viewModel").OrganizationList.Single();
                Assert.Equal("Head office", root.Name);
                Assert.Equal(new[] { "Development", "Sales", "Alice" }, root.OrgModelList.Select(n => n.Name));
                Assert.Equal(new[] { "Bob" }, root.OrgModelList[0].OrgModelList.Select(n => n.Name));

                // The account button's handler stops at TogglePanels, whose footer grid a hidden name leaves
                // null; the card is made the way the handler makes it.
                EvteMex.Flat.Linux.Controls.Templates.UserInfoMenu card = new EvteMex.Flat.Linux.Controls.Templates.UserInfoMenu(new Contacts.MemberItem(User("10001")));
                Assert.Equal("Alice", Field<Contacts.MemberItem>(card, "user").Name);
                Assert.Equal("Head office", Field<string>(card, "orgFullName"));
            });
        }

        [Fact]
        public void SearchBox_FindsContactsByIdOrName_AndGroupsOnTheGroupPage()
        {
            MainWindow main = LogIn("10001", "alice123", "10003");
            ProgramHost.OnUi(() =>
            {
                UserListViews.UserListControl results = Search(main, " Car ");
                Assert.Equal(new[] { "10003" }, results.MemberListBox.Items.Cast<Contacts.MemberItem>().Select(m => m.UserID));

                main.SetCurrentViewState(Resources.StringDecryptor.GetStringAt(14714));
                Search(main, "Proj");
                Contacts.MemberItem group = results.MemberListBox.Items.Cast<Contacts.MemberItem>().Single();
                Assert.Equal("G001", group.UserID);
                Assert.Equal("Alice", group.Phone);
                Assert.Equal("3", group.OrgFullName);

                // An empty keyword clears the results.
                Search(main, "  ");
                Assert.Empty(results.MemberListBox.Items);
            });
        }

        [Fact]
        public void MessagesSentWhileAway_AreStoredAtLogin_AndNewOnesCountAsUnread()
        {
            // Alice has used the program here before: her chat record file exists (without one the
            // recent list is not filled from the records), made as InitializeUserSession names it.
            System.IO.Directory.CreateDirectory(EvteMex.Flat.Linux.SystemSettings.SystemSettingsDir);
            new SqliteChatRecordPersister2(EvteMex.Flat.Linux.SystemSettings.SystemSettingsDir + "10001" + Resources.StringDecryptor.GetStringAt(19630));
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                ChatMessageRecord chat = bob.SendChat(this.Types, "10001", "while you were away", false);
                ChatMessageRecord groupChat = bob.SendChat(this.Types, "G001", "team news", true);
                bob.Flush(this.Types);
                MainWindow main = LogIn("10001", "alice123", "10003");

                // GetOfflineMessage and GetGroupOfflineMessage at the start: both records are in the local chat records.
                Assert.Equal("while you were away", AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(chat.GUID).ContentString);
                Assert.Equal("G001", AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(groupChat.GUID).AudienceID);

                // The recent list and the unread dot are found by hidden names: the window gets its tree's own.
                RecentChats.RecentChatPanel recent = main.FindPresenterByName<RecentChats.RecentChatPanel>("PART_RecentAccountGrid");
                ProgramHost.OnUi(() =>
                {
                    main.SetMessageHistory(recent);
                    main.OnlineStatusDot = main.FindPresenterByName<CPF.Shapes.Ellipse>("PART_messageIndicator");
                });
                // On the UI thread, as the window's start calls it: the recent list it refreshes is changed there.
                Assert.True(ProgramHost.Invoke(() => (bool)Call(main, "LoadUnreadMessages")));
                WaitFor(() => ProgramHost.Invoke(() => recent.GetTopItemIds(10).OrderBy(id => id).SequenceEqual(new[] { "10002", "G001" })));

                bob.SendChat(this.Types, "10001", "are you there?", false);
                WaitFor(() => ProgramHost.Invoke(() => recent.GetUnreadCounts().Get("10002")) == 1);
                ProgramHost.OnUi(() => Assert.Equal(Visibility.Visible, main.OnlineStatusDot.Visibility));
            }
        }

        [Fact]
        public void AContactsChanges_ReachTheChatCore_AndTheFriendList()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                FriendTree.FriendListControl friends = main.FindPresenterByName<FriendTree.FriendListControl>("DefaultBorder");
                ProgramHost.OnUi(() =>
                {
                    friends.LoadFriends();
                    // The chat core tells the window's detail panels first; they are found by hidden names: the window gets its tree's own.
                    main.ConversationListView = main.FindPresenterByName<ChatInfo.Views.ChatInfoPanel>("PART_InitRightPage");
                    main.ReceivedNotices = main.FindPresenterByName<ChatInfo.Views.ChatInfoPanel>("PART_SearchRightGrid");
                    main.SentNotices = main.FindPresenterByName<ChatInfo.Views.ChatInfoPanel>("PART_LoadingRightGrid");
                });

                ESPlus.Serialization.CompactPropertySerializer serializer = ESPlus.Serialization.CompactPropertySerializer.Default;
                bob.Engine.SendMessage(null, this.Types.ChangeMyBaseInfo, serializer.Serialize(new ChangeUserBaseInfoContract("10002", "Robert", "On call", "0101", "Lead")), "", true, null);
                bob.Engine.SendMessage(null, this.Types.ChangeMyHeadImage, serializer.Serialize(new ChangeHeadImageContract("10002", 3, null)), null, true, null);
                bob.Engine.SendMessage(null, this.Types.ChangeMyBusinessInfo, serializer.Serialize(new ChangeUserBusinessInfoContract("10002", new Dictionary<string, string> { { "Room", "4.12" } }, true, true)), null, false, null);
                bob.Engine.CustomizeOutter.Send(this.Types.ChangeStatus, BitConverter.GetBytes((int)UserStatus.Leave));

                WaitFor(() => User("10002").UserStatus == UserStatus.Leave);
                CydebexUser robert = User("10002");
                Assert.Equal(new object[] { "Robert", "On call", "Lead", 3, "4.12" }, new object[] { robert.Name, robert.Signature, robert.Position, robert.HeadImageIndex, robert.BusinessInfo["Room"] });
                Assert.Equal(3, robert.Version);

                // The session bridge was handed a null friend list (a hidden name): its handler's step is taken on the tree's list.
                ProgramHost.OnUi(() => friends.OnUserStatusChanged(robert));
                WaitFor(() => ProgramHost.Invoke(() => ((FriendListModels.FriendListModel)friends.DataContext).FriendListModelList
                    .SelectMany(c => c.UserList).Any(u => u.UserID == "10002" && u.Name == "Robert" && u.UserStatus == UserStatus.Leave)));
            }
        }

        [Fact]
        public void TheUsersOtherDevice_ComingAndGoing_ShowsInTheTrayText()
        {
            MainWindow main = LogIn("10001", "alice123", "10003");
            CPF.Controls.NotifyIcon tray = Field<CPF.Controls.NotifyIcon>(main, "TrayIcon");
            using (System.Net.Sockets.TcpClient phone = new System.Net.Sockets.TcpClient("127.0.0.1", this.server.Port))
            {
                new ESFramework.Wire.Frame { Kind = ESFramework.Wire.FrameKind.Logon, SourceUserID = "10001", Tag = ESBasic.Security.SecurityHelper.MD5String2("alice123"), ClientType = ESFramework.ClientType.Android }.WriteTo(phone.GetStream());
                Assert.Equal(ESFramework.Wire.FrameKind.LogonReply, ESFramework.Wire.Frame.ReadFrom(phone.GetStream()).Kind);
                WaitFor(() => ProgramHost.Invoke(() => tray.Text) == "EvteMex - Android online");
            }
            WaitFor(() => ProgramHost.Invoke(() => tray.Text) == "EvteMex - Android offline");
            Assert.True(AppServices.GetRapidPassiveEngine().Connected);
        }

        /// <summary>Starts the program in a process of its own (ProgramProbe) and waits until its main window is up.</summary>
        private System.Diagnostics.Process StartProgramProcess(string userID, string password, string then)
        {
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? Environment.ProcessPath)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            foreach (string arg in new[] { typeof(ProgramProbe).Assembly.Location, this.server.Port.ToString(), userID, password, then })
            {
                info.ArgumentList.Add(arg);
            }
            System.Diagnostics.Process program = System.Diagnostics.Process.Start(info);
            string line;
            while ((line = program.StandardOutput.ReadLine()) != "ready")
            {
                Assert.True(line != null, "The program ended before its main window was up.");
            }
            return program;
        }

        [Fact]
        public void CloseButton_ClosesTheEngineAndEndsTheProgram()
        {
            using (System.Diagnostics.Process program = this.StartProgramProcess("10002", "bob123", "close"))
            {
                Assert.True(program.WaitForExit((int)ProgramHost.Timeout.TotalMilliseconds));
                Assert.Equal(137, program.ExitCode); // killed, as the main window's closing ends the process
                WaitFor(() => !this.server.IsOnline("10002"));
            }
        }

        [Fact]
        public void ASecondLoginOfTheSameUser_PushesTheFirstOut_AndEndsItsProgram()
        {
            using (System.Diagnostics.Process program = this.StartProgramProcess("10002", "bob123", "wait"))
            using (Peer second = new Peer(this.server.Port, "10002", "bob123"))
            {
                Assert.True(program.WaitForExit((int)ProgramHost.Timeout.TotalMilliseconds));
                Assert.Equal(137, program.ExitCode); // killed, as the main window's closing ends the process
                Assert.Single(this.server.GetSessions("10002"));
            }
        }
    }
}
