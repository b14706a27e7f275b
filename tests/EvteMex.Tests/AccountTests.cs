using System;
using System.Linq;
using Client2;
using CPF;
using CPF.Controls;
using EvteMex.Flat.Linux;
using EvteMex.Flat.Linux.Views;
using TalkBase;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// The user's own account: personal data, head image, password, phone and settings from the
    /// main window's menu, and registration and the password reset.
    /// </summary>
    public class AccountTests : ProgramTest
    {
        private TalkBaseInfoTypes Types { get { return this.talkHandlers.InfoTypes; } }

        private static void Raise(UIElement element, string eventName)
        {
            element.RaiseEvent(new RoutedEventArgs(element), eventName);
        }

        /// <summary>Opens the main window's menu (its handler, which a hidden event name binds) and clicks the item; hands back the window it opens.</summary>
        private static T OpenFromMenu<T>(MainWindow main, string header) where T : Window
        {
            Call(main, "ToggleFlatMenu", null, null);
            Raise(Field<ContextMenu>(main, "MessageContextMenu").Items.OfType<MenuItem>().Single(i => (string)i.Header == header), "Click");
            return CPF.Platform.Application.Windows.OfType<T>().Last();
        }

        /// <summary>
        /// A change of the user's own data is shown on the window's detail panels and its head
        /// picture, which it finds by hidden names: the window gets its tree's own.
        /// </summary>
        private static void HandOwnDataParts(MainWindow main)
        {
            main.LogoPicture = main.FindPresenterByName<Picture>("PART_PortraitPicture");
            main.ConversationListView = main.FindPresenterByName<ChatInfo.Views.ChatInfoPanel>("PART_InitRightPage");
            main.ReceivedNotices = main.FindPresenterByName<ChatInfo.Views.ChatInfoPanel>("PART_SearchRightGrid");
            main.SentNotices = main.FindPresenterByName<ChatInfo.Views.ChatInfoPanel>("PART_LoadingRightGrid");
        }

        private static Button ButtonIn(UIElement panel, string content)
        {
            return panel.Find<Button>().Single(b => content.Equals(b.Content));
        }

        [Fact]
        public void MyAccount_KeepsTheNewNameAndSignature_AndTellsTheContacts()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ProgramHost.OnUi(() =>
                {
                    HandOwnDataParts(main);
                    SystemSetUP settings = OpenFromMenu<SystemSetUP>(main, "系统设置");
                    Assert.Equal("Alice", settings.FindPresenterByName<Controls.PlaceholderTextBox>("userText").Text);
                    settings.FindPresenterByName<Controls.PlaceholderTextBox>("userText").Text = "Alicia";
                    settings.FindPresenterByName<Controls.PlaceholderTextBox>("signText").Text = "Back on Monday";
                    Raise(ButtonIn(settings.FindPresenterByName<StackPanel>("AccountDetail"), "保存"), "Click");
                    Assert.True(settings.IsClosed);
                });
                ChangeUserBaseInfoContract told = bob.WaitFor<ChangeUserBaseInfoContract>(this.Types.UserBaseInfoChanged, c => c.UserID == "10001");
                Assert.Equal("Alicia", told.Name);
                Assert.Equal("Back on Monday", told.Signature);
                Assert.Equal("Alicia", this.server.Store.GetUser("10001").Name);
                Assert.Equal("Alicia", AppServices.GetChatContext().GetTalkDirectory().GetSelf().Name);
            }
        }
    }
}
