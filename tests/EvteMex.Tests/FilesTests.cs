using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Client2;
using App.ChatFileTransfer;
using ChatPanels;
using ESFramework.Boost;
using ESPlus.FileTransceiver;
using ESPlus.Serialization;
using EvteMex.Flat.Linux.Controls;
using EvteMex.Flat.Linux.Views;
using TalkBase;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// Files in chats: sent to a friend who takes them, kept by the server for a receiver who is
    /// offline, sent to a group. A file reaches a chat by being dragged onto it: MainWindow.OnDragOver
    /// finds the open chat in ChatContainer, a hidden name, so the test hands the chat view the
    /// dropped path as the question OnDragOver asks does once answered OK (DropSendFiles; the
    /// question itself is in ScreensTests).
    /// </summary>
    public class FilesTests : ProgramTest, IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("files-test-").FullName;

        public new void Dispose()
        {
            base.Dispose();
            Directory.Delete(this.dir, true);
        }

        private string NewFile(string name, int length)
        {
            byte[] bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            string path = Path.Combine(this.dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>Presses the item's download action (its record's file, over HTTP) and hands back where the file was saved.</summary>
        private static string Download(FileMessageItem item)
        {
            ProgramHost.OnUi(() =>
            {
                Assert.Equal(Resources.StringDecryptor.GetStringAt(8060), item.SecondaryActionText);
                Call(item, "HandleSecondaryAction");
            });
            // Downloaded, the item offers the file's own actions (open, open its folder).
            WaitFor(() => ProgramHost.Invoke(() => item.TertiaryActionText == Resources.StringDecryptor.GetStringAt(1726)));
            return item.SourcePath;
        }

        /// <summary>Sends a file as a bare engine does (the null accepter is the server), waiting until the server has it whole.</summary>
        private static void Upload(Peer peer, string accepterID, string path, string comment)
        {
            ConcurrentQueue<string> done = new ConcurrentQueue<string>();
            peer.Engine.FileOutter.FileSendingEvents.FileTransCompleted += p => done.Enqueue(p.ProjectName);
            string projectID;
            peer.Engine.FileOutter.BeginSendFile(accepterID, path, comment, null, out projectID);
            Peer.WaitUntil(() => done.Contains(Path.GetFileName(path)));
            peer.Flush(new TalkBaseInfoTypes(1000));
        }

        private static FileMessageItem FileItem(ChatPanel panel, string fileName)
        {
            FileMessageItem item = null;
            WaitFor(() => (item = ProgramHost.Invoke(() => panel.GetMessageList().OfType<FileMessageItem>().LastOrDefault(i => i.FileName == fileName))) != null);
            return item;
        }

        [Fact]
        public void FileDroppedOnAChat_TheFriendTakesIt_RefusesIt_OrEitherSideCancels()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                ChatSessions.ChatSession chat = ProgramHost.Invoke(() => main.GetChatBoxes().Get("10002"));
                string received = Path.Combine(this.dir, "bob");
                Directory.CreateDirectory(received);
                ConcurrentQueue<string> ended = new ConcurrentQueue<string>();
                bob.Engine.FileOutter.FileReceivingEvents.FileTransCompleted += p => ended.Enqueue(p.ProjectName + " completed");
                bob.Engine.FileOutter.FileReceivingEvents.FileTransDisruptted += (p, type, cause) => ended.Enqueue(p.ProjectName + " " + type);
                // Bob takes every file but the one named refused.txt (and throws large.bin's bytes away).
                bob.Engine.FileOutter.FileRequestReceived += p =>
                {
                    if (p.ProjectName == "refused.txt")
                    {
                        bob.Engine.FileOutter.RejectFile(p.ProjectID);
                    }
                    else
                    {
                        bob.Engine.FileOutter.BeginReceiveFile(p.ProjectID, p.ProjectName == "large.bin" ? "/dev/null" : received);
                    }
                };

                string sent = NewFile("report.bin", 100000);
                ProgramHost.OnUi(() => chat.DropSendFiles(sent));
                Peer.WaitUntil(() => ended.Contains("report.bin completed"));
                Assert.Equal(File.ReadAllBytes(sent), File.ReadAllBytes(Path.Combine(received, "report.bin")));
                FileMessageItem item = FileItem(panel, "report.bin");
                Assert.True(item.IsSender);
                // Sent whole, the item leaves its cancel action for the file's own (open, open its folder).
                WaitFor(() => ProgramHost.Invoke(() => item.PrimaryActionText == "" && item.TertiaryActionText == Resources.StringDecryptor.GetStringAt(1726)));

                ProgramHost.OnUi(() => chat.DropSendFiles(NewFile("refused.txt", 10)));
                Peer.WaitUntil(() => ended.Contains("refused.txt RejectAccepting"));
                Assert.False(File.Exists(Path.Combine(received, "refused.txt")));

                // A file too large to be sent before the test acts (a sparse one): its progress shows, then Alice cancels it from its item.
                string large = Path.Combine(this.dir, "large.bin");
                using (FileStream stream = File.Create(large))
                {
                    stream.SetLength(1L << 31);
                }
                ProgramHost.OnUi(() => chat.DropSendFiles(large));
                FileMessageItem sending = FileItem(panel, "large.bin");
                WaitFor(() => Field<int>(sending, "progress") > 0);
                ProgramHost.OnUi(() =>
                {
                    Assert.Equal(Resources.StringDecryptor.GetStringAt(1718), sending.PrimaryActionText);
                    Call(sending, "HandlePrimaryAction");
                });
                Peer.WaitUntil(() => ended.Contains("large.bin DestCancel"));
                WaitFor(() => ProgramHost.Invoke(() => Field<string>(sending, "statusText")) == FileTransHelper.GetTipMessage4FileTransDisruptted(true, FileTransDisrupttedType.ActiveCancel, false));

                // A folder dropped on the chat is refused with a message.
                ProgramHost.OnUi(() => chat.DropSendFiles(this.dir));
                WaitFor(() => ProgramHost.Invoke(() => CPF.Platform.Application.Windows.OfType<MessageDialogs.MessageDialog>()
                    .Any(d => d.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(20738))?.Text == Resources.StringDecryptor.GetStringAt(36430))));
            }
        }

        [Fact]
        public void FileForAFriendWhoIsOffline_IsKeptByTheServer_TakenAfterTheFriendLogsIn_AndTheSenderHearsOfIt()
        {
            MainWindow main = LogIn("10001", "alice123", "10003");
            ChatPanel panel = OpenChat(main, "10003");
            ChatSessions.ChatSession chat = ProgramHost.Invoke(() => main.GetChatBoxes().Get("10003"));
            ConcurrentQueue<string> results = new ConcurrentQueue<string>();
            // The chat core raises the result to no subscriber of the program (the unhandled-message manager only counts it): the test listens to its event.
            object core = AppServices.GetChatContext().Session();
            core.GetType().GetEvent("OfflineFileResultReceived", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetAddMethod(true)
                .Invoke(core, new object[] { new ESBasic.CbGeneric<string, string, bool>((accepter, name, accept) => results.Enqueue(accepter + " " + name + " " + accept)) });

            // Carol is offline: the server takes the file Alice drops on their chat.
            string sent = NewFile("minutes.doc", 50000);
            ProgramHost.OnUi(() => chat.DropSendFiles(sent));
            FileMessageItem item = FileItem(panel, "minutes.doc");
            WaitFor(() => ProgramHost.Invoke(() => item.PrimaryActionText == "" && item.TertiaryActionText == Resources.StringDecryptor.GetStringAt(1726)));
            WaitFor(() => this.talkHandlers.OfflineFileNames("10003").Contains("minutes.doc"));

            using (Peer carol = new Peer(this.server.Port, "10003", "carol123"))
            {
                // Its record waits among Carol's offline messages.
                List<OfflineMessage> waiting = CompactPropertySerializer.Default.Deserialize<List<OfflineMessage>>(carol.Engine.CustomizeOutter.Query(this.Types.GetOfflineMessage, null), 0);
                ChatMessageRecord record = CompactPropertySerializer.Default.Deserialize<ChatMessageRecord>(waiting.Single(m => m.InformationType == this.Types.OfflineFileMessage).Information, 0);
                Assert.Equal(new object[] { "10001", 2, "minutes.doc", 50000L }, new object[] { record.SpeakerID, record.ChatMessageType, record.ContentString, record.SourceFileSize });

                // After login Carol asks for her offline files: the server offers the file, Carol takes it.
                string received = Path.Combine(this.dir, "carol");
                ConcurrentQueue<string> done = new ConcurrentQueue<string>();
                carol.Engine.FileOutter.FileReceivingEvents.FileTransCompleted += p => done.Enqueue(p.ProjectName);
                carol.Engine.FileOutter.FileRequestReceived += p => carol.Engine.FileOutter.BeginReceiveFile(p.ProjectID, received + Path.DirectorySeparatorChar);
                carol.Engine.CustomizeOutter.Send(this.Types.GetOfflineFile, null);
                Peer.WaitUntil(() => done.Contains("minutes.doc"));
                Assert.Equal(File.ReadAllBytes(sent), File.ReadAllBytes(Path.Combine(received, "minutes.doc")));
                WaitFor(() => results.Contains("10003 minutes.doc True"));
                Assert.Empty(this.talkHandlers.OfflineFileNames("10003"));
            }
        }

        [Fact]
        public void FileSentWhileTheUserWasOffline_IsInTheChatAfterLogin_AndDownloadedFromItsRecord()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                // Alice is offline: the server takes the file Bob offers her.
                string sent = NewFile("plan.pdf", 30000);
                string guid = Guid.NewGuid().ToString();
                Upload(bob, "10001", sent, Comment4OfflineFile.BuildComment("10001", "10002", guid));

                MainWindow main = LogIn("10001", "alice123", "10003");
                Assert.Equal("plan.pdf", AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(guid).ContentString);
                ChatPanel panel = OpenChat(main, "10002");
                string saved = Download(FileItem(panel, "plan.pdf"));
                Assert.Equal(File.ReadAllBytes(sent), File.ReadAllBytes(saved));
                // The local record now names the downloaded file.
                Assert.Equal(saved, AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(guid).SourceFileUrl);
            }
        }

        [Fact]
        public void GroupFile_ReachesTheMembers_AsARecordToDownload_AndABroadcastOfItsName()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                ConcurrentQueue<string> broadcasts = new ConcurrentQueue<string>();
                bob.Engine.ContactsOutter.BroadcastReceived += (source, clientType, groupID, type, content, tag) => broadcasts.Enqueue(source + " " + groupID + " " + type + " " + System.Text.Encoding.UTF8.GetString(content));
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "G001");
                FlatChatGroupBox box = ProgramHost.Invoke(() => main.GetGroupChatBoxes().Get("G001"));
                ConcurrentQueue<string> notified = new ConcurrentQueue<string>();
                AppServices.GetChatContext().Session().SubscribeAtMemberNotified((source, groupID, fileName) => notified.Enqueue(source + " " + groupID + " " + fileName));

                // Alice drops a file on the group's chat: it goes to the server as the group's offline file.
                string sent = NewFile("design.zip", 70000);
                ProgramHost.OnUi(() => box.DropSendFiles(sent));
                ChatMessageRecord record = bob.WaitFor<ChatMessageRecord>(this.Types.GroupOfflineFileMessage);
                Assert.Equal(new object[] { "10001", "G001", true, "design.zip" }, new object[] { record.SpeakerID, record.AudienceID, record.IsGroupChat, record.ContentString });
                Assert.Equal(File.ReadAllBytes(sent), new HttpClient().GetByteArrayAsync(record.SourceFileUrl).Result);
                Peer.WaitUntil(() => broadcasts.Contains("10001 G001 " + this.Types.GroupFileUploadedNotify + " design.zip"));
                // Alice's side: her item shows the file sent, and her chat records hold it (FlatChatGroupBox.OnTransferCompleted).
                FileMessageItem mine = FileItem(panel, "design.zip");
                WaitFor(() => AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(record.GUID) != null);
                ProgramHost.OnUi(() => Assert.True(mine.IsSender));
                using (Peer carol = new Peer(this.server.Port, "10003", "carol123"))
                {
                    // Carol was offline: the record waits among her group offline messages.
                    List<GroupOfflineMessage> waiting = CompactPropertySerializer.Default.Deserialize<List<GroupOfflineMessage>>(carol.Engine.CustomizeOutter.Query(this.Types.GetGroupOfflineMessage, null), 0);
                    Assert.Equal(this.Types.GroupOfflineFileMessage, waiting.Single().OfflineMessages.Single().InformationType);
                }

                // Bob sends the group a file: Alice's open chat shows it, she downloads it, and her chat core hears its name.
                string bobs = NewFile("notes.txt", 2000);
                Upload(bob, null, bobs, Comment4OfflineFile.BuildComment("G001", "10002", Guid.NewGuid().ToString()));
                string saved = Download(FileItem(panel, "notes.txt"));
                Assert.Equal(File.ReadAllBytes(bobs), File.ReadAllBytes(saved));
                WaitFor(() => notified.Contains("10002 G001 notes.txt"));
            }
        }
    }
}
