using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ChatServer;
using Client2;
using Contacts;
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

        private TalkBaseInfoTypes Types { get { return this.talkHandlers.InfoTypes; } }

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
    }
}
