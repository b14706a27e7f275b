using CPF;
using CPF.Controls;
using CPF.Design;
using CPF.Drawing;
using TalkBase;
using EvteMex;
using EvteMex.Flat.Linux.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ESBasic.Loggers;
using ESPlus.FileTransceiver;
using Login;
using Client2;
using Contacts;
using Assets;
using Resources;
using TextUtilities;
using ChatPanels;
using RecentChats;
using Dialogs3;
using AppResources;
using Utilities;
using Invocation;
using ChatHistoryWindows;
using Imaging;

namespace ChatSessions
{
    /// <summary>
    /// The one-to-one chat view, the user counterpart of FlatChatGroupBox: a name block and the
    /// user's organisation line over a ChatPanel whose file and detail buttons come back here.
    /// </summary>
    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Main.css")]
    public class ChatSession : CPF.Controls.Control
    {
        internal ChatPanel chatPanel;

        internal TextBlock nameBlock;

        /// <summary>
        /// The line under the name: organisation and position.
        /// </summary>
        internal TextBlock orgNameBlock;

        internal string userId;

        internal CydebexUser user;

        private RecentChatPanel recentChatPanel;

        private MainWindow GetMainWindow()
        {
            return LoginWindow.mainWin;
        }

        /// <summary>
        /// The session key: the user's ID. Chat items built here carry it, and the session cache
        /// is keyed by it.
        /// </summary>
        internal string GetSessionGuid()
        {
            return userId;
        }

        internal ChatPanel GetChatPanel()
        {
            return chatPanel;
        }

        /// <summary>
        /// If the cache lookup throws, the error is logged and user stays null.
        /// </summary>
        internal ChatSession(string userID)
        {
            userId = userID;
            try
            {
                user = AppServices.GetChatContext().GetTalkDirectory().GetUser(userID);
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(36552), ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// The layout is the group box's two-row grid: the name row (height 0) over the chat panel.
        /// A comment name set on user before this runs is the name shown.
        /// </summary>
        protected override void InitializeComponent()
        {
            base.BorderThickness = StringDecryptor.GetStringAt(34936);
            base.BorderFill = Color.FromRgb((byte)234, (byte)231, (byte)230);
            base.BorderType = BorderType.BorderThickness;
            base.Background = StringDecryptor.GetStringAt(16154);
            Size = SizeField.Fill;
            nameBlock = new TextBlock
            {
                Classes = StringDecryptor.GetStringAt(36388),
                Width = TextMeasurer.MeasureText(user.DisplayName, new Font(StringDecryptor.GetStringAt(1692), 18f, FontStyles.Regular), 0).Width,
                Height = 18,
                Cursor = Cursors.Hand,
                FontSize = 18f,
                MaxWidth = 280,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Text = user.DisplayName,
                Tag = user.ID,
                Margin = StringDecryptor.GetStringAt(36598)
            };
            orgNameBlock = new TextBlock
            {
                Text = new MemberItem(user).OrgFullName,
                MarginTop = 24f
            };
            chatPanel = new ChatPanel
            {
                Size = SizeField.Fill,
                voiceInput = this
            };
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = 0
                    },
                    new RowDefinition()
                },
                Size = SizeField.Fill
            };
            Grid grid2 = new Grid
            {
                Background = StringDecryptor.GetStringAt(16154),
                Size = SizeField.Fill
            };
            ((CpfObject)grid2).Attacheds.Add<int>(Grid.RowIndex, 0);
            ((Panel)grid2).Children.Add(nameBlock);
            ((Panel)grid2).Children.Add(orgNameBlock);
            ((Panel)grid).Children.Add(grid2);
            ((CpfObject)chatPanel).Attacheds.Add<int>(Grid.RowIndex, 1);
            ((Panel)grid).Children.Add(chatPanel);
            Children.Add(grid);
            if (!base.DesignMode)
            {
                chatPanel.SetUnit(user);
                recentChatPanel = GetMainWindow().GetMessageHistory();
                nameBlock.MouseDown += GetMainWindow().OnOpenDetailsClick;
                chatPanel.GetChatContent().GetRenderer().SetFileControllerForUser(AppServices.GetChatContext(), AppServices.GetChatContext().RapidEngine().FileOutter, user.ID);
                base.DataContext = user;
            }
        }

        /// <summary>
        /// A file dropped on the view. Images go to the chat panel's own sender, a directory is
        /// refused, any other file goes through the file engine.
        /// </summary>
        public void DropSendFiles(string filePath)
        {
            if (Directory.Exists(filePath))
            {
                UiResources.ShowMessage(StringDecryptor.GetStringAt(36430), StringDecryptor.GetStringAt(1522));
                return;
            }
            SendPath(filePath);
        }

