/*
 * Hosts a resizable chat window with a custom title bar, a chat panel, and a side tab listing file
 * transfers. InitializeComponent builds the layout, then looks up the named chat panel, tab and
 * transfer panel and wires their events. When a send starts, TrackTransfer shows the side tab and
 * adds the project to the list. Transfer events from the panel feed status lines into the chat
 * panel. When the panel reports that all tasks are finished, the side tab is collapsed again.
 */
using System;
using System.Threading.Tasks;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF.Shapes;
using CPF.Styling;
using Assets;
using AppResources;
using FileTransferUi;
using ChatMessageHandling;
using ChatPanels;
using Client2;
using Dialogs3;
using Resources;

namespace FileTransferViews
{
    internal class FileTransferWindow : Window, IChatMessageHandler
    {
        /// <summary>
        /// These fields are filled by name lookup in InitializeComponent, and only outside design
        /// mode, so in the designer they stay null.
        /// </summary>
        private ChatPanel chatPanel;
        private TabControl tabLeft;
        private FileTransferPanel fileTransferPanel;

        public FileTransferWindow()
        {
            // Closing the window also closes the transfer panel, so the panel can end its work
            // before the window goes away.
            this.Closing += new EventHandler<ClosingEventArgs>(OnClosing);
        }

        void OnClosing(object sender, ClosingEventArgs args)
        {
            this.fileTransferPanel.Close();
        }

