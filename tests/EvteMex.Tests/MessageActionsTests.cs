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

        /// <summary>A message from the friend, once its bubble shows and the local records hold it.</summary>
        private ChatMessageBubble Heard(ChatPanel panel, Peer friend, string text, out ChatMessageRecord record)
        {
            ChatMessageRecord sent = friend.SendChat(this.Types, "10001", text, false);
            ChatMessageBubble bubble = Item<ChatMessageBubble>(panel, sent.GUID);
            WaitFor(() => LocalRecord(sent.GUID) != null);
            record = sent;
            return bubble;
        }

        /// <summary>Picks each target found by the forward window's search, and sends.</summary>
        private static void Forward(ForwardMsg dialog, params string[] targets)
        {
            ProgramHost.OnUi(() =>
            {
                foreach (string target in targets)
                {
                    Field<Controls.PlaceholderTextBox>(dialog, "searchBox").Text = target;
                    // The found rows' and the send button's commands are bound to hidden names: the test calls their handlers.
                    string list = AppServices.GetChatContext().GetTalkDirectory().GetUser(target) != null ? "userResultList" : "groupResultList";
                    ListBoxItem row = Field<ListBox>(dialog, list).ItemElements().Single(r => ((ChatRecords2.ChatSummary)r.DataContext).ID == target);
                    row.IsSelected = true;
                    Call(dialog, list == "userResultList" ? "OnUserResultClick" : "OnGroupResultClick", row, new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left));
                }
                Call(dialog, "SureBtnDown");
            });
            Assert.True(dialog.IsClosed);
        }

        [Fact]
        public void Forward_ATextToAFriendAndAGroup_AndAnImageToAFriend()
        {
            byte[] bytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(AppContext.BaseDirectory, "DefHead", "0.png"));
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            using (Peer carol = new Peer(this.server.Port, "10003", "carol123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                ChatMessageRecord hello;
                ChatMessageBubble bubble = Heard(panel, bob, "pass it on", out hello);
                ProgramHost.OnUi(() => bubble.ExecuteThirdAction());
                Forward(Window<ForwardMsg>(), "10003", "G001");
                Assert.Equal("pass it on", carol.WaitFor<ChatMessageRecord>(this.Types.Chat).ContentString);
                ChatMessageRecord inGroup = carol.WaitFor<ChatMessageRecord>(this.Types.GroupChat);
                Assert.Equal(new object[] { "10001", "G001", "pass it on" }, new object[] { inGroup.SpeakerID, inGroup.AudienceID, inGroup.ContentString });
                bob.WaitFor<ChatMessageRecord>(this.Types.GroupChat, r => r.GUID == inGroup.GUID);

                MultiMediaChatMessageContract image = new MultiMediaChatMessageContract("10001", bytes) { GUID = Guid.NewGuid().ToString("N"), ImageWidth = 1, ImageHeight = 1 };
                bob.Engine.SendMessage(null, this.Types.ImageMessage, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize(image), "png", false, null);
                ChatMessageViews.ChatMessageItem shown = Item<ChatMessageViews.ChatMessageItem>(panel, image.GUID);
                WaitFor(() => LocalRecord(image.GUID) != null);
                ProgramHost.OnUi(() => shown.ExecuteThirdAction());
                Forward(Window<ForwardMsg>(), "10003");
                ChatMessageRecord copy = carol.WaitFor<ChatMessageRecord>(this.Types.ImageMessage);
                Assert.Equal(new object[] { "10001", "10003", 1 }, new object[] { copy.SpeakerID, copy.AudienceID, copy.ChatMessageType });
                Assert.Equal(bytes, new System.Net.Http.HttpClient().GetByteArrayAsync(copy.SourceFileUrl).Result);
                Assert.NotNull(LocalRecord(copy.GUID));
            }
        }

        [Fact]
        public void Delete_TheMessageIsGoneFromTheViewAndTheLocalRecords()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                ChatMessageRecord hello;
                ChatMessageBubble bubble = Heard(panel, bob, "delete me", out hello);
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
        public void Reply_TheAnswerQuotesTheMessage()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                ChatMessageRecord question;
                ChatMessageBubble bubble = Heard(panel, bob, "lunch?", out question);
                ProgramHost.OnUi(() => bubble.ExecuteFourthAction());
                // The quote shows above the input, with the quoted message's items.
                ProgramHost.OnUi(() =>
                {
                    Assert.Equal(CPF.Visibility.Visible, panel.quoteGrid.Visibility);
                    Assert.Equal(question.GUID, panel.GetPreviewContent().GetRenderer().GetItems().Single().Title());
                });
                ChatMessageRecord answer = Say(panel, bob, "yes");
                string sep1 = Resources.StringDecryptor.GetStringAt(1474), sep2 = Resources.StringDecryptor.GetStringAt(6208);
                Assert.Equal(question.GUID + sep1 + "10002" + sep2, answer.QuoteMessage);
                ProgramHost.OnUi(() =>
                {
                    Assert.Equal(CPF.Visibility.Collapsed, panel.quoteGrid.Visibility);
                    List<DrawableSurface.ChatControlBase> items = panel.GetMessageList();
                    int mine = items.FindIndex(i => i.Title() == answer.GUID);
                    Assert.Equal(question.GUID, ((ChatInputPanels.ChatInputRowPanel)items[mine + 1]).Title());
                });
            }
        }

        [Fact]
        public void Copy_PutsTheMessagesTextOnTheClipboard()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                ChatMessageRecord hello;
                ChatMessageBubble bubble = Heard(panel, bob, "copy me", out hello);
                ProgramHost.OnUi(() => bubble.ExecuteSecondAction());
                Assert.Equal("copy me", CPF.Input.Clipboard.GetData(CPF.Input.DataFormat.Text));
            }
        }

        /// <summary>A part of the item menu (a static class).</summary>
        private static T MenuPart<T>(string field)
        {
            return (T)typeof(ContextMenus.EditorContextMenu).GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        }

        /// <summary>
        /// Makes a folder of the test's own and points the user's documents folder, where the file
        /// picker opens, at it.
        /// </summary>
        private static string Documents()
        {
            string folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "evtemex-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", folder);
            return folder;
        }

        /// <summary>Names the file in the save picker and saves.</summary>
        private static void SaveAs(FilePicker.FilePickerWindow picker, string name)
        {
            ProgramHost.OnUi(() =>
            {
                Field<TextBox>(picker, "fileNameTextBox").Text = name;
                Field<Button>(picker, "confirmButton").PerformClick();
            });
        }

        [Fact]
        public void SaveImage_ThePictureIsWrittenWhereThePickerPoints()
        {
            byte[] bytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(AppContext.BaseDirectory, "DefHead", "0.png"));
            string folder = Documents();
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                MultiMediaChatMessageContract image = new MultiMediaChatMessageContract("10001", bytes) { GUID = Guid.NewGuid().ToString("N"), ImageWidth = 1, ImageHeight = 1 };
                bob.Engine.SendMessage(null, this.Types.ImageMessage, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize(image), "png", false, null);
                ChatMessageViews.ChatMessageItem shown = Item<ChatMessageViews.ChatMessageItem>(panel, image.GUID);
                WaitFor(() => LocalRecord(image.GUID) != null && System.IO.File.Exists(LocalRecord(image.GUID).SourceFileUrl));
                ProgramHost.OnUi(() =>
                {
                    // A right click away from the head picture opens the item's menu, with its save entry.
                    shown.OnMouseDown(new CPF.Drawing.Point(-100, -100));
                    Assert.True(ContextMenus.EditorContextMenu.IsShowing());
                    Assert.Contains(MenuPart<CPF.UIElement>("fifthItem"), MenuPart<CPF.Controls.ContextMenu>("menu").Items.Cast<CPF.UIElement>());
                    shown.ExecuteFifthAction();
                });
                SaveAs(Window<FilePicker.FilePickerWindow>(), "saved.png");
                string saved = System.IO.Path.Combine(folder, "saved.png");
                WaitFor(() => System.IO.File.Exists(saved) && new System.IO.FileInfo(saved).Length == bytes.Length);
                Assert.Equal(bytes, System.IO.File.ReadAllBytes(saved));
            }
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
            System.IO.Directory.Delete(folder, true);
        }

        [Fact]
        public void SaveAttachment_AFileOnTheServerIsDownloadedIntoTheUsersFiles()
        {
            byte[] bytes = Encoding.UTF8.GetBytes("minutes of the meeting");
            string name = "notes-" + Guid.NewGuid().ToString("N") + ".txt";
            // The server keeps the bytes of an offline file (as an upload would leave them) and serves them.
            Field<Dictionary<string, byte[]>>(this.talkHandlers, "files")[name] = bytes;
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                ChatMessageRecord file = new ChatMessageRecord("10002", "10001", false, 2, this.talkHandlers.FileUrl + name, null) { ContentString = name, SourceFileSize = bytes.Length };
                // The offline file's record goes to Alice as the server would hand it on (sender in the tag).
                bob.Engine.SendMessage("10001", this.Types.OfflineFileMessage, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize(file), "10002", false, null);
                App.ChatFileTransfer.FileMessageItem item = Item<App.ChatFileTransfer.FileMessageItem>(panel, file.GUID);
                WaitFor(() => LocalRecord(file.GUID) != null);
                // The item's download label is hit-tested against bounds that only drawing sets: the test calls its handler.
                ProgramHost.OnUi(() => Call(item, "HandleSecondaryAction"));
                string saved = EvteMex.Flat.Linux.SystemSettings.PersonalFileStoragePath + name;
                WaitFor(() => LocalRecord(file.GUID).SourceFileUrl == saved);
                Assert.Equal(bytes, System.IO.File.ReadAllBytes(saved));
                System.IO.File.Delete(saved);
            }
        }

        [Fact]
        public void ImagePreview_AChatImageAndAHistoryPictureOpenInThePreviewWindow()
        {
            byte[] bytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(AppContext.BaseDirectory, "DefHead", "0.png"));
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                MultiMediaChatMessageContract image = new MultiMediaChatMessageContract("10001", bytes) { GUID = Guid.NewGuid().ToString("N"), ImageWidth = 1, ImageHeight = 1 };
                bob.Engine.SendMessage(null, this.Types.ImageMessage, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize(image), "png", false, null);
                ChatMessageViews.ChatMessageItem shown = Item<ChatMessageViews.ChatMessageItem>(panel, image.GUID);
                WaitFor(() => LocalRecord(image.GUID) != null && System.IO.File.Exists(LocalRecord(image.GUID).SourceFileUrl));
                // A left click on an image asks the panel for its preview; nothing is drawn, so no item has bounds
                // for the content box's hit test: the test calls the handler the click reaches.
                ProgramHost.OnUi(() => Call(panel, "ShowImagePreview", shown.GetContentImage()));
                ImagePreview.ImagePreviewWindow preview = Window<ImagePreview.ImagePreviewWindow>();
                ProgramHost.OnUi(() =>
                {
                    Assert.Same(shown.GetContentImage(), Field<Picture>(preview, "imgX").Source);
                    preview.Close();
                });

                ProgramHost.OnUi(() => Call(panel, "OnDetailButtonClick", null, null));
                ChatHistoryWindows.ChatHistoryWindow history = Window<ChatHistoryWindows.ChatHistoryWindow>();
                ProgramHost.OnUi(() =>
                {
                    ChatItems.ChatListItem row = Field<ListBox>(history, "allListBox").ItemElements().OfType<ChatItems.ChatListItem>().Last();
                    Assert.Equal(LocalRecord(image.GUID).SourceFileUrl, ((FileItems.FileItem)row.DataContext).contentImg);
                    row.FindPresenterByName<Picture>("LzVpIRVXxI").RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "Click");
                });
                preview = Window<ImagePreview.ImagePreviewWindow>();
                ProgramHost.OnUi(() => Assert.Equal(new[] { 1, 1 }, new[] { (int)Field<Picture>(preview, "imgX").Width.Value, (int)Field<Picture>(preview, "imgX").Height.Value }));

                // The Pictures tab shows the pictures of the newest second; scrolled up at the top, those of the second before.
                ISqliteChatRecordPersister records = AppServices.GetChatContext().ChatRecordPersister();
                records.GetChatRecordPage4Type(1, "10001", "10002", int.MaxValue, 0, null).Content.Where(r => r.GUID != image.GUID).ToList().ForEach(r => records.DeleteChatRecord4GUID(r.GUID));
                DateTime shownAt = LocalRecord(image.GUID).OccureTime;
                records.InsertChatMessageRecord(new ChatMessageRecord("10002", "10001", false, 1, LocalRecord(image.GUID).SourceFileUrl, null) { OccureTime = shownAt.AddSeconds(-10) });
                ProgramHost.OnUi(() =>
                {
                    history.FindPresenterByName<TextBlock>("PictureTextBlock").RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "Click");
                    Assert.Equal(CPF.Visibility.Visible, Field<Grid>(history, "pictureScrollGrid").Visibility);
                    Field<ScrollViewer>(history, "pictureScrollViewer").RaiseEvent(new CPF.Input.MouseWheelEventArgs(new CPF.Drawing.Vector(0, 1)), "MouseWheel");
                    Assert.Equal(new[] { shownAt, shownAt.AddSeconds(-10) }.Select(t => t.ToString("yyyy-MM-dd HH:mm:ss")), Field<WrapPanel>(history, "picturePanel").Children.OfType<TextBlock>().Select(t => t.Text));
                    history.FindPresenterByName<TextBlock>("FileTextBlock").RaiseEvent(new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left), "Click");
                    Assert.Equal(CPF.Visibility.Visible, Field<Grid>(history, "fileScrollGrid").Visibility);
                });
            }
        }

        /// <summary>The characters of a history row's message.</summary>
        private static string Text(FileItems.FileItem row)
        {
            return string.Concat(row.GetBlocks().SelectMany(b => b.Children.OfType<CPF.Documents.Block>()).SelectMany(b => b.Children.OfType<CPF.Documents.DocumentChar>()).Select(c => c.Char));
        }

        [Fact]
        public void History_PagesOfLocalRecordsThenOfTheServers_AndItsSearch()
        {
            List<string> early = new List<string>();
            // Alice's messages from another device: the server keeps them, the program's local file only the last (the first records fetched after login).
            using (Peer elsewhere = new Peer(this.server.Port, "10001", "alice123"))
            {
                for (int i = 0; i < 12; i++)
                {
                    early.Add(elsewhere.SendChat(this.Types, "10002", "e" + i, false).GUID);
                }
                elsewhere.Flush(this.Types);
            }
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                // The chat's local records start empty: earlier tests leave theirs in the file.
                ISqliteChatRecordPersister records = AppServices.GetChatContext().ChatRecordPersister();
                records.GetChatRecordPage4Type(100, "10001", "10002", int.MaxValue, 0, null).Content.ForEach(r => records.DeleteChatRecord4GUID(r.GUID));
                List<string> late = Enumerable.Range(0, 10).Select(i => bob.SendChat(this.Types, "10001", "m" + i, false).GUID).ToList();
                WaitFor(() => late.All(g => LocalRecord(g) != null));
                string[] all = early.Concat(late).ToArray();

                // The open chat shows the server's newest page (20 records) and, scrolled up at the top, the page before it.
                ChatPanel panel = OpenChat(main, "10002");
                WaitFor(() => panel.GetMessageList().Any(i => i.Title() == late[9]));
                Assert.Equal(all.Skip(2), panel.GetMessageList().Select(i => i.Title()).Where(all.Contains));
                // The older page keeps the reading place (the stand-in lays nothing out: the content is said to be taller);
                // nothing scrolls to the end after it. Past the last page, a new message scrolls to the end again.
                System.Threading.Thread.Sleep(300);
                ScrollViewer chatScroll = ProgramHost.Invoke(() => panel.GetChatScroll());
                ProgramHost.OnUi(() => chatScroll.ExtentHeight = 1000);
                ProgramHost.OnUi(() => chatScroll.RaiseEvent(new CPF.Input.MouseWheelEventArgs(new CPF.Drawing.Vector(0, 1)), "MouseWheel"));
                Assert.Equal(all, panel.GetMessageList().Select(i => i.Title()).Where(all.Contains));
                System.Threading.Thread.Sleep(300);
                Assert.Equal(0f, ProgramHost.Invoke(() => chatScroll.VerticalOffset));

                // The history button's command is bound to a hidden event name: its handler opens the window.
                ProgramHost.OnUi(() => Call(panel, "OnDetailButtonClick", null, null));
                ChatHistoryWindows.ChatHistoryWindow history = Window<ChatHistoryWindows.ChatHistoryWindow>();
                ListBox rows = Field<ListBox>(history, "allListBox");
                Func<int, int, IEnumerable<string>> texts = (from, count) => Enumerable.Range(from, count).Select(i => i < 12 ? "e" + i : "m" + (i - 12));
                ProgramHost.OnUi(() =>
                {
                    Assert.Equal(texts(12, 10), rows.Items.Cast<FileItems.FileItem>().Select(Text));
                    Assert.Equal(new[] { "Bob", "m0" }, new[] { rows.ItemElements().First().Find<TextBlock>().First().Text, Text((FileItems.FileItem)rows.ItemElements().First().DataContext) });
                    // Scrolled up at the top: the local file has no older page, so the server gives the ten before the oldest shown, then the two before those.
                    ScrollViewer scroll = Field<ScrollViewer>(history, "allScrollViewer");
                    scroll.RaiseEvent(new CPF.Input.MouseWheelEventArgs(new CPF.Drawing.Vector(0, 1)), "MouseWheel");
                    scroll.RaiseEvent(new CPF.Input.MouseWheelEventArgs(new CPF.Drawing.Vector(0, 1)), "MouseWheel");
                    Assert.Equal(texts(0, 22), rows.Items.Cast<FileItems.FileItem>().Select(Text));
                    // A text with a line break is shown on two lines, and an emotion (its placeholder, as the input exports it) as a picture.
                    Assert.Equal(2, ((List<CPF.Documents.Block>)Call(history, "BuildTextBlocks", "two\nlines", new Dictionary<uint, uint>())).Count);
                    List<CPF.Documents.Block> smile = (List<CPF.Documents.Block>)Call(history, "BuildTextBlocks", "a b", new Dictionary<uint, uint> { { 1, 3 } });
                    Assert.Single(((CPF.Documents.Block)smile.Single().Children[0]).Children.OfType<CPF.Documents.InlineUIContainer>());
                });
                Assert.All(early, g => Assert.NotNull(LocalRecord(g)));

                ProgramHost.OnUi(() =>
                {
                    Controls.PlaceholderTextBox search = Field<Controls.PlaceholderTextBox>(history, "searchTextBox");
                    search.Text = "e1";
                    // Found records are listed newest first.
                    Assert.Equal(new[] { "e11", "e10", "e1" }, rows.Items.Cast<FileItems.FileItem>().Select(Text));
                    search.Text = "";
                    Assert.Equal(22, rows.Items.Count);
                });

                ProgramHost.OnUi(() => chatScroll.RaiseEvent(new CPF.Input.MouseWheelEventArgs(new CPF.Drawing.Vector(0, 1)), "MouseWheel"));
                bob.SendChat(this.Types, "10001", "later", false);
                WaitFor(() => ProgramHost.Invoke(() => chatScroll.VerticalOffset) == 1000f);
            }
        }
    }
}