        internal void SendFile()
        {
            SendFileAsync();
        }

        private async void SendFileAsync()
        {
            // As in the group box, everything is caught here and shown as a tip.
            try
            {
                Task<string[]> selectFiles = ResourceDialogs.ShowOpenDialog(GetMainWindow(), StringDecryptor.GetStringAt(50928), false);
                await selectFiles.ConfigureAwait(true);
                if (selectFiles.Result == null || selectFiles.Result.Length == 0)
                {
                    return;
                }
                SendPath(selectFiles.Result[0]);
            }
            catch (Exception ex)
            {
                Notifier.ShowTip(AvatarCache.SoftwareName, ex.Message);
            }
        }

        /// <summary>
        /// Nothing is sent while the client is disconnected. The text after the last separator
        /// picks the chat panel's image sender; any other file is offered to the user directly, so
        /// the viewer's filter (destination equals this user) shows it, with the comment the group
        /// box gives its files (the receiver, the sender and a new GUID, by which the viewer keys
        /// the file's item), and the recent-chat entry gets the file notice as last words.
        /// </summary>
        private void SendPath(string filePath)
        {
            if (!AppServices.GetChatContext().Connected)
            {
                return;
            }
            try
            {
                int num = filePath.LastIndexOf(StringDecryptor.GetStringAt(30680));
                string text = filePath.Substring(num + 1, filePath.Length - num - 1);
                if (text == StringDecryptor.GetStringAt(29690) || text == StringDecryptor.GetStringAt(34252) || text == StringDecryptor.GetStringAt(29668) || text == StringDecryptor.GetStringAt(34262) || text == StringDecryptor.GetStringAt(29678) || text == StringDecryptor.GetStringAt(34272))
                {
                    chatPanel.SendFilesAsync(new string[1] { filePath });
                    return;
                }
                AppServices.GetChatContext().RapidEngine().FileOutter.BeginSendFile(user.ID, filePath, Comment4OfflineFile.BuildComment(user.ID, AppServices.GetChatContext().AccountId(), Guid.NewGuid().ToString()), new SendingFileParas(20480, 0), out string _);
                user.LastWordsRecord = new LastWordsRecord(AppServices.GetRapidPassiveEngine().CurrentUserID, user.ID, false, StringDecryptor.GetStringAt(52));
                DelegateRunner.RunAction1<IUnit>(UpdateRecentChat, user);
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(36622), ErrorLevel.Standard);
                UiResources.ShowMessage(ex.Message, StringDecryptor.GetStringAt(1522));
            }
        }

        private void UpdateRecentChat(IUnit unit)
        {
            recentChatPanel.UpdateRecentItem(unit, StringDecryptor.GetStringAt(52), true);
        }

        /// <summary>
        /// At most one history window is kept per user ID in the main window's SessionMap. An
        /// existing window is focused rather than opened again.
        /// </summary>
        internal void OpenUnitWindow()
        {
            if (GetMainWindow().SessionMap == null)
            {
                GetMainWindow().SessionMap = new Dictionary<string, ChatHistoryWindow>();
            }
            else if (GetMainWindow().SessionMap.ContainsKey(user.ID))
            {
                ((UIElement)GetMainWindow().SessionMap[user.ID]).Focus();
                return;
            }
            ChatHistoryWindow chatHistoryWindow = new ChatHistoryWindow(user.ID);
            GetMainWindow().SessionMap.Add(user.ID, chatHistoryWindow);
            ControlExtensions.ShowTopmost(chatHistoryWindow);
            chatHistoryWindow.ScrollToBottom();
        }

        /// <summary>
        /// A received or echoed message. The panel tells the user's own messages from the peer's by
        /// the speaker ID, so fromMyself needs no branch here.
        /// </summary>
        internal void HandleChatMessage(ChatMessageRecord record, bool fromMyself)
        {
            chatPanel?.TryDisplayMessage(record, false);
        }

        /// <summary>
        /// The recalled message becomes a notice; isMine picks the wording (recalled by the user or
        /// by the peer).
        /// </summary>
        internal void HandleRecallMessage(string unitId, string messageId, bool isMine)
        {
            chatPanel?.ApplyLastWords(messageId, true, !isMine);
        }

        /// <summary>
        /// The user has put the current user on the blacklist: the panel refuses further sends.
        /// </summary>
        internal void BlockSending()
        {
            if (chatPanel != null)
            {
                chatPanel.isSendingBlocked = true;
            }
        }
    }
}