        /// <summary>
        /// Row 0 is a 60-pixel title bar that spans both columns. In row 1, the chat panel spans
        /// both columns at first, and the tab sits in the 216-wide column 1, collapsed. The
        /// presenters are resolved only after the tree exists, and they must be resolved before the
        /// event wiring that uses them.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.Icon = AvatarCache.GetStatusIconSheet();// 窗体图标
            this.CanResize = true;
            this.Size = SizeField.Fill;
            this.CommandContext = this;
            ViewFill changeBackColorForButtonEnter = "#8D8E96";
            ViewFill backColorWhite = (ViewFill)Color.White;
            this.Title = "EvteMex";
            this.Width = 675f;
            this.Height = 510f;
            this.Background = null;
            this.Children.Add(new Panel()// 边框
            {
                BorderFill = "#ADB8E1",
                BorderThickness = new Thickness(2f),
                BorderType = BorderType.BorderThickness,
                ClipToBounds = true,
                Background = (ViewFill)Color.White,
                MarginRight = 0f,
                Size = SizeField.Fill,
                Children =
                {
                    new Grid()
                    {
                        Size = SizeField.Fill,
                        RowDefinitions =
                        {
                            new RowDefinition(){ Height = 60},
                            new RowDefinition()
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition(),
                            new ColumnDefinition(){ Width = 216}
                        },
                        Children=
                        {
                            new Panel()
                            {
                                Size = SizeField.Fill,
                                Background = "#ADB8E1",
                                Children =
                                {
                                    // 图标
                                    new Picture(){ Stretch = Stretch.Fill, MarginTop = 6, MarginLeft = 5, Width = 20, Height = 20, Source = AvatarCache.GetAppIcon() },
                                    new TextBlock(){ Text = "EvteMex", MarginLeft = 30, MarginTop = 8 },
                                    // 最小化、最大化、关闭、切回小屏
                                    new Panel()
                                    {
                                        MarginRight = 74,
                                        MarginTop = 0,
                                        ToolTip = "最小化",
                                        Name = "btnMin",
                                        Width = 30,
                                        Height = 30,
                                        Children =
                                        {
                                            new Line()
                                            {
                                                MarginLeft = 8,
                                                MarginTop = 2,
                                                StartPoint = new Point(1f, 13f),
                                                EndPoint = new Point(14f, 13f),
                                                StrokeStyle = new Stroke(){ DashStyle = DashStyles.Solid, LineJoin = LineJoins.Round, MiterLimit =10f, LineCap = LineCaps.Round, Width = 1f },
                                                IsAntiAlias = true,// 平滑
                                                StrokeFill = backColorWhite
                                            }
                                        },
                                        Commands = { { "MouseLeftDown", new Action<CpfObject,object>( OnMinimizeClick ) } },
                                        Triggers =
                                        {
                                            new Trigger("IsMouseOver",Relation.Me,null){
                                                Setters = { {"Background",changeBackColorForButtonEnter} }}
                                        }
                                    },
                                    new Panel()
                                    {
                                        ToolTip = "最大化",
                                        Name = "btnMax",
                                        Width = 30,
                                        Height = 30,
                                        MarginTop = 0,
                                        MarginRight = 35,
                                        Children =
                                        {
                                            new Rectangle()
                                            {
                                                Width = 14,
                                                Height = 12,
                                                StrokeStyle = new Stroke(){ DashStyle = DashStyles.Solid, LineJoin = LineJoins.Round, MiterLimit =10f, LineCap = LineCaps.Round, Width = 1f },
                                                StrokeFill = backColorWhite
                                            },
                                        },
                                        Commands = { { "MouseLeftDown", new Action<CpfObject,object>(OnMaximizeClick) } },
                                        Bindings = { { "Visibility", "WindowState", this, BindingMode.OneWay, MaximizedToVisibility, null } },
                                        Triggers =
                                        {
                                            new Trigger("IsMouseOver",Relation.Me,null){
                                                Setters = { {"Background",changeBackColorForButtonEnter} }}
                                        }
                                    },// 鼠标经过时，背景色变换(悬浮)
                                    new Panel()
                                    {
                                        ToolTip = "还原",
                                        Name = "btnBack",
                                        Width = 30,
                                        Height = 30,
                                        MarginTop = 0,
                                        MarginRight = 35,
                                        Children =
                                        {
                                            new Rectangle()
                                            {
						  		  				 MarginTop = 15,
                                                 MarginLeft = 8,
                                                Width = 11,
                                                Height = 8,
                                                StrokeStyle = new Stroke(){ DashStyle = DashStyles.Solid, LineJoin = LineJoins.Round, MiterLimit =10f, LineCap = LineCaps.Round, Width = 1f },
                                                StrokeFill = backColorWhite
                                            },
                                            new Polyline()
                                            {
                                                 MarginTop = 11,MarginLeft= 12,
                                                Points = { new Point( 0f, 3f), new Point( 0, 0 ),
                                                new Point( 9f, 0 ), new Point( 9f, 7f ),new Point( 6f, 7f ) },
                                                StrokeFill = backColorWhite,
                                                StrokeStyle = new Stroke(){ DashStyle = DashStyles.Solid, LineJoin = LineJoins.Round, MiterLimit =10f, LineCap = LineCaps.Round, Width = 1f }
                                            }
                                        },
                                        Commands = { { "MouseLeftDown", new Action<CpfObject,object>(OnRestoreClick) } },
                                        Bindings = { { "Visibility", "WindowState", this, BindingMode.OneWay, NormalToVisibility, null } },
                                        Triggers =
                                        {
                                            new Trigger("IsMouseOver",Relation.Me,null){
                                                Setters = { {"Background",changeBackColorForButtonEnter} }}
                                        }
                                    },// 鼠标经过时，背景色变换(悬浮)
                                    new Panel()
                                    {
                                        MarginRight = 0,
                                        MarginTop = 0,
                                        Name = "btnClose",
                                        ToolTip = "关闭",
                                        Width = 30,
                                        Height = 28,
                                        Children =
                                        {
                                            new Line()
                                            {
                                                MarginTop = 8,
                                                MarginLeft = 8,
                                                StartPoint = new Point(1f, 1f),
                                                EndPoint = new Point(14f, 13f),
                                                StrokeStyle = new Stroke(){ DashStyle = DashStyles.Solid,  LineJoin = LineJoins.Round, MiterLimit = 10f, LineCap = LineCaps.Round, Width = 1f },
                                                IsAntiAlias = true,// 平滑
                                                StrokeFill = backColorWhite
                                            },
                                            new Line()
                                            {
                                                MarginTop = 8,
                                                MarginLeft = 8,
                                                StartPoint = new Point(14f, 1f),
                                                EndPoint = new Point(1f, 13f),
                                                StrokeStyle = new Stroke(){ DashStyle = DashStyles.Solid, LineJoin = LineJoins.Round, MiterLimit = 10f, LineCap = LineCaps.Round, Width = 1f },
                                                IsAntiAlias = true,// 平滑
                                                StrokeFill = backColorWhite
                                            }
                                        },
                                        Commands = { { "MouseLeftDown", new Action<CpfObject,object>(OnCloseClick) } },
                                        Triggers =
                                        {
                                            new Trigger("IsMouseOver",Relation.Me,null){
                                                Setters = { {"Background",changeBackColorForButtonEnter} }}
                                        }
                                    },// 鼠标经过时，背景色变换(悬浮)
                                    new Button(){ Classes = "closebtn", MarginLeft = 10, MarginBottom = 3, Width = 29, Height = 26,Background = Color.Transparent, BorderThickness = new Thickness(0f), BorderType = BorderType.BorderThickness, Content = new Picture(){Stretch = Stretch.Fill, Source = ResourceDialogs.LoadResourceBitmap("switch_basic") },
                                        Commands = { { "MouseLeftDown", new Action<CpfObject,object>(OnSendFileClick)} }
                                    }
                                },
                                Attacheds = { { Grid.RowIndex, 0 }, { Grid.ColumnSpan, 2 } },
                                Commands = { { "MouseLeftDown", new Action<CpfObject,object>(OnTitleBarMouseDown) } }
                            },
                            new ChatPanel()
                            {
                                PresenterFor = this,
                                Name = "ctrl_talkRecord",
                                BorderThickness = new Thickness(0f, 0f, 2f, 0f),
                                BorderType = BorderType.BorderThickness,
                                BorderFill = (ViewFill)Color.Transparent,
                                Size = SizeField.Fill,
                                Attacheds = { { Grid.RowIndex, 1 }, { Grid.ColumnSpan, 2 } }
                            },
                            new TabControl()
                            {
                                Name = "tab_left",
                                PresenterFor = this,
                                Size = SizeField.Fill,
                                Background = (ViewFill)Color.White,
                                Visibility = Visibility.Collapsed,
                                Items =
                                {
                                    new TabItem()
                                    {
                                        Header = "线上文件",
                                        Content = new FileTransferPanel()
                                        {
                                            Name = "ctrl_fileTransList",
                                            PresenterFor = this,
                                            Size = SizeField.Fill
                                        }
                                    }
                                },
                                Attacheds = { { Grid.RowIndex, 1 }, { Grid.ColumnIndex, 1 } }
                            }
                        }
                    }
                }
            });

