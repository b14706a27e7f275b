/*
 * Exercises one-to-one, group and organisation chat between the logged-in program and a peer
 * client on the same test server. A test logs in, opens a chat panel with OpenChat and acts on the
 * panel or the chat session on the UI thread. It then checks what the peer receives, what the test
 * handlers keep, the local record store and what the panel shows. Messages from the peer are
 * records or contracts serialised with CompactPropertySerializer, sent by the peer's engine under
 * the matching message type. Helpers turn a bubble's items into text, download served files and
 * look up local records by GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client2;
using CPF;
using CPF.Controls;
using CPF.Input;
using ChatMentionInput;
using ChatMessageBubbles;
using ChatPanels;
using DrawableSurface;
using EvteMex.Flat.Linux.Controls;
using EvteMex.Flat.Linux.Controls.Templates;
using EvteMex.Flat.Linux.Views;
using TalkBase;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// One-to-one and group chat between the program and a second user. A chat opens through
    /// MainWindow.OpenUserChat/OpenGroupChat, whose ShowChatPage and ChatContainer are found by
    /// hidden names (the tree has no plain-named part for ChatContainer): the test calls them with
    /// isShow false, so the view is made and cached as they make it, and puts the view into the
    /// window's tree in ChatContainer's place.
    /// </summary>
    public class ChatTests : ProgramTest
    {
        /// <summary>The characters of a shown message, each emotion as "[n]".</summary>
        private static string Shown(ChatMessageBubble bubble)
        {
            // An emotion item becomes its index in brackets and any other item its content; text
            // "hi", emotion 0, "ok", emotion 1 reads "hi[0]ok[1]".
            return string.Concat(Field<List<ICydebexChatInputItem>>(bubble, "inputItems").Select(i => i is Emotions.EmotionItem ? "[" + ((Emotions.EmotionItem)i).Index + "]" : i.Content));
        }

        [Fact]
        public void Text_WithAnEmotion_GoesToTheFriend_AndTheFriendsReplyIsShown()
        {
            // The peer logs in as 10002; the server passes it what the program sends, and it can
            // also send messages of its own.
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                ProgramHost.OnUi(() =>
                {
                    // The emotion button's command is bound to a hidden event name; the gallery it shows meets its lookup by the same hidden name.
                    UIElementCollection emotions = Field<Gallery2.ImageGallery>(panel, "emojiGallery").wrapPanel.Children;
                    Type(panel.GetInputBox(), "hi");
                    // Pressing a gallery child adds that emotion after the text typed so far.
                    Press(emotions[0]);
                    Type(panel.GetInputBox(), "ok");
                    Press(emotions[1]);
                    PressEnter(panel.GetInputBox());
                });
                ChatMessageRecord sent = bob.WaitFor<ChatMessageRecord>(this.Types.Chat);
                // In the sent text, each emotion takes up one space: "hi" then a space, "ok" then
                // a space.
                Assert.Equal("hi ok ", sent.ContentString);
                // The emotion map pairs text positions with emotion indexes: position 2, the space
                // after "hi", holds emotion 0, and position 5, the space after "ok", holds emotion
                // 1.
                Assert.Equal(new Dictionary<uint, uint> { { 2, 0 }, { 5, 1 } }, sent.GetEmotionDic());
                ProgramHost.OnUi(() =>
                {
                    // Item finds the bubble by the message GUID; the program shows its own message
                    // with the emotions back in place, and sending empties the input box.
                    Assert.Equal("hi[0]ok[1]", Shown(Item<ChatMessageBubble>(panel, sent.GUID)));
                    Assert.Equal("", panel.GetInputBox().Text);
                });

                // SendChat sends a one-to-one text to 10001 (false, not a group) and hands back
                // the record, whose GUID finds the bubble on the program's side.
                ChatMessageRecord reply = bob.SendChat(this.Types, "10001", "hello", false);
                ChatMessageBubble shown = Item<ChatMessageBubble>(panel, reply.GUID);
                ProgramHost.OnUi(() => Assert.Equal("hello", Shown(shown)));
            }
        }

        [Fact]
        public void GroupText_MentionsTheMemberPickedFromTheAtMenu_AndAMentionOfTheUserIsCounted()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "G001");
                MentionTextBox input = panel.GetInputBox();
                // Typing "@" in a group input opens the member menu; the next UI call checks it
                // after the typing has been handled.
                ProgramHost.OnUi(() => Type(input, "@"));
                ProgramHost.OnUi(() =>
                {
                    GroupAtUserMenu menu = Field<GroupAtUserMenu>(input, "atUserMenu");
                    Assert.True(menu.IsOpen);
                    ListBox members = Field<ListBox>(menu, "listBox");
                    // The menu lists the group's other members, 10002 then 10003, each row's
                    // DataContext a MemberItem.
                    Assert.Equal(new[] { "10002", "10003" }, members.ItemElements().Select(r => ((Contacts.MemberItem)r.DataContext).ID));
                    // Pressing the first row picks 10002, which closes the menu and makes the
                    // input store that member's display name under its ID.
                    Press(members.ItemElements().First());
                });
                ProgramHost.OnUi(() =>
                {
                    Assert.False(Field<GroupAtUserMenu>(input, "atUserMenu").IsOpen);
                    Assert.Equal("Bob", input.GetMentionNames().Get("10002"));
                    Type(input, "see you");
                    PressEnter(input);
                });
                ChatMessageRecord sent = bob.WaitFor<ChatMessageRecord>(this.Types.GroupChat);
                // The mention goes out as "@" plus the picked name and a space, followed by the
                // typed text, and it is addressed to the group.
                Assert.Equal("@Bob see you", sent.ContentString);
                Assert.Equal("G001", sent.AudienceID);

                // Bob's message names Alice among its mentioned members, joined as the client joins them.
                ChatMessageRecord mention = new ChatMessageRecord("10002", "G001", new ChatBoxContent2("@Alice look"), true) { AtMemberIDs = "10001" + Resources.StringDecryptor.GetStringAt(1068) };
                // The peer sends the serialised record to the group with the group ID as its tag.
                bob.Engine.SendMessage(null, this.Types.GroupChat, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize(mention), "G001", false, null);
                ChatMessageBubble shown = Item<ChatMessageBubble>(panel, mention.GUID);
                ProgramHost.OnUi(() =>
                {
                    Assert.Equal("@Alice look", Shown(shown));
                    // A message that mentions the user shows the new-message grid and raises
                    // unreadCount to 1.
                    Assert.Equal(Visibility.Visible, panel.newMessageGrid.Visibility);
                    Assert.Equal(1, Field<int>(panel, "unreadCount"));
                });
            }
        }
        private static byte[] Download(string url)
        {
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
            {
                // Blocks on Result, so the test thread waits until the whole body has been read.
                return client.GetByteArrayAsync(url).Result;
            }
        }

        private static ChatMessageRecord LocalRecord(string guid)
        {
            // Reads the program's local record store; null means no record is kept for the GUID,
            // which the burn-after-reading checks rely on.
            return AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(guid);
        }

        [Fact]
        public void Image_SentInTheGroup_IsServedToTheMembers_AndAFriendsImageIsDownloadedAndShown()
        {
            // A bundled default head picture is the image file, and its bytes are what every copy
            // below must equal.
            string picture = System.IO.Path.Combine(AppContext.BaseDirectory, "DefHead", "0.png");
            byte[] bytes = System.IO.File.ReadAllBytes(picture);
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel group = OpenChat(main, "G001");
                // The image button's command is bound to a hidden event name, and the preview window that
                // confirms the chosen file finds its picture and binds its buttons by hidden names: the
                // panel sends the file as the confirmed preview makes it.
                ProgramHost.OnUi(() => group.SendFile(picture));
                ChatMessageRecord sent = bob.WaitFor<ChatMessageRecord>(this.Types.GroupImageMessage);
                // The group image record carries type 1 and the group as audience, and its URL
                // lies under the handlers' file address.
                Assert.Equal(1, sent.ChatMessageType);
                Assert.Equal("G001", sent.AudienceID);
                Assert.StartsWith(this.talkHandlers.FileUrl, sent.SourceFileUrl);
                Assert.Equal(bytes, Download(sent.SourceFileUrl));
                // Waits for the panel's item with the sent GUID; the local record then names a
                // file that holds the same bytes.
                Item<ChatMessageViews.ChatMessageItem>(group, sent.GUID);
                Assert.Equal(bytes, System.IO.File.ReadAllBytes(LocalRecord(sent.GUID).SourceFileUrl));

                ChatPanel panel = OpenChat(main, "10002");
                // A fresh GUID lets the shown item and the local record be found; the peer sends
                // it under the image message type with "png" as its tag.
                MultiMediaChatMessageContract image = new MultiMediaChatMessageContract("10001", bytes) { GUID = Guid.NewGuid().ToString("N"), ImageWidth = 1, ImageHeight = 1 };
                bob.Engine.SendMessage(null, this.Types.ImageMessage, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize(image), "png", false, null);
                ChatMessageViews.ChatMessageItem shown = Item<ChatMessageViews.ChatMessageItem>(panel, image.GUID);
                // The full image replaces the thumbnail once it is downloaded, and the local record then names the file.
                WaitFor(() => System.IO.File.Exists(LocalRecord(image.GUID).SourceFileUrl));
                Assert.Equal(bytes, System.IO.File.ReadAllBytes(LocalRecord(image.GUID).SourceFileUrl));
                ProgramHost.OnUi(() => Assert.Equal(1, shown.GetContentImage().Width));
            }
        }
        [Fact]
        public void ScreenCapture_ThePictureCutFromTheScreenIsSentAsAnImage()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                // The capture button's command is bound to a hidden event name and the capture window
                // needs a screen: the panel sends the picture the capture cuts out of a 200x100
                // selection (10 pixels in on each side), as CaptureScreen hands it on.
                CPF.Drawing.Bitmap cut = new CPF.Drawing.Bitmap(180, 80);
                ProgramHost.OnUi(() => panel.SendImage(cut));
                ChatMessageRecord sent = bob.WaitFor<ChatMessageRecord>(this.Types.ImageMessage);
                CPF.Drawing.Image served = CPF.Drawing.Image.FromStream(new System.IO.MemoryStream(Download(sent.SourceFileUrl)));
                // 180 by 80 is the 200 by 100 selection less 10 pixels on each side (200 - 20, 100
                // - 20), and the served file must decode to that size.
                Assert.Equal(new[] { 180, 80 }, new[] { served.Width, served.Height });
                ChatMessageViews.ChatMessageItem shown = Item<ChatMessageViews.ChatMessageItem>(panel, sent.GUID);
                // The panel shows the very bitmap it was handed, not a decoded copy.
                ProgramHost.OnUi(() => Assert.Same(cut, shown.GetContentImage()));
            }
        }

        [Fact]
        public void BurnAfterReading_ReadOnce_ThenGoneOnBothSides()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                ProgramHost.OnUi(() =>
                {
                    // The burn-after-reading button's command is bound to a hidden event name; the button meets its handler's check by the same hidden name.
                    Call(panel, "OnSnapchatButtonPressed", panel.FindPresenterByName<Button>(Resources.StringDecryptor.GetStringAt(32230)), new MouseButtonEventArgs(MouseButton.Left));
                    Type(panel.GetInputBox(), "secret");
                    PressEnter(panel.GetInputBox());
                });
                ChatMessageRecord sent = bob.WaitFor<ChatMessageRecord>(this.Types.Chat);
                // The record arrives at the peer marked as burn-after-reading.
                Assert.True(sent.IsSnapchat2);
                Item<ChatMessageBubble>(panel, sent.GUID);
                // Before it is read, the program keeps a local record of the sent message.
                Assert.NotNull(LocalRecord(sent.GUID));

                // Bob reads it: his client tells the sender.
                bob.Engine.SendMessage(null, this.Types.SnapchatRead, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize(new SnapchatMessageRead { GUID = sent.GUID, SourceCreatorID = "10001" }), "10001", true, null);
                // Once the notice arrives, the local record and the panel item with that GUID must
                // both be gone.
                WaitFor(() => LocalRecord(sent.GUID) == null && !panel.GetMessageList().Any(i => i.Title() == sent.GUID));
                // The test handlers' chatRecords list must hold no record with that GUID either.
                Assert.DoesNotContain(Field<List<ChatMessageRecord>>(this.talkHandlers, "chatRecords"), r => r.GUID == sent.GUID);

                // Bob's burn-after-reading message is read by Alice.
                ChatMessageRecord secret = new ChatMessageRecord("10002", "10001", new ChatBoxContent2("read me"), false) { IsSnapchat = 1 };
                bob.Engine.SendMessage(null, this.Types.Chat, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize(secret), "10001", false, null);
                ChatMessageBubble bubble = Item<ChatMessageBubble>(panel, secret.GUID);
                // Nothing is drawn, so no item has bounds for the content box's hit test: the bubble is pressed itself.
                ProgramHost.OnUi(() => bubble.OnMouseDown(new CPF.Drawing.Point(-100, -100)));
                // Opening the message sends the peer a read notice carrying its GUID.
                SnapchatMessageRead read = bob.WaitFor<SnapchatMessageRead>(this.Types.SnapchatRead);
                Assert.Equal(secret.GUID, read.GUID);
                // Exactly one reading window must be open; it shows the message text in a box
                // found by its name.
                SnpChatWindow window = CPF.Platform.Application.Windows.OfType<SnpChatWindow>().Single();
                ProgramHost.OnUi(() => Assert.Equal("read me", window.FindPresenterByName<TextBox>(Resources.StringDecryptor.GetStringAt(22904)).Text));
                // After reading, the message is gone from the local store, the panel and the
                // handlers' list.
                Assert.Null(LocalRecord(secret.GUID));
                Assert.DoesNotContain(panel.GetMessageList(), i => i.Title() == secret.GUID);
                Assert.DoesNotContain(Field<List<ChatMessageRecord>>(this.talkHandlers, "chatRecords"), r => r.GUID == secret.GUID);
                ProgramHost.OnUi(() => window.Close());
            }
        }
        private static T Deserialize<T>(byte[] body)
        {
            // Deserialises from offset 0, the start of the body.
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<T>(body, 0);
        }

        private static byte[] Serialize<T>(T obj)
        {
            return ESPlus.Serialization.CompactPropertySerializer.Default.Serialize(obj);
        }

        [Fact]
        public void VoiceMessage_SentInTheGroupAndToAFriend_IsServedToTheReceiverWhoKeepsIt()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                LogIn("10001", "alice123", "10003");
                // A 4-byte clip lasting 2500 ms; only its audio bytes are compared after the round
                // trip.
                OMCS.Passive.ShortMessages.AudioMessage voice = new OMCS.Passive.ShortMessages.AudioMessage { CreatorID = "10001", CreateTime = DateTime.Now, AudioData = new byte[] { 1, 2, 3, 4 }, SpanInMSecs = 2500 };
                // The chat panel has no button that records a voice message: the chat core sends it.
                ChatMessageRecord mine = null;
                // The session hands back the record it sent, and the peer's copy must carry the
                // same GUID.
                ProgramHost.OnUi(() => mine = AppServices.GetChatContext().Session().SendGroupAudioMessage("G001", voice));
                ChatMessageRecord sent = bob.WaitFor<ChatMessageRecord>(this.Types.GroupAudioMessage);
                // GUID, type 3 and the group as audience are compared together in one array.
                Assert.Equal(new object[] { mine.GUID, 3, "G001" }, new object[] { sent.GUID, sent.ChatMessageType, sent.AudienceID });
                // The served file is the serialised AudioMessage, so deserialising the download
                // gives back the same audio bytes.
                Assert.Equal(voice.AudioData, Deserialize<OMCS.Passive.ShortMessages.AudioMessage>(Download(sent.SourceFileUrl)).AudioData);
                Assert.NotNull(LocalRecord(mine.GUID));

                OMCS.Passive.ShortMessages.AudioMessage reply = new OMCS.Passive.ShortMessages.AudioMessage { CreatorID = "10002", CreateTime = DateTime.Now, AudioData = new byte[] { 9, 8, 7 }, SpanInMSecs = 1000 };
                // The peer's voice message is its serialised AudioMessage wrapped in a multimedia
                // contract addressed to 10001, with a fresh GUID.
                MultiMediaChatMessageContract contract = new MultiMediaChatMessageContract("10001", Serialize(reply)) { GUID = Guid.NewGuid().ToString("N") };
                bob.Engine.SendMessage(null, this.Types.AudioMessage, Serialize(contract), "10001", false, null);
                // Polls until the program has stored the received message locally.
                WaitFor(() => LocalRecord(contract.GUID) != null);
                ChatMessageRecord kept = LocalRecord(contract.GUID);
                Assert.Equal(3, kept.ChatMessageType);
                // The kept record's file holds the serialised clip, which deserialises back to the
                // peer's bytes.
                Assert.Equal(reply.AudioData, Deserialize<OMCS.Passive.ShortMessages.AudioMessage>(System.IO.File.ReadAllBytes(kept.SourceFileUrl)).AudioData);
            }
        }

        [Fact]
        public void PersonCard_GoesToTheFriend_AndAFriendsCardIsShown()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                // The card is sent from the forward window (friends' jobs); the chat core sends it the same way.
                ProgramHost.OnUi(() => AppServices.GetChatContext().Session().SendPersonCard("10002", "10003"));
                ChatMessageRecord card = bob.WaitFor<ChatMessageRecord>(this.Types.PersonCardMessage);
                // The card record carries type 4, the carded user's ID 10003 as its content and
                // the friend 10002 as its audience.
                Assert.Equal(new object[] { 4, "10003", "10002" }, new object[] { card.ChatMessageType, card.ContentString, card.AudienceID });

                // Shaped like the card above: from 10002 to 10001, not a group, type 4, with the
                // carded ID in ContentString.
                ChatMessageRecord bobs = new ChatMessageRecord("10002", "10001", false, 4, "", "") { ContentString = "10003" };
                bob.Engine.SendMessage(null, this.Types.PersonCardMessage, Serialize(bobs), null, false, null);
                Messaging.Chat.ChatMessageItem shown = Item<Messaging.Chat.ChatMessageItem>(panel, bobs.GUID);
                // The shown item keeps the carded user's ID in its _CARDID field.
                Assert.Equal("10003", Field<string>(shown, "_CARDID"));
            }
        }

        [Fact]
        public void VibrationAndTypingNotice_ReachTheOtherSide()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                LogIn("10001", "alice123", "10003");
                ChatClient.TalkService<CydebexUser, CydebexGroup, CydebexOrganization> session = AppServices.GetChatContext().Session();
                List<string> shaken = new List<string>(), typing = new List<string>();
                // The two subscriptions record the IDs that shook the program and that were typing
                // to it, for the wait at the end.
                session.SubscribeUserIdNotified(id => shaken.Add(id));
                session.SubscribeChatIdNotified(id => typing.Add(id));
                // No button calls these: the chat core sends them.
                session.SendVibration("10002");
                session.SendInputingNotify("10002");
                // The peer's received entries pair the sender ID (Item1) with the message type
                // (Item2); the wait ends when both notices from 10001 are there.
                Peer.WaitUntil(() => bob.Received.Any(r => r.Item2 == this.Types.Vibration && r.Item1 == "10001") && bob.Received.Any(r => r.Item2 == this.Types.InputingNotify && r.Item1 == "10001"));

                // The vibration goes out as a message with no body, while the typing notice goes
                // through CustomizeOutter.Send.
                bob.Engine.SendMessage(null, this.Types.Vibration, null, "10001", false, null);
                bob.Engine.CustomizeOutter.Send("10001", this.Types.InputingNotify, null);
                // Both subscriptions must have been called with the peer's ID.
                WaitFor(() => shaken.Contains("10002") && typing.Contains("10002"));
            }
        }

        [Fact]
        public void OrganisationChat_ReachesTheUsersOfTheUnitAndBelow()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            using (Peer carol = new Peer(this.server.Port, "10003", "carol123"))
            {
                LogIn("10001", "alice123", "10003");
                // A panel sends an organisation chat for an organisation unit, but only users' and groups' views make a panel: the chat core sends it.
                ProgramHost.OnUi(() => AppServices.GetChatContext().Session().SendOrgChatMessage("0101", new ChatBoxContent2("to development"), null));
                ChatMessageRecord got = bob.WaitFor<ChatMessageRecord>(this.Types.OrgChat);
                Assert.Equal("to development", got.ContentString);
                Assert.DoesNotContain(carol.Received, r => r.Item2 == this.Types.OrgChat);

                // A message to unit 01 from 10003 also reaches the peer; the program stores it and
                // makes it the unit's last words.
                ChatMessageRecord all = new ChatMessageRecord("10003", "01", new ChatBoxContent2("to everyone"), true);
                carol.Engine.SendMessage(null, this.Types.OrgChat, Serialize(all), "01", false, null);
                bob.WaitFor<ChatMessageRecord>(this.Types.OrgChat, r => r.GUID == all.GUID);
                WaitFor(() => LocalRecord(all.GUID) != null);
                IUnit unit = (IUnit)AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().Get("01");
                WaitFor(() => unit.LastWordsRecord != null && unit.LastWordsRecord.ChatContentString == "to everyone");
            }
        }

        [Fact]
        public void OrganisationChat_KeptWhileAway_IsStoredAndShownAsTheUnitsLastWords()
        {
            LogIn("10001", "alice123", "10003");
            // The server keeps an organisation chat for a user who is away; after a relogon the main window asks for what waited (OnLogonResponse).
            ChatMessageRecord all = new ChatMessageRecord("10003", "01", new ChatBoxContent2("while you were away"), true);
            // The entry goes straight into the handlers' store under 10001; its tag joins the
            // sender and unit IDs.
            Field<Dictionary<string, List<OfflineMessage>>>(this.talkHandlers, "offlineMessages")["10001"] = new List<OfflineMessage>
            {
                new OfflineMessage { SourceUserID = "10003", GroupID = "01", InformationType = this.Types.OrgChat, Information = Serialize(all), Tag = "10003,01", TimeTransfer = DateTime.Now }
            };
            // Asks for the waiting messages in the same way the logon response does.
            AppServices.GetChatContext().Session().RequestOfflineMessages();
            WaitFor(() => LocalRecord(all.GUID) != null);
            IUnit unit = (IUnit)AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().Get("01");
            WaitFor(() => unit.LastWordsRecord != null && unit.LastWordsRecord.ChatContentString == "while you were away");

            // A friend's voice message as last words: the list shows its label, and the open chat a notice with the speaker.
            ChatPanel panel = OpenChat(global::Login.LoginWindow.mainWin, "10002");
            IUnit bob = AppServices.GetChatContext().GetTalkDirectory().GetUser("10002");
            // A type-3 record with a file name as its content becomes the friend's last words, the
            // same type the voice records above carry.
            bob.LastWordsRecord = new LastWordsRecord(new ChatMessageRecord("10002", "10001", false, 3, "voice.amr", null));
            Assert.Equal("[图片]", ProgramHost.Invoke(() => MainWindow.GetSharedResourceSet().FormatUnitName(bob)));
            // The last item rendered in the open chat is a text item that names the speaker before
            // the label.
            ProgramHost.OnUi(() => Assert.Equal("Bob: [图片]", ((TextItem)panel.GetChatContent().GetRenderer().GetItems().Last()).Text));
        }

        [Fact]
        public void NotDisturbAndTopChat_AreKeptByTheServer_ForTheNextLogin()
        {
            LogIn("10001", "alice123", "10003");
            ChatClient.TalkService<CydebexUser, CydebexGroup, CydebexOrganization> session = AppServices.GetChatContext().Session();
            // The switches that make these calls (UserDetails) sit in main-window parts found by hidden names.
            session.SetNotDisturb2("10002");
            session.SetTopChat2("G001");
            session.SetTopChat2("10003");
            // Top chat is set for G001 and 10003 and then cancelled for G001, so only 10003
            // remains.
            session.CancelTopChat("G001");
            Assert.Equal(new[] { "10002" }, AppServices.GetChatContext().GetTalkDirectory().GetSelf().NotDisturbList);
            // The server's store is polled until it holds the same lists, because the calls reach
            // it asynchronously.
            WaitFor(() => this.server.Store.GetUser("10001").TopChatList.SequenceEqual(new[] { "10003" }) && this.server.Store.GetUser("10001").NotDisturbList.Contains("10002"));

            // Stopping drops the program's state, so the lists seen after the new login can only
            // have come from the server.
            StopProgram();
            WaitFor(() => !this.server.IsOnline("10001"));
            global::Login.LoginWindow.mainWin = null;
            LogIn("10001", "alice123", "10003");
            Assert.Equal(new[] { "10002" }, AppServices.GetChatContext().GetTalkDirectory().GetSelf().NotDisturbList);
            Assert.Equal(new[] { "10003" }, AppServices.GetChatContext().GetTalkDirectory().GetSelf().TopChatList);
        }

        [Fact]
        public void Records_AreKeptLocallyAndOnTheServer_AndMessagesToAnOfflineUserWaitForTheNextLogin()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                // Both messages are sent before 10001 logs in, so the server has to keep them for
                // that login.
                ChatMessageRecord away = bob.SendChat(this.Types, "10001", "while you were away", false);
                ChatMessageRecord news = bob.SendChat(this.Types, "G001", "group news", true);
                MainWindow main = LogIn("10001", "alice123", "10003");
                // After login they arrive as waiting messages and are stored locally.
                WaitFor(() => LocalRecord(away.GUID) != null && LocalRecord(news.GUID) != null);

                ChatClient.TalkService<CydebexUser, CydebexGroup, CydebexOrganization> session = AppServices.GetChatContext().Session();
                Assert.Contains(session.LoadFirstChatRecords(), r => r.GUID == away.GUID);
                Assert.Contains(session.LoadFirstGroupChatRecords(), r => r.GUID == news.GUID);
                // With a null start, GetChatRecordList4Load returns the chat's history, here the
                // single group message.
                Assert.Equal(new[] { news.GUID }, session.GetChatRecordList4Load("G001", null).Select(r => r.GUID));

                // An opened chat shows its history from the server.
                ChatPanel panel = OpenChat(main, "10002");
                ProgramHost.OnUi(() => Assert.Equal("while you were away", Shown(Item<ChatMessageBubble>(panel, away.GUID))));
                ProgramHost.OnUi(() =>
                {
                    Type(panel.GetInputBox(), "back");
                    PressEnter(panel.GetInputBox());
                });
                ChatMessageRecord back = bob.WaitFor<ChatMessageRecord>(this.Types.Chat);
                Assert.Equal("back", LocalRecord(back.GUID).ContentString);
                // From the start, 10002's history is the waiting message and then the reply;
                // starting at back.GUID, only the records before it come back, here just the
                // first.
                Assert.Equal(new[] { away.GUID, back.GUID }, session.GetChatRecordList4Load("10002", null).Select(r => r.GUID));
                Assert.Equal(new[] { away.GUID }, session.GetChatRecordList4Load("10002", back.GUID).Select(r => r.GUID));
            }
        }
        [Fact]
        public void EmptyInput_IsNotSent()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ChatPanel panel = OpenChat(main, "10002");
                // Enter on an empty box sends nothing and sets lastInputEmpty.
                ProgramHost.OnUi(() => PressEnter(panel.GetInputBox()));
                Assert.True(panel.lastInputEmpty);
                // The send button's click then shows the prompt for a second (its command is bound to a hidden event name).
                ProgramHost.OnUi(() => Call(panel, "OnSendButtonClick", new Button(), null));
                // The empty-input prompt opens at once and then closes by itself, which the wait
                // below checks.
                Assert.True(ProgramHost.Invoke(() => Field<ContextMenu>(panel, "emptyPrompt").IsOpen));
                WaitFor(() => !ProgramHost.Invoke(() => Field<ContextMenu>(panel, "emptyPrompt").IsOpen));
                ProgramHost.OnUi(() =>
                {
                    Type(panel.GetInputBox(), "x");
                    PressEnter(panel.GetInputBox());
                });
                Assert.Equal("x", bob.WaitFor<ChatMessageRecord>(this.Types.Chat).ContentString);
                // Exactly one chat message reached the peer, the "x", so the empty presses sent
                // nothing.
                Assert.Single(bob.Received, r => r.Item2 == this.Types.Chat);
                // Sending text clears the empty flag again.
                Assert.False(panel.lastInputEmpty);
            }
        }
    }
}
