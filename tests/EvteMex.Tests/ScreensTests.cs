using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using CPF.Controls;
using EvteMex.Flat.Linux.Views;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// First-commit screens where the program has a place for them. A file dragged onto the open
    /// chat: MainWindow.OnDragOver finds the chat in ChatContainer, a hidden name, so the test goes
    /// on with what OnDragOver calls (SendFileToChatBox), which asks with DragFileSelWindows first;
    /// that window's buttons are bound to hidden event names, so the test calls their handlers.
    /// </summary>
    public class ScreensTests : ProgramTest, IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("screens-test-").FullName;

        public new void Dispose()
        {
            base.Dispose();
            Directory.Delete(this.dir, true);
        }

        /// <summary>Drops the file on the chat as OnDragOver does and hands back the question it opens.</summary>
        private DragFileSelWindows Drop(MainWindow main, ChatSessions.ChatSession chat, string name)
        {
            string path = Path.Combine(this.dir, name);
            File.WriteAllText(path, name);
            ProgramHost.OnUi(() => Call(main, "SendFileToChatBox", path, chat));
            DragFileSelWindows ask = null;
            WaitFor(() => (ask = ProgramHost.Invoke(() => CPF.Platform.Application.Windows.OfType<DragFileSelWindows>().SingleOrDefault())) != null);
            return ask;
        }

        [Fact]
        public void FileDroppedOnAChat_IsSentOnlyWhenTheQuestionIsAnsweredOK()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                ConcurrentQueue<string> offered = new ConcurrentQueue<string>();
                bob.Engine.FileOutter.FileRequestReceived += p =>
                {
                    offered.Enqueue(p.ProjectName);
                    bob.Engine.FileOutter.RejectFile(p.ProjectID);
                };
                MainWindow main = LogIn("10001", "alice123", "10003");
                OpenChat(main, "10002");
                ChatSessions.ChatSession chat = ProgramHost.Invoke(() => main.GetChatBoxes().Get("10002"));

                // The question shows the friend and the file; cancelled, it sends nothing.
                DragFileSelWindows ask = Drop(main, chat, "kept.txt");
                ProgramHost.OnUi(() =>
                {
                    Assert.Contains(ask.Find<TextBlock>(), t => t.Text == "Bob");
                    Assert.Contains(ask.Find<global::Controls.PlaceholderTextBox>(), t => t.Text == "kept.txt");
                    Call(ask, "CancelButton_Click", null, null);
                });
                WaitFor(() => ProgramHost.Invoke(() => ask.IsClosed));

                // Answered OK, the file is offered to the friend (the server relays in order, so the cancelled one would have come first).
                ask = Drop(main, chat, "sent.txt");
                ProgramHost.OnUi(() => Call(ask, "OkButton_Click", null, null));
                Peer.WaitUntil(() => offered.Contains("sent.txt"));
                Assert.Equal(new[] { "sent.txt" }, offered.ToArray());
            }
        }
    }
}
