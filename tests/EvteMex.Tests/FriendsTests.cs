using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Requests;
using CatalogModels;
using ChatServer;
using Client2;
using Contacts;
using CPF;
using CPF.Controls;
using ESPlus.Serialization;
using EvteMex.Flat.Linux.Views;
using FriendDialogs;
using FriendRequestDialogs;
using FriendTree;
using TalkBase;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// Friends: asking to add one, the requests page and its answers, catalogs, remark names,
    /// deleting a friend. The main window finds its friend list by a hidden name and its tree's
    /// items are bound through a hidden name, so no row can be selected: where a job starts from a
    /// selected row, the test carries it on with what the handler does after the selection.
    /// </summary>
    public class FriendsTests : ProgramTest
    {
        /// <summary>The windows earlier tests left open.</summary>
        private readonly HashSet<Window> earlier = new HashSet<Window>(CPF.Platform.Application.Windows);

        private UserRecord Stored(string userID)
        {
            return this.server.Store.GetUser(userID);
        }

        private static CydebexUser User(string userID)
        {
            return AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(userID);
        }

        /// <summary>The window finds its friend list by a hidden name: the test hands it the one its tree made and fills it as Initialize does.</summary>
        private static FriendListControl FriendList(MainWindow main)
        {
            FriendListControl list = null;
            ProgramHost.OnUi(() =>
            {
                list = main.FindPresenterByName<FriendListControl>("DefaultBorder");
                main.SetSession(list);
                list.LoadFriends();
            });
            return list;
        }

        private static List<string> Members(FriendListControl list, string catalog)
        {
            List<string> ids = null;
            ProgramHost.OnUi(() => ids = Field<Collection<CatalogItem>>(list, "_bindingFriendList").Where(c => c.CatalogName == catalog).SelectMany(c => c.UserList.Select(u => u.ID)).ToList());
            return ids;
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

        private static void Raise(UIElement element, string eventName)
        {
            element.RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), eventName);
        }

        /// <summary>Opens a user's card as a request row does and presses its add button.</summary>
        private static void AskFromCard(string userID)
        {
            ProgramHost.OnUi(() =>
            {
                FriendRequestWindow card = new FriendRequestWindow(User(userID), false);
                card.ShowDialog(null);
                Field<Button>(card, "btn_im").PerformClick();
            });
        }

        [Fact]
        public void AskToAdd_TheRequestReachesTheOtherUser_WhoseAgreementPutsHimInTheChosenCatalog()
        {
            using (Peer dave = new Peer(this.server.Port, "10004", "dave123"))
            {
                LogIn("10001", "alice123", "10003");
                AskFromCard("10004");
                ShareToFriendDialog dialog = Shown<ShareToFriendDialog>();
                ProgramHost.OnUi(() =>
                {
                    dialog.FindPresenterByName<TextBox>("tb_name").Text = "Hi Dave";
                    dialog.Find<Button>().Single(b => b.Content as string == "确定").PerformClick();
                });

                RequestAddFriendContract request = dave.WaitFor<RequestAddFriendContract>(this.Types.RequestAddFriend);
                Assert.Equal(new[] { "10001", "10004", "My friends", "Hi Dave" }, new[] { request.RequesterID, request.AccepterID, request.RequesterCatalogName, request.Comment });
                ProgramHost.OnUi(() => Assert.True(dialog.IsClosed));
                AddFriendRequest kept = Field<List<AddFriendRequest>>(this.talkHandlers, "friendRequests").Single();
                Assert.Equal(new object[] { "10001", "10004", (int)RequsetType.N }, new object[] { kept.RequesterID, kept.AccepterID, kept.State });

                // Dave agrees as the client does: Alice's chat core gets him in the catalog she chose.
                HandleAddFriendRequestContract answer = new HandleAddFriendRequestContract("10001", "10004", "Colleagues", true);
                dave.Engine.SendMessage(null, this.Types.HandleAddFriendRequest, CompactPropertySerializer.Default.Serialize(answer), "10001", true, null);
                WaitFor(() => AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetFriendCatalog("10004") == "My friends");
                Assert.Contains("10004", this.Stored("10001").Friends["My friends"]);
                Assert.Contains("10001", this.Stored("10004").Friends["Colleagues"]);
            }
        }

        [Fact]
        public void AskToAdd_SomeoneWhoBlacklistedTheUser_IsRefusedBeforeAnythingIsSent()
        {
            this.Stored("10004").Friends["黑名单"] = new List<string> { "10001" };
            LogIn("10001", "alice123", "10003");
            AskFromCard("10004");

            Shown<MessageDialogs.MessageDialog>(d => d.FindPresenterByName<TextBlock>(Resources.StringDecryptor.GetStringAt(20738))?.Text == Resources.StringDecryptor.GetStringAt(50850));
            ProgramHost.OnUi(() => Assert.Empty(CPF.Platform.Application.Windows.OfType<ShareToFriendDialog>().Except(this.earlier)));
            Assert.Empty(Field<List<AddFriendRequest>>(this.talkHandlers, "friendRequests"));
        }

        /// <summary>Dave asks Alice as the client does; Alice opens her requests page and answers on the row.</summary>
        private ContactRequestItem RequestRow(MainWindow main, Peer dave)
        {
            RequestAddFriendContract request = new RequestAddFriendContract("10004", "10001", "My friends", "Hi Alice");
            dave.Engine.SendMessage(null, this.Types.RequestAddFriend, CompactPropertySerializer.Default.Serialize(request), "10001", true, null);
            WaitFor(() => Field<List<AddFriendRequest>>(this.talkHandlers, "friendRequests").Count == 1);
            ProgramHost.OnUi(() =>
            {
                // UpdateRecentList, which opens the page, stops first at the recent list the window finds by a hidden name: the test makes and shows the page as it does.
                if (main.GetVerificationPanel() == null) main.SetVerificationPanel(new VerifyMsg());
                main.GetVerificationPanel().SetVisibility(Visibility.Visible);
            });
            ContactRequestItem row = null;
            WaitFor(() =>
            {
                ProgramHost.OnUi(() => Field<Dictionary<string, ContactRequestItem>>(main.GetVerificationPanel(), "items").TryGetValue("10004" + "10001", out row));
                return row != null;
            });
            return row;
        }

        [Fact]
        public void RequestsPage_AcceptingPutsEachUserInTheOthersCatalog()
        {
            using (Peer dave = new Peer(this.server.Port, "10004", "dave123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ContactRequestItem row = this.RequestRow(main, dave);
                ProgramHost.OnUi(() =>
                {
                    Assert.Equal("Hi Alice", Field<TextBlock>(row, "lblMsg").Text);
                    Field<Button>(row, "btnAccept").PerformClick();
                });

                CydebexUser added = dave.WaitFor<CydebexUser>(this.Types.FriendAddedNotify);
                Assert.Equal("10001", added.UserID);
                Assert.Contains("10004", this.Stored("10001").Friends["默认分组"]);
                Assert.Contains("10001", this.Stored("10004").Friends["My friends"]);
                Assert.Equal("默认分组", AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetFriendCatalog("10004"));
                ProgramHost.OnUi(() => Assert.Equal("已同意", Field<TextBlock>(row, "lblTips").Text));
            }
        }

        [Fact]
        public void RequestsPage_RefusingMakesNoFriends_AndTellsTheRequester()
        {
            using (Peer dave = new Peer(this.server.Port, "10004", "dave123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ContactRequestItem row = this.RequestRow(main, dave);
                ProgramHost.OnUi(() => Field<Button>(row, "btnRefuse").PerformClick());

                HandleAddFriendRequestContract answer = dave.WaitFor<HandleAddFriendRequestContract>(this.Types.HandleAddFriendRequest);
                Assert.False(answer.IsAgreed);
                Assert.Equal("10001", answer.AccepterID);
                Assert.Equal((int)RequsetType.R, Field<List<AddFriendRequest>>(this.talkHandlers, "friendRequests").Single().State);
                Assert.DoesNotContain("10004", this.Stored("10001").Friends.Values.SelectMany(ids => ids));
                Assert.DoesNotContain("10001", this.Stored("10004").Friends.Values.SelectMany(ids => ids));
            }
        }

        [Fact]
        public void Catalogs_AddRenameMoveAndRemove_AreKeptByTheServer()
        {
            MainWindow main = LogIn("10001", "alice123", "10003");
            FriendListControl list = FriendList(main);
            ProgramHost.OnUi(() => Raise(Field<ContextMenu>(list, "catalogmenu").Items.OfType<MenuItem>().Single(i => (string)i.Header == "创建分组"), "PointerPressed.Tunnel"));
            InputDialogs2.InputDialog add = Shown<InputDialogs2.InputDialog>();
            ProgramHost.OnUi(() =>
            {
                Field<TextBox>(add, "txtBox").Text = "Team";
                add.Find<Button>().Single(b => b.Content as string == "确认").PerformClick();
            });
            WaitFor(() => this.Stored("10001").Friends.ContainsKey("Team"));
            Assert.Empty(Members(list, "Team"));

            // Renaming, moving and removing start from the selected row, which the tree never has: the test does what each handler does after reading it.
            ProgramHost.OnUi(() => ShowAndAnswer(new InputDialogs2.InputDialog("Team"), main, dialog =>
            {
                Field<TextBox>(dialog, "txtBox").Text = "Project";
                dialog.Find<Button>().Single(b => b.Content as string == "确认").PerformClick();
                list.RenameCatalog("Team", dialog.EnteredText());
            }));
            WaitFor(() => this.Stored("10001").Friends.ContainsKey("Project") && !this.Stored("10001").Friends.ContainsKey("Team"));

            ProgramHost.OnUi(() => ShowAndAnswer(new ItemPicking.ItemPickerDialog("My friends", AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetFriendCatalogList()), main, picker =>
            {
                Field<ComboBox>(picker, "cbxVersion").SelectedValue = "Project";
                Raise(picker.Find<Button>().Single(b => b.Content as string == "确定"), "pointer_press");
                AppServices.GetChatContext().Session().MoveFriend2("10002", "My friends", picker.GetSelectedValue());
                list.MoveUserToCatalog("10002", "My friends", picker.GetSelectedValue());
            }));
            WaitFor(() => this.Stored("10001").Friends["Project"].Contains("10002"));
            Assert.Equal(new[] { "10003" }, this.Stored("10001").Friends["My friends"]);
            WaitFor(() => Members(list, "Project").SequenceEqual(new[] { "10002" }));

            ProgramHost.OnUi(() =>
            {
                list.RemoveCatalog("Project");
                AppServices.GetChatContext().Session().RemoveFriendCatalog("Project");
            });
            WaitFor(() => !this.Stored("10001").Friends.ContainsKey("Project"));
            Assert.Equal(new[] { "10002" }, this.Stored("10001").Friends["默认分组"]);
            Assert.Contains("10002", Members(list, "默认分组"));
        }

        /// <summary>Shows the dialog as the handlers do (ShowDialogCentered over the window) and runs the user's part on it.</summary>
        private static void ShowAndAnswer<T>(T dialog, Window owner, Action<T> use) where T : Window
        {
            Imaging.ControlExtensions.ShowDialogCentered(dialog, owner);
            use(dialog);
        }

        [Fact]
        public void Catalogs_AnEmptyNameIsRefused()
        {
            MainWindow main = LogIn("10001", "alice123", "10003");
            FriendListControl list = FriendList(main);
            ProgramHost.OnUi(() => Raise(Field<ContextMenu>(list, "catalogmenu").Items.OfType<MenuItem>().Single(i => (string)i.Header == "创建分组"), "PointerPressed.Tunnel"));
            InputDialogs2.InputDialog add = Shown<InputDialogs2.InputDialog>();
            ProgramHost.OnUi(() =>
            {
                Field<TextBox>(add, "txtBox").Text = "  ";
                add.Find<Button>().Single(b => b.Content as string == "确认").PerformClick();
                Assert.True(add.IsClosed);
            });
            Assert.Equal(new[] { "My friends" }, this.Stored("10001").Friends.Keys);
            ProgramHost.OnUi(() => Assert.Equal(new[] { "默认分组", "My friends", "群聊" }, Field<Collection<CatalogItem>>(list, "_bindingFriendList").Select(c => c.CatalogName)));
        }

        [Fact]
        public void RemarkName_FromTheFriendsCard_IsKeptByTheServer_AndShown()
        {
            LogIn("10001", "alice123", "10003");
            FriendRequestWindow card = null;
            ProgramHost.OnUi(() =>
            {
                card = new FriendRequestWindow(User("10002"), false);
                card.ShowDialog(null);
                // The edit button's command is bound to a hidden event name: its handler opens the dialog.
                Call(card, "OnEditCommentClick", null, null);
            });
            PasswordPrompt.PasswordDialog dialog = Shown<PasswordPrompt.PasswordDialog>();
            ProgramHost.OnUi(() =>
            {
                Assert.Equal("Bob", Field<TextBox>(dialog, "passwordTextBox").Text);
                Field<TextBox>(dialog, "passwordTextBox").Text = "Bobby";
                // Its confirm button's command is bound to a hidden event name too.
                Call(dialog, "ConfirmButton_Click", null, null);
            });

            WaitFor(() => this.Stored("10001").UnitCommentNames.ContainsKey("10002"));
            Assert.Equal("Bobby", this.Stored("10001").UnitCommentNames["10002"]);
            Assert.Equal("Bobby", User("10002").DisplayName);
            ProgramHost.OnUi(() => Assert.Equal("Bobby", Field<TextBlock>(card, "txtUserNo").Text));
        }

        [Fact]
        public void DeleteFriend_EndsTheFriendshipOnBothSides_AndTellsTheOtherUser()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                FriendListControl list = FriendList(main);
                WaitFor(() => Members(list, "My friends").Contains("10002"));
                // The menu's delete reads the selected row, which the tree never has: the test hands DeleteFriendAsync the friend, as the search list's delete does.
                ProgramHost.OnUi(() => list.DeleteFriendAsync(new MemberItem(User("10002"))));
                MessageDialogs.MessageDialog confirm = Shown<MessageDialogs.MessageDialog>(d => Field<object>(d, "dialogKind").ToString() == "yesNo");
                // Its yes button's command is bound to a hidden event name: its handler answers yes.
                ProgramHost.OnUi(() => Call(confirm, "CancelButton_Click"));

                Peer.WaitUntil(() => bob.Received.Any(r => r.Item2 == this.Types.FriendRemovedNotify && Encoding.UTF8.GetString(r.Item3) == "10001"));
                Assert.DoesNotContain("10002", this.Stored("10001").Friends.Values.SelectMany(ids => ids));
                Assert.DoesNotContain("10001", this.Stored("10002").Friends.Values.SelectMany(ids => ids));
                Assert.False(AppServices.GetChatContext().GetTalkDirectory().GetSelf().IsFriend("10002"));
                WaitFor(() => !Members(list, "My friends").Contains("10002"));
            }
        }

        [Fact]
        public void SendCard_TheFriendsCardReachesTheChosenFriend()
        {
            using (Peer carol = new Peer(this.server.Port, "10003", "carol123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ForwardMsg dialog = null;
                ProgramHost.OnUi(() =>
                {
                    // The dialog lists the recent chats, which the window finds by a hidden name: the test hands it the list its tree made.
                    main.SetMessageHistory(main.FindPresenterByName<RecentChats.RecentChatPanel>("PART_RecentAccountGrid"));
                    // The friend list's send-card menu reads the selected row, which the tree never has: the test makes the dialog as SendCard does.
                    dialog = new ForwardMsg("10002", true, null);
                    dialog.ShowDialog(null);
                    Field<Controls.PlaceholderTextBox>(dialog, "searchBox").Text = "10003";
                    // The found row's and the send button's commands are bound to hidden names: the test calls their handlers.
                    ListBoxItem row = Field<ListBox>(dialog, "userResultList").ItemElements().Single();
                    row.IsSelected = true;
                    Call(dialog, "OnUserResultClick", row, new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left));
                    Call(dialog, "SureBtnDown");
                    Assert.True(dialog.IsClosed);
                });

                ChatMessageRecord card = carol.WaitFor<ChatMessageRecord>(this.Types.PersonCardMessage);
                Assert.Equal(new object[] { "10001", "10003", 4, "10002" }, new object[] { card.SpeakerID, card.AudienceID, card.ChatMessageType, card.ContentString });
                Assert.NotNull(AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(card.GUID));
            }
        }

        [Fact]
        public void Profile_TheCardAndTheProfileWindowShowTheUsersDataAsTheServerHasIt()
        {
            UserRecord carol = this.Stored("10003");
            carol.Signature = "Sales first";
            carol.Phone = "13800138000";
            carol.Position = "Manager";
            MainWindow main = LogIn("10001", "alice123", "10003");
            ProgramHost.OnUi(() =>
            {
                // A chat member's head button opens the card; the test hands it a button to stand by.
                main.ShowUserInfoMenu("10003", new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), new Button());
                EvteMex.Flat.Linux.Controls.Templates.UserInfoMenu card = Field<EvteMex.Flat.Linux.Controls.Templates.UserInfoMenu>(main, "UserInfoPopup");
                List<string> texts = card.Find<TextBlock>().Select(t => t.Text).ToList();
                Assert.Equal(new[] { "Carol", "10003", "13800138000" }, texts.Where(t => new[] { "Carol", "10003", "13800138000" }.Contains(t)));
                // The card's organisation part: each label, and the value beside it.
                Assert.Equal(new[] { "所属组织:", "Head office/Sales", "职位:", "Manager" }, card.FindPresenterByName<Grid>("orgInfo").Children.Cast<TextBlock>().Select(t => t.Text));

                // The organisation view opens the profile window for a user of its tree so.
                UserProfileDialogs.UserProfileWindow profile = new UserProfileDialogs.UserProfileWindow(AppServices.GetChatContext().GetTalkDirectory().GetUser("10003"), null);
                profile.ShowDialog();
                Assert.Equal(new[] { "10003", "Carol", "Sales first", "13800138000", "Manager" },
                    new[] { "edt_uni_id", "edt_uni_name", "edt_uni_signature", "P17", "edt_user_post" }.Select(n => profile.FindPresenterByName<Controls.PlaceholderTextBox>(n).Text));
                profile.Find<Button>().Single(b => b.Content as string == "取消").PerformClick();
                Assert.True(profile.IsClosed);
            });
        }
    }
}
