/*
 * Manages the detail panels beside the main chat area. A group or user detail view goes either in
 * a side column, which widens the window by 250, or in a footer grid when there is no room to the
 * right. Clicks outside these panels close them, and the same handler closes any member popup. A
 * one-shot flag set when a panel opens lets the next outside click pass without closing it.
 * GroupDetsils rebuilds the current group's member list with action entries in front, and
 * HandleMemberButtonClick tells those entries from real members by their tag strings.
 * BindTemplateParts looks up the named template elements that all of this works on.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF.Shapes;
using ESBasic.Loggers;
using EvteMex.Flat.Linux.Controls;
using EvteMex.Flat.Linux.Controls.Templates;
using System;
using Assets;
using ChatInfo.Views;
using Client2;
using ContactDisplay;
using e2KfFTeZx89GM2qPQ4b;
using FriendTree;
using GroupTree;
using Invocation;
using OrgTree;
using RecentChats;
using Resources;
using UserListViews;
using Contacts;
using Utilities;

namespace EvteMex.Flat.Linux.Views
{
	public partial class MainWindow : Window, IContactDisplayProvider
	{
        /// <summary>
        /// 单击鼠标左键事件
        /// </summary>
        /// <param name="e"></param>
        /// <param name="g"></param>
        internal void OnPanelsOutsideClick(object e, MouseButtonEventArgs g)
		{
            //查看详细框
            Point po = g.Location;
            // The bounds of the side panel and the footer grid are each built from the panel's
            // top-left point mapped by PointToView and its ActualSize, then tested against the
            // click location.
            Panel manage = SidePanel;
            Rect groups = new Rect(manage.PointToView(new Point(0, 0)), manage.ActualSize);
            Grid contents = FooterGrid;
            Rect contentspage = new Rect(contents.PointToView(new Point(0, 0)), contents.ActualSize);
            if (!groups.Contains(po) && (SidePanel.Visibility == Visibility.Visible))
            {
                // IsFriendPanelVisible is set to true by OnOpenDetailsClick and used up here, so
                // the first outside click after opening only clears it and leaves the panel open.
                if (!IsFriendPanelVisible)
                {
                    // The window is narrowed by the side column's 250 width only when it is not
                    // maximized.
                    if (WindowState != WindowState.Maximized)
                    {
                        if (SidePanel.Visibility == Visibility.Visible)
                        {
                            this.Width -= 250;
                        }
                    }

                    // The chat panel spans both columns again to fill the space the side column
                    // gave up, and the side panel's child is removed so the next open starts
                    // empty.
                    Grid.ColumnSpan(ChatPanel, 2);
                    SidePanel.Visibility = Visibility.Collapsed;
                    SidePanel.Children.RemoveAt(0);
                }
                else
                {
                    IsFriendPanelVisible = false;
                }
            }
            else if (!contentspage.Contains(po) && (FooterGrid.Visibility == Visibility.Visible))
            {
                // The footer grid is only hidden here; its child stays until the next open removes
                // it before adding a new one.
                if (!IsFriendPanelVisible)
                {
                    FooterGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    IsFriendPanelVisible = false;
                }
            }
            // This runs whether or not a panel closed. If the side panel holds a GroupDetails
            // whose group name box has focus, a click outside that box moves focus to the
            // groupMembersList button so the box loses it. The ActualSize.Width > 0 guard skips a
            // box with no laid-out width.
            if (SidePanel.Children.Count > 0)
            {
                var figure = SidePanel.Children[0] as GroupDetails;
                if (figure != null)
                {
                    var grp = figure.GetGroupNameBox();
                    Rect r0 = new Rect(grp.PointToView(new Point(0, 0)), grp.ActualSize);
                    if (grp.IsFocused && !r0.Contains(po) && grp.ActualSize.Width > 0)
                    {
                        var list = this.FindPresenterByName<Button>("groupMembersList");
                        list.Focus();
                    }
                }
            }
            // Every click handled here closes an open user info popup and clears the reference, so
            // ShowUserInfoMenu builds a new one next time.
            if (UserInfoPopup != null)
            {
                UserInfoPopup.IsOpen = false;
                UserInfoPopup = null;
            }

        }
        /// <summary>
        /// 隐藏详细面板
        /// </summary>
        internal void TogglePanels()
        {
            // The footer takes precedence: when it is visible only it is hidden, and the side
            // column is left as it is.
            if (FooterGrid.Visibility == Visibility.Visible)
            {
                FooterGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                Grid.ColumnSpan(ChatPanel, 2);
                // The width is reduced before the side panel is collapsed, because the visibility
                // check below would always fail after the collapse.
                if (this.WindowState != WindowState.Maximized)
                {
                    if (SidePanel.Visibility == Visibility.Visible)
                    {
                        this.Width -= 250;
                    }
                }
                SidePanel.Visibility = Visibility.Collapsed;
                // The removal is guarded, so an empty side panel does not throw here.
                if (SidePanel.Children.Count > 0)
                {
                    SidePanel.Children.RemoveAt(0);
                }
            }
        }
        /// <summary>
        /// 详细内容
        /// </summary>
        /// <param name="e"></param>
        /// <param name="g"></param>
        internal void OnOpenDetailsClick(object e, MouseButtonEventArgs g)
        {
            // Set first so that OnPanelsOutsideClick skips closing once.
            IsFriendPanelVisible = true;
            // i is the chat panel's left edge on screen and width its rendered width, so
            // WindowCount minus both is the room left to its right. With WindowCount 1400, i 300
            // and width 800 the room is 300, more than 250, so the side column opens. With width
            // 900 the room is 200 and the footer is used instead.
            var i = (int)ChatPanel.PointToScreen(new Point(0, 0)).X;//留言界面显示的宽度
            var width = (int)ChatPanel.RenderBounds.Width; //会话界面显示的宽度
            // The sender must be a TextBlock. Its Name chooses the group details; otherwise its
            // Tag holds a user ID.
            var element = (TextBlock)e;

            if (element.Name == "groups_details")
            {
                // Called before the panel is built because it refreshes AppConfig and
                // IsTrayMinimized, which the GroupDetails below takes as DataContext and IsOwner.
                GroupDetsils();
                // Side column path: the window widens by 250 and the chat panel narrows to one
                // column. If the side panel is already visible, neither branch runs and the
                // existing panel stays.
                if (WindowCount - i - width > 250 && SidePanel.Visibility != Visibility.Visible)
                {
                    this.Width += 250;
                    Grid.ColumnSpan(ChatPanel, 1);
                    SidePanel.Visibility = Visibility.Visible;
                    if (SidePanel.Children.Count > 0)
                    {
                        SidePanel.Children.RemoveAt(0);
                    }
                    // Height comes from a stored string through the FloatField cast. IsCompact is
                    // set only in the side-column form.
                    SidePanel.Children.Add(new GroupDetails()
                    {
                        Width = 250,
                        Height = (FloatField)StringDecryptor.GetStringAt(3154),
                        DataContext = AppConfig,
                        IsOwner = IsTrayMinimized,
                        IsCompact = true
                    });
                    SidePanel.Focus();
                }
                else if (SidePanel.Visibility != Visibility.Visible)
                {
                    // Footer path: the window is not resized, and any previous child is removed so
                    // the footer holds one detail view.
                    if (FooterGrid.Children.Count > 0)
                    {
                        FooterGrid.Children.RemoveAt(0);
                    }
                    FooterGrid.Visibility = Visibility.Visible;
                    FooterGrid.Focus();
                    FooterGrid.Children.Add(new GroupDetails()
                    {
                        MarginRight = 0,
                        Width = 250,
                        Height = (FloatField)StringDecryptor.GetStringAt(3154),
                        DataContext = AppConfig,
                        IsOwner = IsTrayMinimized
                    });
                }
            }
            else
            {
                // The sender's Tag must be set. Its string is the user ID, which is looked up in
                // the talk directory and wrapped in a MemberItem for the detail view.
                string id = element.Tag.ToString();
                var oUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(id);
                MemberItem vmodel = new MemberItem(oUser);
                // This is the same room test as in the group branch: the user view goes in the
                // side column when more than 250 is free, and in the footer otherwise.
                if (WindowCount - i - width > 250 && SidePanel.Visibility != Visibility.Visible)
                {
                    this.Width += 250;
                    Grid.ColumnSpan(ChatPanel, 1);
                    SidePanel.Visibility = Visibility.Visible;
                    SidePanel.Children.Add(new UserDetails()
                    {
                        Width = 250,
                        Height = (FloatField)StringDecryptor.GetStringAt(3154),
                        User = vmodel,
                        IsAlternate = true
                    });
                    SidePanel.Focus();
                }
                else
                {
                    if (SidePanel.Visibility != Visibility.Visible)
                    {
                        if (FooterGrid.Children.Count > 0)
                        {
                            FooterGrid.Children.RemoveAt(0);
                        }
                        FooterGrid.Visibility = Visibility.Visible;
                        FooterGrid.Focus();
                        FooterGrid.Children.Add(new UserDetails()
                        {
                            MarginRight = 0,
                            Width = 250,
                            User = vmodel,
                            Height = (FloatField)StringDecryptor.GetStringAt(3154)
                        });
                    }
                }
            }

        }
        /// <summary>
        /// 获取群聊详细
        /// </summary>
        internal void GroupDetsils()
        {
            try
            {
                // The chat box is expected at index 1 of ChatContainer. If that child is not a
                // FlatChatGroupBox nothing changes, and a missing child throws and lands in the
                // catch below.
                var groupbox = (this.ChatContainer.Children[1]) as FlatChatGroupBox;
                if (groupbox != null)
                {
                    // The group is fetched again by ID and stored back on the box, so the member
                    // list below is built from the directory's copy rather than the box's earlier
                    // one.
                    groupbox.group = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(groupbox.group.ID, false);
                    var group = groupbox.group;
                    // IsTrayMinimized holds IsGroupCreator's result for this group and later
                    // decides IsOwner on the detail view.
                    IsTrayMinimized = IsGroupCreator(group);
                    // A new collection replaces the old list, so repeated calls do not pile up
                    // entries.
                    groupbox.viewModel.UserList = new Collection<MemberItem>();
                    foreach (var item in group.MemberList)
                    {
                        var ouser = AppServices.GetChatContext().GetTalkDirectory().GetUser(item);
                        groupbox.viewModel.UserList.Add(new MemberItem(ouser));
                    }
                    // Action entries are inserted at index 0 in this order, so the add-members
                    // entry ends up first. A creator of a non-IsPrivate2 group with members A and
                    // B gets [添加成员, 添加备注, A, B]. A non-creator gets [添加成员, A, B], and an
                    // IsPrivate2 group gets [A, B].
                    if (IsTrayMinimized && !group.IsPrivate2)
                    {
                        // The icon path is the app base directory joined to a folder and a file
                        // name by UiResources.PathSeparator. The second argument becomes the
                        // entry's UserID, the same string HandleMemberButtonClick compares
                        // against.
                        var Addnotesuser = CreateUserWithImage(AppDomain.CurrentDomain.BaseDirectory + StringDecryptor.GetStringAt(19352) + UiResources.PathSeparator + StringDecryptor.GetStringAt(19378), StringDecryptor.GetStringAt(19426), "添加备注");
                        groupbox.viewModel.UserList.Insert(0, new MemberItem(Addnotesuser));
                    }
                    if (!group.IsPrivate2)
                    {
                        var Addmembersuser = CreateUserWithImage(AppDomain.CurrentDomain.BaseDirectory + StringDecryptor.GetStringAt(19352) + UiResources.PathSeparator + StringDecryptor.GetStringAt(19446), StringDecryptor.GetStringAt(19488), "添加成员");
                        groupbox.viewModel.UserList.Insert(0, new MemberItem(Addmembersuser));
                    }
                    // AppConfig becomes the group box's view model, which GroupDetails and
                    // EditGroupMember both use as DataContext.
                    AppConfig = groupbox.viewModel;
                }
            }
            catch (Exception e)
            {
                // Any failure here is logged and shown to the user, including an unreadable icon
                // file in CreateUserWithImage. AppConfig then keeps its previous value.
                AvatarCache.GetLogger().Log(e, "此处出现异常", ErrorLevel.Standard);
                UiResources.ShowMessage("此处出现异常" + e.Message, StringDecryptor.GetStringAt(1522));
            }
        }
        /// <summary>
        /// 创建一个带头像图片的用户对象
        /// </summary>
        /// <returns></returns>
        internal static CydebexUser CreateUserWithImage(string paths, string tag, string name)
        {
            // Builds a placeholder user for an action entry. The image at paths becomes the head
            // image bytes, HeadImageIndex is set to -1, tag becomes the UserID and name the
            // display name. Image.FromFile throws if the file cannot be read.
            CydebexUser user = new CydebexUser();
            var bg = Image.FromFile(paths);
            var a = ImageHelper.ImageToBytes(bg);
            user.UserID = tag;
            user.HeadImageIndex = -1;
            user.HeadImageData = a;
            user.Name = name;
            return user;
        }
        /// <summary>
        /// 群成员按钮事件
        /// </summary>
        /// <param name="e"></param>
        /// <param name="s"></param>
        internal void OnMemberButtonMouseEvent(object e, MouseEventArgs s)
        {
            // The handler is run through DelegateRunner.RunAction2 rather than called directly,
            // with both arguments passed on unchanged.
            DelegateRunner.RunAction2<object, MouseEventArgs>(new Action<object, MouseEventArgs>(HandleMemberButtonClick), e, s);
        }

        internal void HandleMemberButtonClick(object e, MouseEventArgs s)
        {
            // The chat box is read from index 1 of ChatContainer, as in GroupDetsils, and its
            // group ID is passed to the dialog as FallbackGroupId.
            var chatbox = this.ChatContainer.Children[1] as FlatChatGroupBox;
            Button b = (Button)e;
            // The button's ToolTip carries the entry's identity. A match with either action tag
            // opens EditGroupMember, and any other value is taken as a member's user ID.
            if (b.ToolTip.ToString() == StringDecryptor.GetStringAt(19488) || b.ToolTip.ToString() == StringDecryptor.GetStringAt(19426))
            {
                EditGroupMember group;
                // The add-members tag leaves IsAddingMembers at its default and the add-notes tag
                // sets it to false. Both dialogs share AppConfig as DataContext.
                if (b.ToolTip.ToString() == StringDecryptor.GetStringAt(19488))
                {
                    group = new EditGroupMember()
                    {
                        IsUpdateGroupDetail = true,
                        DataContext = AppConfig,
                        FallbackGroupId = chatbox.group.ID
                    };
                }
                else
                {
                    group = new EditGroupMember()
                    {
                        IsUpdateGroupDetail = true,
                        DataContext = AppConfig,
                        IsAddingMembers = false,
                        FallbackGroupId = chatbox.group.ID
                    };
                }
                group.ShowDialog(null);
            }
            else
            {
                // s is cast to MouseButtonEventArgs, so this path needs a mouse button event.
                ShowUserInfoMenu(b.ToolTip.ToString(), (MouseButtonEventArgs)s, e);
            }
        }
        /// <summary>
        /// 显示用户信息菜单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="s"></param>
        /// <param name="e"></param>
        internal void ShowUserInfoMenu(string user, MouseButtonEventArgs s, object e)
        {
            var userid = AppServices.GetChatContext().GetTalkDirectory().GetUser(user);
            // Acts as a toggle. With no popup, a new one opens anchored to the clicked button;
            // with one already referenced, only the reference is dropped.
            if (UserInfoPopup == null)
            {
                UserInfoPopup = new UserInfoMenu(new MemberItem(userid));
                var button = (Button)e;
                UserInfoPopup.Placement = PlacementMode.Margin;
                UserInfoPopup.PlacementTarget = button;
                UserInfoPopup.IsOpen = true;
            }
            else
            {
                UserInfoPopup = null;
            }
        }

        /// <summary>
        /// Resolves each named template element with FindPresenterByName and stores it in a field,
        /// with the names read from stored strings by index. The panel methods above rely on the
        /// ChatPanel, SidePanel, FooterGrid and ChatContainer fields assigned here.
        /// </summary>
        private void BindTemplateParts()
        {
            SendButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(19562));
            BusyStatusDot = FindPresenterByName<Ellipse>(StringDecryptor.GetStringAt(16014));
            OnlineStatusDot = FindPresenterByName<Ellipse>(StringDecryptor.GetStringAt(15292));
            MessageHistory = FindPresenterByName<RecentChatPanel>(StringDecryptor.GetStringAt(17216));
            LogoPicture = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(14878));
            StartupSettings = FindPresenterByName<OrgTreeControl>(StringDecryptor.GetStringAt(17592));
            ShellHost = FindPresenterByName<FriendListControl>(StringDecryptor.GetStringAt(17496));
            SessionHost = FindPresenterByName<GroupTreeControl>(StringDecryptor.GetStringAt(17660));
            ChatPanel = FindPresenterByName<Panel>(StringDecryptor.GetStringAt(16036));
            SidePanel = FindPresenterByName<Panel>(StringDecryptor.GetStringAt(17804));
            DropTargetGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(14654));
            BackgroundPicture = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(15126));
            SearchGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(14680));
            ProfilePicture = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(15352));
            LeftColumnGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(14736));
            RightColumnGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(14714));
            EmojiPicture = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(15680));
            FacePicture = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(15534));
            InputBorder = FindPresenterByName<Border>(StringDecryptor.GetStringAt(16744));
            InputTextBox = FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(16772));
            AttachButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(16876));
            AttachIcon = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(17038));
            ScreenshotButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(16172));
            ScreenshotIcon = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(16228));
            EmojiButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(8304));
            EmojiIcon = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(8340));
            FileButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(16544));
            FileIcon = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(16560));
            VoiceButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(16366));
            VoiceIcon = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(16390));
            VideoButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(3184));
            VideoIcon = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(3400));
            ToolbarGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(17254));
            HeaderGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(16084));
            SidebarGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(14834));
            FooterGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(17456));
            ChatContainer = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(17274));
            ConversationListView = FindPresenterByName<ChatInfoPanel>(StringDecryptor.GetStringAt(17566));
            ReceivedNotices = FindPresenterByName<ChatInfoPanel>(StringDecryptor.GetStringAt(17640));
            SentNotices = FindPresenterByName<ChatInfoPanel>(StringDecryptor.GetStringAt(17718));
            CloseButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(15868));
            StatusBorder = FindPresenterByName<Border>(StringDecryptor.GetStringAt(16214));
            AvatarPicture = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(14896));
            StatusText = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(19576));
            CountText = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(19602));
            ContactGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(17742));
            AvatarLoaderService = FindPresenterByName<UserListControl>(StringDecryptor.GetStringAt(17766));
            NicknameText = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(17426));
            SignatureText = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(17536));
            DepartmentText = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(17610));
            TitleText = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(17688));
            // The message context menu is created only after all the lookups are done.
            CreateMessageContextMenu();
        }
    }
}
