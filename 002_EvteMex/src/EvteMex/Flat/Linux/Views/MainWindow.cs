/*
 * Main window of the chat client. It holds the handlers, session bridge, panels, chat boxes and
 * layout grids, which other code reads and replaces through the get/set pairs. It also tracks a
 * view state as a string that is compared against resource-table entries. The constructor stores
 * the passed-in handlers and login status and hooks the closing, closed and initialized events.
 * OnInitialized then sets up the organization button, the title and the window-level mouse, size
 * and drag events. When files are dragged over the open chat box, the first file is offered for
 * sending to that friend or group, and a confirmation dialog decides whether it is sent.
 */
using CPF;
using CPF.Controls;
using CPF.Input;
using CPF.Shapes;
using System;
using System.Collections.Generic;
using System.Text;
using ESBasic.ObjectManagement.Managers;
using ESPlus.Application.CustomizeInfo;
using ESFramework.Boost.DynamicGroup.Passive;
using ESFramework.Boost.NetworkDisk.Passive;
using EvteMex.Flat.Linux.Controls;
using EvteMex.Flat.Linux.Controls.Templates;
using TalkBase;

namespace EvteMex.Flat.Linux.Views;

public partial class MainWindow : Window, ContactDisplay.IContactDisplayProvider
    {
        #region 成员变量

        /// <summary>
        /// Keyed by string with int values; IdToNameIndex below has the opposite key and value
        /// types, and both start empty.
        /// </summary>
        private ObjectManager<string, int> NameIndex = new ObjectManager<string, int>();
        private List<string> NotDisturbIds = new List<string>();
        /// <summary>
        /// Set once a drag is inside the open chat box and cleared only by OnDragLeave; in
        /// OnDragOver it gates group chat boxes.
        /// </summary>
        private bool IsDragOverChatBox;
        /// <summary>
        /// Set after the first file of a drag has been offered for sending, so later DragOver
        /// events of the same drag send nothing; cleared by OnDragLeave.
        /// </summary>
        private bool IsFileDropped;

        internal ObjectManager<int, string> IdToNameIndex = new ObjectManager<int, string>();
        internal StringBuilder LogBuffer;

        private ICustomizeHandler CustomizeHandler;
        private NDiskPassiveHandler NetworkDiskHandler;
        private DynamicGroupOutter DynamicGroupGateway;
        private INDiskOutter NetworkDiskGateway;
        private TalkPresentation.TalkPresenter<CydebexUser, CydebexGroup, CydebexOrganization> OrgDirectory;
        private TalkBridge.TalkSessionBridge<CydebexUser, CydebexGroup, CydebexOrganization> SessionBridge;

        /// <summary>
        /// Defaults to Online, but the constructor always overwrites it with the status passed at
        /// login.
        /// </summary>
        private UserStatus LoginUserStatus = UserStatus.Online;
        private bool IsSessionActive;
        internal string PendingMessage = string.Empty;
        private Grid ContactGrid;
        private bool IsFriendPanelVisible = false;
        private Border StatusBorder;
        internal Ellipse OnlineStatusDot;
        internal Ellipse BusyStatusDot;
        internal bool IsAutoScrollEnabled = true;
        private TextBlock NicknameText;
        private TextBlock SignatureText;
        private TextBlock DepartmentText;
        private TextBlock TitleText;
        private string SearchText = "";
        private Picture AvatarPicture;
        private UserListViews.UserListControl AvatarLoaderService;
        internal static bool IsTrayMinimized;
        private bool IsLoading = false;
        internal Button SendButton;
        private RecentChats.RecentChatPanel MessageHistory;
        private UserInfoMenu UserInfoPopup;
        private NotifyListPanel2 FriendListPanel;
        private NotifyListPanel2 GroupListPanel;
        private TabLayouts.GridTabControl FileTransferService;
        private VerifyMsg VerificationPanel;
        private List<string> SelectedUserIds;
        private string LastSelectedUser;
        private AppShell.MainWindow2 CurrentUserProfile;
        private ContextMenu ContactContextMenu;
        private ContextMenu GroupContextMenu;
        private FlatContextMenu MessageContextMenu;
        private CreateGroup GroupCreator;
        internal ChatInfo.Views.ChatInfoPanel ConversationListView;
        internal ObjectManager<string, ChatSessions.ChatSession> ChatBoxes = new ObjectManager<string, ChatSessions.ChatSession>();
        internal ObjectManager<string, FlatChatGroupBox> GroupChatBoxes = new ObjectManager<string, FlatChatGroupBox>();
        internal ChatInfo.Views.ChatInfoPanel ReceivedNotices;
        internal ChatInfo.Views.ChatInfoPanel SentNotices;
        internal OrgTree.OrgTreeControl StartupSettings;
        internal static Panel ChatPanel;
        internal Picture LogoPicture;
        internal static Panel SidePanel;
        internal bool IsMessageReady;
        private bool IsDropEnabled;
        private Grid DropTargetGrid;
        internal Picture BackgroundPicture;
        internal Grid SearchGrid;
        internal Picture ProfilePicture;
        internal static Grid LeftColumnGrid;
        internal static Grid RightColumnGrid;
        internal Picture EmojiPicture;
        internal Picture FacePicture;
        internal int CurrentPageIndex = 1;
        /// <summary>
        /// Starts equal to the resource string that IsInitialState compares with, so IsInitialState
        /// is true until SetCurrentViewState assigns another value.
        /// </summary>
        private string CurrentViewState = Resources.StringDecryptor.GetStringAt(14654);
        internal Border InputBorder;
        internal TextBox InputTextBox;
        internal Button AttachButton;
        internal Picture AttachIcon;
        internal Button ScreenshotButton;
        internal Picture ScreenshotIcon;
        internal Button EmojiButton;
        internal Picture EmojiIcon;
        internal Button FileButton;
        internal Picture FileIcon;
        internal Button VoiceButton;
        internal Picture VoiceIcon;
        internal Button VideoButton;
        internal Picture VideoIcon;
        /// <summary>
        /// These grids are static and so shared by every MainWindow instance. OnDragOver reads the
        /// sizes of SidebarGrid and HeaderGrid to turn the pointer position into chat-box
        /// coordinates, so they must be assigned before a drag arrives.
        /// </summary>
        internal static Grid ToolbarGrid;
        internal static Grid HeaderGrid;
        internal static Grid SidebarGrid;
        internal static Grid FooterGrid;
        internal Grid ChatContainer;
        private static int ActiveDropCount;
        internal static int WindowCount;
        internal static UserListModels.UserListModel AppConfig;
        internal Dictionary<string, ChatHistoryWindows.ChatHistoryWindow> SessionMap;
        private TextBlock StatusText;
        private TextBlock CountText;
        private Button CloseButton;
        private static UnitNaming.IUnitNameFormatter SharedResourceSet;
        private static Foundation.IWindowManager SharedThemeSet;
        private static UnhandledMessages.IUnhandledMessageManager statusBar;
        private NotifyIcon TrayIcon;
        private FriendTree.FriendListControl ShellHost;
        private GroupTree.GroupTreeControl SessionHost;
        private bool IsInitialized = true;

        #endregion

        #region 构造方法
        internal MainWindow(ICustomizeHandler handler, NDiskPassiveHandler _nDiskPassiveHandler, DynamicGroupOutter _dynamicGroupOutter, UserStatus _loginUserStatus)
        {
            Assets.AvatarCache.SetActiveScreen(this.Screen);
            CustomizeHandler = handler;
            NetworkDiskHandler = _nDiskPassiveHandler;
            DynamicGroupGateway = _dynamicGroupOutter;
            LoginUserStatus = _loginUserStatus;
            // The handlers are attached in the constructor, so they are in place before the window
            // can raise any of these events.
            this.Closing += OnClosing;
            this.Closed += OnApplicationExit;
            this.Initialized += OnWindowLoaded;
        }

        #endregion

        internal ObjectManager<string, int> GetNameIndex()
        {
            return NameIndex;
        }

        internal void SetNameIndex(ObjectManager<string, int> value)
        {
            NameIndex = value;
        }

        /// <summary>
        /// Returns the NotDisturbIds list itself, not a copy, so a caller that changes it changes
        /// the window's list.
        /// </summary>
        internal List<string> GetPendingFilePaths()
        {
            return NotDisturbIds;
        }

        /// <summary>
        /// Replaces the reference only; the previous list is neither cleared nor copied.
        /// </summary>
        internal void SetPendingFilePaths(List<string> value)
        {
            NotDisturbIds = value;
        }

        internal Grid GetContactGrid()
        {
            return ContactGrid;
        }

        internal void SetContactGrid(Grid value)
        {
            ContactGrid = value;
        }

        internal UserInfoMenu GetUserInfoPopup()
        {
            return UserInfoPopup;
        }

        internal void SetUserInfoPopup(UserInfoMenu value)
        {
            UserInfoPopup = value;
        }

        internal AppShell.MainWindow2 GetCurrentUserProfile()
        {
            return CurrentUserProfile;
        }

        internal void SetCurrentUserProfile(AppShell.MainWindow2 value)
        {
            CurrentUserProfile = value;
        }

        internal List<string> GetSelectedUserIds()
        {
            return SelectedUserIds;
        }

        internal void SetSelectedUserIds(List<string> value)
        {
            SelectedUserIds = value;
        }

        internal VerifyMsg GetVerificationPanel()
        {
            return VerificationPanel;
        }

        internal void SetVerificationPanel(VerifyMsg value)
        {
            VerificationPanel = value;
        }

        internal RecentChats.RecentChatPanel GetMessageHistory()
        {
            return MessageHistory;
        }

        internal void SetMessageHistory(RecentChats.RecentChatPanel value)
        {
            MessageHistory = value;
        }

        internal CreateGroup GetGroupCreator()
        {
            return GroupCreator;
        }

        internal void SetGroupCreator(CreateGroup value)
        {
            GroupCreator = value;
        }

        internal ObjectManager<string, ChatSessions.ChatSession> GetChatBoxes()
        {
            return ChatBoxes;
        }

        internal void SetChatBoxes(ObjectManager<string, ChatSessions.ChatSession> value)
        {
            ChatBoxes = value;
        }

        internal ObjectManager<string, FlatChatGroupBox> GetGroupChatBoxes()
        {
            return GroupChatBoxes;
        }

        internal void SetGroupChatBoxes(ObjectManager<string, FlatChatGroupBox> value)
        {
            GroupChatBoxes = value;
        }

        internal Grid GetDropTargetGrid()
        {
            return DropTargetGrid;
        }

        internal void SetDropTargetGrid(Grid value)
        {
            DropTargetGrid = value;
        }

        internal string GetCurrentViewState()
        {
            return CurrentViewState;
        }

        internal void SetCurrentViewState(string value)
        {
            CurrentViewState = value;
        }

        /// <summary>
        /// Each of the four state checks compares CurrentViewState with a different resource entry
        /// using ordinal string equality; if those entries differ, at most one check is true at a
        /// time.
        /// </summary>
        internal bool IsInitialState()
        {
            return CurrentViewState == Resources.StringDecryptor.GetStringAt(14654);
        }

        internal bool IsLoginState()
        {
            return CurrentViewState == Resources.StringDecryptor.GetStringAt(14680);
        }

        internal bool IsChatState()
        {
            return CurrentViewState == Resources.StringDecryptor.GetStringAt(14714);
        }

        internal bool IsSettingsState()
        {
            return CurrentViewState == Resources.StringDecryptor.GetStringAt(14736);
        }

        /// <summary>
        /// This getter and the next two return static fields, so every MainWindow reads the same
        /// instance.
        /// </summary>
        internal static UnitNaming.IUnitNameFormatter GetSharedResourceSet()
        {
            return SharedResourceSet;
        }

        internal static Foundation.IWindowManager GetSharedThemeSet()
        {
            return SharedThemeSet;
        }

        internal static UnhandledMessages.IUnhandledMessageManager GetSharedLocalizerSet()
        {
            return statusBar;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The button is looked up by name after base.OnInitialized has run. It is shown only
            // when the organization option is on, and the title is replaced only when that option
            // is off.
            Button btnClose2 = FindPresenterByName<Button>(Resources.StringDecryptor.GetStringAt(14778));
            btnClose2.Visibility = Imaging.ControlExtensions.ToVisibility(Configuration.AppConfiguration.Options.OrgEnabled);
            if (!Configuration.AppConfiguration.Options.OrgEnabled)
            {
                Title = Resources.StringDecryptor.GetStringAt(14818);
            }
            MouseDown += OnPanelsOutsideClick;
            DesiredSizeChanged += OnWindowStateChanged;
            DragOver += OnDragOver;
            DragLeave += OnDragLeave;
            // AllowDrop lets the window accept drags, which the DragOver and DragLeave handlers
            // above depend on.
            AllowDrop = true;
        }

        private void OnDragLeave(object sender, EventArgs e)
        {
            // Resetting both flags here lets the next drag offer a file again.
            IsDragOverChatBox = false;
            IsFileDropped = false;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // The chat box on show is expected as ChatContainer's second child; with fewer than
            // two children there is nothing to drop on.
            var result = ChatContainer.Children.Count > 1;
            if (!result) return;
            var user = ChatContainer.Children[1];
            // At most one of these casts succeeds. For any other kind of child both are null and
            // the drag is ignored.
            var userChatBox = user as ChatSessions.ChatSession;
            var groupChatBox = user as FlatChatGroupBox;
            // && binds tighter than ||, so a one-to-one chat box passes on every drag-over event,
            // while a group chat box passes only until IsDragOverChatBox is set, once the drag is
            // over the chat box; that flag is cleared only by OnDragLeave.
            if (userChatBox != null || groupChatBox != null && IsDragOverChatBox == false)
            {
                var point = e.Location;
                // The pointer position is relative to the window, so subtracting the widths of the
                // two columns left of the chat and the header height gives chat-box coordinates.
                // Example: pointer (500, 120), DropTargetGrid 60 wide, SidebarGrid 250 wide and
                // header 50 high give x = 190 and y = 70, which lies inside a 600 by 400 chat box.
                var x = point.X - DropTargetGrid.ActualSize.Width - SidebarGrid.ActualSize.Width;
                var y = point.Y - HeaderGrid.ActualSize.Height;
                if (x > 0 && x < user.ActualSize.Width && y > 0 && y < user.ActualSize.Height)
                {
                    IsDragOverChatBox = true;
                    // Only the first file name is used; any further files in a multi-file drag are
                    // ignored.
                    List<string> filePath = (List<string>)e.Data.GetData(DataFormat.FileNames);
                    // The IsFileDropped check stops the repeated DragOver events of one drag from
                    // opening more than one confirmation dialog.
                    if (filePath != null && IsFileDropped == false)
                    {
                        var path = filePath[0];
                        if (userChatBox != null)
                        {
                            SendFileToChatBox(path, userChatBox);
                        }
                        else
                        {
                            SendFileToGroupBox(path, groupChatBox);
                        }
                        // Set as soon as the async call returns at its first await, without
                        // waiting for the dialog, so the guard already holds while the dialog is
                        // open.
                        IsFileDropped = true;
                    }
                }
            }
        }

        /// <summary>
        /// A file dropped on the open one-to-one chat: DragFileSelWindows asks first, with the
        /// friend's name and head image, and only its OK sends the file.
        /// </summary>
        private async void SendFileToChatBox(string path, ChatSessions.ChatSession chatBox)
        {
            // Only the file-name part of the path appears in the dialog; the full path goes to
            // DropSendFiles.
            DragFileSelWindows ask = new DragFileSelWindows(chatBox.user.DisplayName, Assets.AvatarCache.GetHeadImage(chatBox.user), System.IO.Path.GetFileName(path));
            // OnDragOver does not wait for this async void method. The file is sent only when the
            // dialog's result converts to true.
            if (Convert.ToBoolean(await ask.ShowDialog(this)))
            {
                chatBox.DropSendFiles(path);
            }
        }

        /// <summary>
        /// The same question for a file dropped on the open group chat, with the group's name.
        /// </summary>
        private async void SendFileToGroupBox(string path, FlatChatGroupBox groupBox)
        {
            // No head image is passed for a group, only its name and the file name.
            DragFileSelWindows ask = new DragFileSelWindows(groupBox.group.Name, null, System.IO.Path.GetFileName(path));
            if (Convert.ToBoolean(await ask.ShowDialog(this)))
            {
                groupBox.DropSendFiles(path);
            }
        }
    }