            this.LoadStyleFile(string.Format("res://Designer.Views.AgsnpN3AP2cYhT3O2cL,Designer/Design/{0}/Monochrome/AgsnpN3AP2cYhT3O2cL.css", "Windows"), false);
            if (!DesignMode)
            {
                this.chatPanel = this.FindPresenterByName<ChatPanel>("ctrl_talkRecord");
                this.tabLeft = this.FindPresenterByName<TabControl>("tab_left");
                this.fileTransferPanel = this.FindPresenterByName<FileTransferPanel>("ctrl_fileTransList");
                chatPanel.SetUnit(AppServices.GetChatContext().GetTalkDirectory().GetSelf());
                chatPanel.AddLoaded(new System.Action(OnRequireClose));
                fileTransferPanel.Initialize(AppServices.GetChatContext().RapidEngine().FileOutter, new ESBasic.Func<ESPlus.FileTransceiver.ITransferingProject, bool>(IsOwnTransfer), this);
                fileTransferPanel.FileTransDisruptted += new ESBasic.CbGeneric<string, bool, ESPlus.FileTransceiver.FileTransDisrupttedType, string>(OnFileTransDisrupted);
                fileTransferPanel.CreatFileTransEvent += new ESBasic.CbGeneric<ESPlus.FileTransceiver.ITransferingProject>(OnFileTransCreated);
                fileTransferPanel.AllTaskFinished += new ESBasic.CbSimple(HideFilePanel);
                fileTransferPanel.BeginSendFileEvent += new ESBasic.CbGeneric<ESPlus.FileTransceiver.ITransferingProject>(ResendFile);
            }
        }

        /// <summary>
        /// The maximize and restore buttons share MarginRight 35, so these two converters swap
        /// them. When Maximized, maximize is hidden and restore shows. When Normal, maximize shows
        /// and restore is hidden.
        /// </summary>
        private static object MaximizedToVisibility(object state)
        {
            return (WindowState)state == WindowState.Maximized ? Visibility.Hidden : Visibility.Visible;
        }

        private static object NormalToVisibility(object state)
        {
            return (WindowState)state == WindowState.Normal ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// 用户在关闭主窗口
        /// </summary>
        private void OnRequireClose()
        {
            this.Close();
        }

