using System;
using System.Collections.Generic;
using System.Linq;
using Client2;
using CPF;
using CPF.Controls;
using CPF.Input;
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
        private TalkBaseInfoTypes Types { get { return this.talkHandlers.InfoTypes; } }

        private static CydebexUser User(string userID)
        {
            return AppServices.GetChatContext().GetTalkDirectory().GetUser(userID);
        }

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
    }
}
