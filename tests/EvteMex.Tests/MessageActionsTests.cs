using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Client2;
using CPF.Controls;
using ChatMessageBubbles;
using ChatPanels;
using EvteMex.Flat.Linux.Views;
using TalkBase;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// The actions on a message item and the chat history. An item's menu (EditorContextMenu) opens
    /// on a right click, but each of its entries binds its command to a hidden event name: the
    /// tests do what an entry's handler does, calling the item's action.
    /// </summary>
    public class MessageActionsTests : ProgramTest
    {
        private TalkBaseInfoTypes Types { get { return this.talkHandlers.InfoTypes; } }

        private static ChatMessageRecord LocalRecord(string guid)
        {
            return AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(guid);
        }

        private static T Window<T>() where T : Window
        {
            T window = null;
            WaitFor(() => (window = CPF.Platform.Application.Windows.OfType<T>().LastOrDefault(w => !w.IsClosed)) != null);
            return window;
        }

        /// <summary>Types the text into the open chat and sends it; hands back the record the friend gets.</summary>
        private ChatMessageRecord Say(ChatPanel panel, Peer friend, string text)
        {
            ProgramHost.OnUi(() =>
            {
                Type(panel.GetInputBox(), text);
                PressEnter(panel.GetInputBox());
            });
            return friend.WaitFor<ChatMessageRecord>(this.Types.Chat, r => r.ContentString == text);
        }

        [Fact]
        public void Delete_TheMessageIsGoneFromTheViewAndTheLocalRecords()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                ChatMessageRecord hello = bob.SendChat(this.Types, "10001", "delete me", false);
                ChatMessageBubble bubble = Item<ChatMessageBubble>(panel, hello.GUID);
                WaitFor(() => LocalRecord(hello.GUID) != null);
                ProgramHost.OnUi(() => bubble.ExecutePrimaryAction());
                DeleteMsgPrompt prompt = Window<DeleteMsgPrompt>();
                // The prompt's delete button binds its command to a hidden event name: its handler is called.
                ProgramHost.OnUi(() => Call(prompt, "DeleteMsg"));
                Assert.True(prompt.IsClosed);
                Assert.Null(LocalRecord(hello.GUID));
                Assert.DoesNotContain(panel.GetMessageList(), i => i.Title() == hello.GUID);
            }
        }

        [Fact]
        public void Recall_TheFriendIsToldAndTheCopyBecomesANotice_AndTheFriendsRecallReplacesTheUsersCopy()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                ChatMessageRecord sent = Say(panel, bob, "oops");
                ChatMessageBubble bubble = Item<ChatMessageBubble>(panel, sent.GUID);
                ProgramHost.OnUi(() => bubble.ExecuteFirstAction());
                Peer.WaitUntil(() => bob.Received.Any(r => r.Item2 == this.Types.RecallMessage && Encoding.UTF8.GetString(r.Item3) == sent.GUID));
                Assert.Null(LocalRecord(sent.GUID));
                Assert.DoesNotContain(panel.GetMessageList(), i => i.Title() == sent.GUID);
                Assert.DoesNotContain(Field<List<ChatMessageRecord>>(this.talkHandlers, "chatRecords"), r => r.GUID == sent.GUID);

                ChatMessageRecord wrong = bob.SendChat(this.Types, "10001", "wrong", false);
                Item<ChatMessageBubble>(panel, wrong.GUID);
                int count = panel.GetMessageList().Count;
                // Bob's client recalls as the chat core does (TalkService.RecallMessage).
                bob.Engine.SendMessage(null, this.Types.RecallMessage, Encoding.UTF8.GetBytes(wrong.GUID), "10001", true, null);
                WaitFor(() => !panel.GetMessageList().Any(i => i.Title() == wrong.GUID));
                Assert.Equal(count, panel.GetMessageList().Count);
            }
        }

        [Fact]
        public void Copy_PutsTheMessagesTextOnTheClipboard()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                ChatMessageRecord hello = bob.SendChat(this.Types, "10001", "copy me", false);
                ChatMessageBubble bubble = Item<ChatMessageBubble>(panel, hello.GUID);
                WaitFor(() => LocalRecord(hello.GUID) != null);
                ProgramHost.OnUi(() => bubble.ExecuteSecondAction());
                Assert.Equal("copy me", CPF.Input.Clipboard.GetData(CPF.Input.DataFormat.Text));
            }
        }
    }
}