        private void SelectFileToSend()
        {
            this.SendFile(false);
        }
        /// <summary>
        /// This is an async void method, so its errors never reach a caller; the catch turns them
        /// into a tip. Nothing happens while the chat context is not connected. A cancelled dialog
        /// gives null or an empty result and returns early. Only the first selected file is sent.
        /// </summary>
        private async void SendFile(bool isFolder)
        {
            try
            {
                if (AppServices.GetChatContext().Connected)
                {
                    var filePath = "";

                    if (isFolder)
                    {
                        Task<string> folderTask = ResourceDialogs.ShowFolderDialog(this, "选择文件夹");
                        // ConfigureAwait(true) resumes on the captured context, so the later
                        // TrackTransfer call touches the UI from the window's thread.
                        await folderTask.ConfigureAwait(true);
                        if (folderTask.Result == null || folderTask.Result.Length == 0) return;
                        else filePath = folderTask.Result;
                    }
                    else
                    {
                        Task<string[]> filesTask = ResourceDialogs.ShowOpenDialog(this, "选择文件", false);
                        await filesTask.ConfigureAwait(true);
                        if (filesTask.Result == null || filesTask.Result.Length == 0) return;
                        else filePath = filesTask.Result[0];
                    }

                    if (filePath != null)
                    {
                        var parameter = new ESPlus.FileTransceiver.SendingFileParas(20480, 0);
                        // The comment is built with the current account id in both user positions.
                        // BeginSendFile hands back the new project id through the out parameter,
                        // and TrackTransfer uses that id to show and list the transfer.
                        AppServices.GetChatContext().RapidEngine().FileOutter.BeginSendFile(null, filePath,
                            TalkBase.Comment4OfflineFile.BuildComment(AppServices.GetChatContext().AccountId(),
                            AppServices.GetChatContext().AccountId(), string.Empty),
                            parameter, out string tranProjectID);

                        this.TrackTransfer(tranProjectID);
                    }
                }
            }
            catch (Exception exc)
            {
                Notifier.ShowTip(AvatarCache.SoftwareName, exc.Message);
            }
        }

        /// <summary>
        /// This is wired to the panel's BeginSendFileEvent. It cancels the existing project, then
        /// starts a new send of the same OriginPath under a fresh project id. The cast requires the
        /// concrete TransferingProject type.
        /// </summary>
        private void ResendFile(ESPlus.FileTransceiver.ITransferingProject e)
        {
            try
            {
                ESPlus.FileTransceiver.TransferingProject s = (ESPlus.FileTransceiver.TransferingProject)e;
                AppServices.GetChatContext().RapidEngine().FileOutter.CancelTransfering(s.ProjectID, null);
                var parameter = new ESPlus.FileTransceiver.SendingFileParas(20480, 0);

                AppServices.GetChatContext().RapidEngine().FileOutter.BeginSendFile(null, s.OriginPath,
                    TalkBase.Comment4OfflineFile.BuildComment(AppServices.GetChatContext().AccountId(),
                    AppServices.GetChatContext().AccountId(), string.Empty),
                    parameter, out string tranProjectID);

                this.TrackTransfer(tranProjectID);
            }
            catch (Exception exc)
            {
                Notifier.ShowTip(AvatarCache.SoftwareName, exc.Message);
            }
        }

        /// <summary>
        /// 显示/关闭文件面板
        /// </summary>
        private void HideFilePanel()
        {
            this.ShowFilePanel(false);
        }
        /// <summary>
        /// Hiding collapses the tab and sets the chat panel's span back to 2, so it fills both
        /// columns. Showing sets the span to 1, so the chat panel keeps column 0 and the tab takes
        /// the 216-wide column 1.
        /// </summary>
        private void ShowFilePanel(bool isShowFileForm)
        {
            if (isShowFileForm == false)
            {
                this.tabLeft.Visibility = Visibility.Collapsed;
                Grid.ColumnSpan.Invoke(chatPanel, 2);
            }
            else
            {
                this.tabLeft.Visibility = Visibility.Visible;
                Grid.ColumnSpan.Invoke(chatPanel, 1);
            }
        }


        private void OnAutoAcceptUpdate(string e, bool g)
        {
        }

        /// <summary>
        /// The prefix stays empty unless the project comment yields an offline-file user id. The
        /// folder marker is appended only to a non-empty prefix. The path shown is OriginPath for a
        /// sender and LocalSavePath for a receiver.
        /// </summary>
        private void OnFileTransCreated(ESPlus.FileTransceiver.ITransferingProject e)
        {
            ESPlus.FileTransceiver.TransferingProject t = (ESPlus.FileTransceiver.TransferingProject)e;
            string pre = TalkBase.Comment4OfflineFile.ParseUserID(t.Comment) == null ? string.Empty : StringDecryptor.GetStringAt(8014);
            if (t.IsFolder && string.IsNullOrEmpty(pre) == false)
                pre += "(文件夹)";
            string title = string.Format(StringDecryptor.GetStringAt(8076), t.ProjectName,
                (t.IsSender ? StringDecryptor.GetStringAt(8068) : StringDecryptor.GetStringAt(8060)));

            if (t.IsSender)
                chatPanel.OnEmptyStatus(title, t.OriginPath);
            else
                chatPanel.OnEmptyStatus(title, t.LocalSavePath);
        }

        private void OnFileTransDisrupted(string projectID, bool isSender, ESPlus.FileTransceiver.FileTransDisrupttedType disruptType, string sourceType)
        {
            // The last argument is true only when sourceType equals that exact literal.
            string message = ESFramework.Boost.FileTransHelper.GetTipMessage4FileTransDisruptted(projectID, isSender, disruptType,
                        sourceType == "FaceFileTransController");
            chatPanel.AddSystemTip(message);
        }

        /// <summary>
        /// Initialize receives this as the filter for which projects the panel handles.
        /// Network-disk projects are rejected. When the destination is a server user, the user id
        /// inside the offline-file comment must be the current account. Otherwise the destination
        /// itself must be the current account.
        /// </summary>
        private bool IsOwnTransfer(ESPlus.FileTransceiver.ITransferingProject e)
        {
            ESPlus.FileTransceiver.TransferingProject project = (ESPlus.FileTransceiver.TransferingProject)e;
            var ndiskParas = ESFramework.Boost.NetworkDisk.Comment4NDisk.Parse(project.Comment);
            if (ndiskParas != null) return false;
            if (ESFramework.NetServer.IsServerUser(project.DestUserID))
            {
                var offlineUserID = TalkBase.Comment4OfflineFile.ParseUserID(project.Comment);
                return offlineUserID == AppServices.GetChatContext().AccountId();
            }
            return project.DestUserID == AppServices.GetChatContext().AccountId();
        }

        internal void StartTransferDisplay(string tranProjectID, bool isHistory)
        {
            // The panel is shown before the project is looked up, so it appears even for a history
            // entry.
            this.ShowFilePanel(true);
            ESPlus.FileTransceiver.TransferingProject project = AppServices.GetChatContext().RapidEngine().FileOutter.GetTransferingProject(tranProjectID);
            if (isHistory)
            {
                string title = project.IsFolder ? "(文件夹)" : string.Empty;
                // For a resumed history transfer, a tip with the project name and its formatted
                // total size is added first.
                chatPanel.AddSystemTip(string.Format("恢复离线文件传输 [{0}] {1}", project.ProjectName, ESBasic.Helpers.PublicHelper.GetSizeString(project.TotalSize)));
            }

            fileTransferPanel.AddFileProjectTransfering("", tranProjectID, isHistory, false);
        }

        internal void TrackTransfer(string tranProjectID)
        {
            this.StartTransferDisplay(tranProjectID, false);
        }

        /// <summary>
        /// Only text messages are displayed, and any other type is ignored. Exceptions are logged
        /// with a "RecvMessage:" prefix rather than rethrown.
        /// </summary>
        public void HandleChatMessage(TalkBase.ChatMessageRecord data)
        {
            try
            {
                switch (data.ChatMessageType)
                {
                    case (int)ESFramework.ChatMessageType.Text:
                        chatPanel.TryDisplayMessage(data, false);
                        break;
                }
            }
            catch (Exception exc)
            {
                AvatarCache.GetLogger().LogWithTime("RecvMessage:" + exc.Message);
            }
        }
        /// <summary>
        /// These buttons sit inside the title bar panel, whose MouseLeftDown starts DragMove.
        /// Marking the event handled keeps the click from also reaching that command.
        /// </summary>
        private void OnMinimizeClick(CpfObject e, object g)
        {
            (g as MouseButtonEventArgs).Handled = true;
            WindowState = WindowState.Minimized;
        }

        private void OnMaximizeClick(CpfObject e, object g)
        {
            (g as MouseButtonEventArgs).Handled = true;
            WindowState = WindowState.Maximized;
        }

        private void OnRestoreClick(CpfObject e, object g)
        {
            (g as MouseButtonEventArgs).Handled = true;
            WindowState = WindowState.Normal;
        }
        
        private void OnCloseClick(CpfObject e, object g)
        {
            (g as MouseButtonEventArgs).Handled = true;
            Close();
        }

        private void OnSendFileClick(CpfObject e, object g)
        {
            // This opens the file picker, not the folder picker.
            SelectFileToSend();
        }

        /// <summary>
        /// Pressing anywhere on the title bar that no child button handles starts a window drag.
        /// </summary>
        private void OnTitleBarMouseDown(CpfObject e, object g)
        {
            DragMove();
        }
    }
}
