/*
 * Builds and drives a 250-pixel-wide group details panel: a member search box, a member preview,
 * group name, creator and announcement rows, two switches and a quit/delete button. The
 * constructor resolves the group from the main window's pending id. InitializeComponent builds the
 * tree and binds the named parts to fields. OnInitialized then fills the member list through
 * RefreshMembers and starts a short timer that syncs the switches. After that, clicks, wheel
 * events and text changes swap which grids are visible and call the chat session for
 * do-not-disturb, top-chat, rename, quit and delete.
 */
using System;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Timers;

using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF.Design;

using ESBasic.Loggers;
using TalkBase;
using Client2;
using Login;
using Assets;
using EvteMex.Flat.Linux.Views;
using App.Layout;
using Controls;
using Dialogs;
using App.Toolbox;
using ChatRegistry;
using TextUtilities;
using Dialogs3;
using DialogResults;
using UserListModels;
using Contacts;
using Utilities;
using Resources;

namespace EvteMex.Flat.Linux.Controls
{
    /// <summary>
    /// Loads the shared stylesheet at design time so the class names set in InitializeComponent,
    /// such as GroupsName and CreateName, resolve in the designer.
    /// </summary>
    [DesignerLoadStyle("res://EvteMexFlat/Stylesheet1.css")]
    public class GroupDetails : Control
    {
        /// <summary>
        /// Set once in the constructor from LoginWindow.mainWin; every later main-window call here
        /// goes through it or through LoginWindow.mainWin directly.
        /// </summary>
        private MainWindow __MainWindow;
        private Border __EditNameText;
        private PlaceholderTextBox __EditNameInput;
        /// <summary>
        /// Bound to the picture named EditCreateNamePicture (the dropdown arrow beside the name),
        /// not to the collapsed button named EditNameInputPic.
        /// </summary>
        private Picture __EditNameInputPic;
        /// <summary>
        /// Bound to the element named CreateNameTextBox, which is the inline editor that replaces
        /// the CreateName label.
        /// </summary>
        private TextBox __EditNameTextBox;
        /// <summary>
        /// Bound to the grid named PutMoreMemberGrid, the row holding the member-list toggle link.
        /// </summary>
        private Grid __LessOrEqual13Members;
        /// <summary>
        /// Bound to the grid named MoreThan13Members, the bottom bar in root row 2.
        /// </summary>
        private Grid __CheckMoreThan13Members;
        /// <summary>
        /// Both the search-result grid and its list box are named MoreThan13Member. This field is
        /// looked up with the Grid type and __MoreThan13Member with the WrapListBox type.
        /// </summary>
        private Grid __MoreThan13Members;
        private WrapListBox __ShowMemberList;
        private WrapListBox __MoreThan13Member;
        private TextBlock __PutMoreMemberTextBlock;
        private TextBlock __GroupChatTextBlock;
        private TextBlock __AnnouceTextBlock;
        private ScrollViewer __ContentScroll;
        /// <summary>
        /// Read only while InitializeComponent builds the action button and in DeleteOrQuitGroup
        /// and EditGroupNameLostFocus. Changing it after build does not relabel the button.
        /// </summary>
        internal Boolean IsOwner;
        /// <summary>
        /// Holds the first 12 members when the group has more than 13; otherwise it stays empty
        /// after each RefreshMembers.
        /// </summary>
        private Collection<MemberItem> _previewMembers;
        private Collection<MemberItem> _searchResults;
        /// <summary>
        /// Zero until the first RefreshMembers finishes, which lets that first Create call skip the
        /// main-window reload.
        /// </summary>
        private Int32 _refreshCount;
        private System.Timers.Timer _initTimer;
        private CydebexGroup _group;
        /// <summary>
        /// True while the announcement label shows the not-set placeholder, so a rename sends an
        /// empty announcement rather than the placeholder text.
        /// </summary>
        private Boolean _announceEmpty;
        private TextBlock __CreateName;
        private String _actionText;
        private Switch __TryChatSwitch;
        private Switch __GroupChatSwitch;
        private String _groupId;
        /// <summary>
        /// Read by GetBorderThickness when the component is built, so it must be set before
        /// InitializeComponent runs to take effect.
        /// </summary>
        internal Boolean IsCompact;
        /// <summary>
        /// Starts at 1 and is incremented on each timer tick; OnInitTimerElapsed acts when it
        /// reaches 2.
        /// </summary>
        private Int32 _timerTicks;

        internal TextBox GetGroupNameBox()
        {
            return this.__EditNameTextBox;
        }

        /// <summary>
        /// Compact mode draws top, right and bottom edges, for example (0,1,1,1). Otherwise only
        /// the left and top edges are drawn: (1,1,0,0).
        /// </summary>
        private Thickness GetBorderThickness()
        {
            if (this.IsCompact)
            {
                Single left = 0F;
                Single top = 1F;
                Single right = 1F;
                Single bottom = 1F;
                return new Thickness(in left, in top, in right, in bottom);
            }

            Single leftSide = 1F;
            Single topSide = 1F;
            Single rightSide = 0F;
            Single bottomSide = 0F;
            return new Thickness(in leftSide, in topSide, in rightSide, in bottomSide);
        }

        /// <summary>
        /// Depends on LoginWindow.mainWin being set and on its PendingMessage holding the group id.
        /// InitializeComponent reads _group.DisplayName and _group.Announce, so the group must
        /// resolve here.
        /// </summary>
        public GroupDetails()
        {
            this._previewMembers = new Collection<MemberItem>();
            this._refreshCount    =   0;
            _announceEmpty          = false;
            _timerTicks          =          1;
            __MainWindow            = LoginWindow.mainWin;
            _groupId      = __MainWindow.PendingMessage;
            _group              = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(_groupId, false);
        }

        /// <summary>
        /// The root grid has three rows (72, star, 44). Row 0 holds the name/search box. Rows 1–2
        /// hold the scrolling content. Row 2 also holds the collapsed bottom bar, and rows 1–2 hold
        /// the collapsed search-result grid that overlays the content. Owners get the 退出群组 (quit)
        /// label and others 删除群组 (delete), matching the branch in DeleteOrQuitGroup. String
        /// commands are resolved against this control because CommandContext is set to this. The
        /// named parts are fetched into fields only after the whole tree is attached. Switch and
        /// text events are wired last.
        /// </summary>
        protected override void InitializeComponent()
        {
            if (this.IsOwner)
            {
                this._actionText = "退出群组";
            }
            else
            {
                this._actionText = "删除群组";
            }
            
            this.BorderFill = Color.FromRgb(231, 231, 231);
            this.BorderThickness = this.GetBorderThickness();
            this.BorderType = BorderType.BorderThickness;
            this.Background = Color.White;
            this.CommandContext = this;
            UIElementCollection children = this.Children;
            Grid GroupDetails = new Grid();
            GroupDetails.Width = 250F;
            GroupDetails.Height = Single.NaN;
            UIElementCollection children2 = GroupDetails.Children;
            Grid Root = new Grid();
            Root.Size = SizeField.Fill;
            UIElementCollection children3 = Root.Children;
            Border EditNameText = new Border{
            MarginBottom = 14F,
            Name = "EditNameText",
            PresenterFor = this,
            Classes = "GroupsName",
            Width = 200F,
            Height = 26F,
            CornerRadius = "6"
            };
            Border border = EditNameText;
            Grid grid = new Grid();
            grid.Children.Add(new Picture{
            MarginLeft = -2F,
            Width = 16F,
            Height = 16F,
            Source = "/EvteMexFlat;component/Resources/main_edit_icon_16px.png"
            });
            UIElementCollection children4 = grid.Children;
            PlaceholderTextBox EditNameInput = new PlaceholderTextBox{
            Name = "EditNameInput",
            PresenterFor = this,
            AcceptsReturn = false,
            Classes = "GroupsName",
            Placeholder = "编辑群名",
            MarginLeft = 14F,
            TopOffset = 4,
            Width = 164F,
            Height = 26F,
            Background = Color.Transparent
            };
            ((CpfObject)EditNameInput).Commands.Add("Enter", "EditGroupNameEnter", null, new Object[0]);
            ((CpfObject)EditNameInput).Commands.Add("Leave", "EditGroupNameLeave", null, new Object[0]);
            children4.Add(EditNameInput);
            UIElementCollection children5 = grid.Children;
            Button button = new Button();
            ((UIElement)button).Visibility = Visibility.Collapsed;
            ((UIElement)button).Name = "EditNameInputPic";
            ((UIElement)button).PresenterFor = this;
            ((UIElement)button).Classes = "GroupsName";
            ((Control)button).CornerRadius = "6";
            ((UIElement)button).MarginRight = 6F;
            ((UIElement)button).Height = 16F;
            ((UIElement)button).Width = 16F;
            ((Control)button).Foreground = "#959595";
            ((Control)button).FontSize = 9F;
            ((ContentControl)button).Content = "/EvteMexFlat;component/Resources/main_edit_icon_16px.png";
            ((UIElement)button).IsAntiAlias = true;
            ((CpfObject)button).Commands.Add("Click", new Action<CpfObject, object>(this.OnClearSearchClick));
            children5.Add(button);
            border.Child = grid;
            ((CpfObject)EditNameText).Attacheds.Add(Grid.RowIndex, 0);
            children3.Add(EditNameText);
            UIElementCollection children6 = Root.Children;
            ScrollViewer ContentScroll = new ScrollViewer();
            ((UIElement)ContentScroll).Name = "ContentScroll";
            ((UIElement)ContentScroll).PresenterFor = this;
            ((UIElement)ContentScroll).Classes = "ContentScroll";
            ((UIElement)ContentScroll).MarginLeft = 14F;
            ((UIElement)ContentScroll).Size = SizeField.Fill;
            ((UIElement)ContentScroll).Width = 236F;
            ScrollViewer scrollViewer = ContentScroll;
            WrapPanel wrapPanel = new WrapPanel();
            ((UIElement)wrapPanel).MarginTop = 0F;
            ((UIElement)wrapPanel).Width = Single.NaN;
            UIElementCollection children7 = wrapPanel.Children;
            WrapPanel LessOrEqual13Members = new WrapPanel();
            ((UIElement)LessOrEqual13Members).Width = 221F;
            UIElementCollection children8 = LessOrEqual13Members.Children;
            WrapListBox ShowMemberList = new WrapListBox();
            ((UIElement)ShowMemberList).MarginTop = 0F;
            ((UIElement)ShowMemberList).Name = "ShowMemberList";
            ((UIElement)ShowMemberList).PresenterFor = this;
            ((UIElement)ShowMemberList).Width = 250F;
            ((UIElement)ShowMemberList).MarginLeft = 11F;
            ((ItemsControl<ListBoxItem>)ShowMemberList).ItemTemplate = new UIElementTemplate<ListBoxItem>(typeof(PictureButtonItem));
            children8.Add(ShowMemberList);
            children7.Add(LessOrEqual13Members);
            UIElementCollection children9 = wrapPanel.Children;
            WrapPanel CheckMoreThan13Members = new WrapPanel();
            ((UIElement)CheckMoreThan13Members).Width = Single.NaN;
            UIElementCollection children10 = CheckMoreThan13Members.Children;
            Grid PutMoreMemberGrid = new Grid{
            Name = "PutMoreMemberGrid",
            PresenterFor = this,
            Height = 34F,
            Width = 200F,
            MarginLeft = 11F,
            Cursor = Cursors.Hand,
            Visibility = Visibility.Collapsed
            };
            UIElementCollection children11 = PutMoreMemberGrid.Children;
            TextBlock textBlock = new TextBlock{
            Name = "PutMoreMemberTextBlock",
            PresenterFor = this,
            Text = "全部成员",
            Cursor = Cursors.Hand
            };
            ((CpfObject)textBlock).Commands.Add("Click", new Action<CpfObject, object>(this.OnShowAllMembersClick));
            children11.Add(textBlock);
            children10.Add(PutMoreMemberGrid);
            UIElementCollection children12 = CheckMoreThan13Members.Children;
            Border LineForms = new Border{
            MarginTop = 6F,
            BorderThickness = new Thickness(0F),
            BorderType = BorderType.BorderThickness,
            Width = 218F,
            Height = 1F,
            Background = Color.FromRgb(236, 236, 236)
            };
            children12.Add(LineForms);
            UIElementCollection children13 = CheckMoreThan13Members.Children;
            StackPanel GroupChat = new StackPanel{
            Width = 200F,
            MarginTop = 16F,
            Orientation = Orientation.Horizontal
            };
            ((Panel)GroupChat).Children.Add(new TextBlock{
            Text = "群聊",
            MarginLeft = 9F,
            FontSize = 14F
            });
            ((Panel)GroupChat).Children.Add(new TextBlock{
            Name = "GroupChatTextBlock",
            PresenterFor = this,
            MarginLeft = 16F,
            MaxWidth = 170F,
            TextTrimming = TextTrimming.WordEllipsis,
            MarginTop = 1F,
            FontSize = 13F,
            Foreground = Color.FromRgb(127, 127, 127)
            });
            children13.Add(GroupChat);
            UIElementCollection children14 = CheckMoreThan13Members.Children;
            StackPanel StackHeaderTextBlock = new StackPanel{
            MarginTop = 16F,
            Orientation = Orientation.Horizontal
            };
            ((Panel)StackHeaderTextBlock).Children.Add(new TextBlock{
            Text = "群名称",
            MarginLeft = 9F,
            FontSize = 14F
            });
            UIElementCollection children15 = ((Panel)StackHeaderTextBlock).Children;
            WrapPanel wrapPanel2 = new WrapPanel{
            MarginLeft = 9F,
            MarginTop = 1F,
            Background = Color.Transparent,
            Width = 230F
            };
            UIElementCollection children16 = wrapPanel2.Children;
            Border border2 = new Border{
            MarginLeft = 8F,
            BorderFill = null,
            Background = Color.Transparent
            };
            Border border3 = border2;
            TextBlock createName = new TextBlock{
            Name = "CreateName",
            PresenterFor = this,
            MarginLeft = 0F,
            FontSize = 13F,
            MaxWidth = 100F,
            Height = 20F,
            Text = _group.DisplayName,
            Foreground = Color.FromRgb(127, 127, 127),
            TextTrimming = TextTrimming.WordEllipsis
            };
            ((CpfObject)createName).Commands.Add("Click", "CreateName_Click", null, new Object[0]);
            ((CpfObject)createName).Commands.Add("MouseRightButtonDown", "CreateName_RightClick", null, new Object[0]);
            ((CpfObject)createName).Commands.Add("LostFocus", "CreateName_LostFocus", null, new Object[0]);
            border3.Child = createName;
            children16.Add(border2);
            UIElementCollection children17 = wrapPanel2.Children;
            TextBox textBox = new TextBox{
            AcceptsReturn = false,
            Visibility = Visibility.Collapsed,
            Classes = "CreateName",
            Name = "CreateNameTextBox",
            PresenterFor = this,
            Text = _group.DisplayName,
            MarginLeft = 0F,
            FontSize = 13F,
            MaxWidth = 100F,
            Height = 22F,
            Foreground = Color.FromRgb(127, 127, 127)
            };
            ((CpfObject)textBox).Commands.Add("Enter", "EditGroupNameEnter", null, new Object[0]);
            children17.Add(textBox);
            ((Panel)wrapPanel2).Children.Add(new Picture{
            Name = "EditCreateNamePicture",
            PresenterFor = this,
            Visibility = Visibility.Collapsed,
            Stretch = Stretch.Fill,
            MarginLeft = 8F,
            Source = "/EvteMexFlat;component/Resources/GroupDetail/dorpdown_arrow_16px.png"
            });
            children15.Add(wrapPanel2);
            children14.Add(StackHeaderTextBlock);
            UIElementCollection children18 = CheckMoreThan13Members.Children;
            StackPanel StackBlueTextBlock = new StackPanel{
            MarginTop = 16F,
            Orientation = Orientation.Horizontal
            };
            ((Panel)StackBlueTextBlock).Children.Add(new TextBlock{
            Text = "群公告",
            MarginLeft = 9F,
            FontSize = 14F
            });
            UIElementCollection children19 = ((Panel)StackBlueTextBlock).Children;
            TextBlock AnnouceTextBlock = new TextBlock{
            Name = "AnnouceTextBlock",
            PresenterFor = this,
            Text = _group.Announce,
            Cursor = Cursors.Hand,
            MarginLeft = 16F,
            MaxWidth = 170F,
            MarginTop = 1F,
            FontSize = 13F,
            Height = 20F,
            TextTrimming = TextTrimming.WordEllipsis,
            Foreground = Color.FromRgb(127, 127, 127)
            };
            ((CpfObject)AnnouceTextBlock).Commands.Add("Click", new Action<CpfObject, object>(this.OnAnnounceClick));
            children19.Add(AnnouceTextBlock);
            children18.Add(StackBlueTextBlock);
            UIElementCollection children20 = CheckMoreThan13Members.Children;
            Grid grid2 = new Grid{
            Width = 200F,
            MarginTop = 16F,
            MarginLeft = 10F
            };
            UIElementCollection children21 = grid2.Children;
            Border border4 = new Border{
            MarginTop = 0F,
            BorderThickness = new Thickness(0F),
            BorderType = BorderType.BorderThickness,
            Width = 218F,
            Height = 1F,
            Background = Color.FromRgb(236, 236, 236)
            };
            children21.Add(border4);
            grid2.Children.Add(new TextBlock{
            MarginTop = 22F,
            MarginLeft = 0F,
            Text = "聊天记录的漫游",
            FontSize = 14F,
            Width = 160F
            });
            grid2.Children.Add(new Switch{
            Name = "TryChatSwitch",
            PresenterFor = this,
            MarginTop = 22F,
            MarginRight = 0F,
            Width = 42F,
            Height = 18F,
            Cursor = Cursors.Hand
            });
            grid2.Children.Add(new TextBlock{
            MarginTop = 58F,
            MarginLeft = 0F,
            Text = "群消息提醒",
            FontSize = 14F,
            Width = 160F
            });
            grid2.Children.Add(new Switch{
            Name = "GroupChatSwitch",
            PresenterFor = this,
            Cursor = Cursors.Hand,
            MarginTop = 58F,
            MarginRight = 0F,
            Width = 42F,
            Height = 18F
            });
            UIElementCollection children22 = grid2.Children;
            Border LineForms2 = new Border{
            MarginTop = 88F,
            BorderThickness = new Thickness(0F),
            BorderType = BorderType.BorderThickness,
            Width = 218F,
            Height = 1F,
            Background = Color.FromRgb(236, 236, 236)
            };
            children22.Add(LineForms2);
            UIElementCollection children23 = grid2.Children;
            Button deleteQuitButton = new Button();
            ((UIElement)deleteQuitButton).MarginTop = 106F;
            ((UIElement)deleteQuitButton).Width = 72F;
            ((UIElement)deleteQuitButton).Height = 20F;
            ((UIElement)deleteQuitButton).Classes = "CreateName";
            ((ContentControl)deleteQuitButton).Content = _actionText;
            ((Control)deleteQuitButton).FontSize = 14F;
            ((Control)deleteQuitButton).Foreground = Color.Red;
            ((UIElement)deleteQuitButton).Cursor = Cursors.Hand;
            ((CpfObject)deleteQuitButton).Commands.Add("Click", new Action<CpfObject, object>(this.OnDeleteQuitClick));
            children23.Add(deleteQuitButton);
            children20.Add(grid2);
            children7.Add(CheckMoreThan13Members);
            ((ContentControl)scrollViewer).Content = wrapPanel;
            ((CpfObject)ContentScroll).Attacheds.Add(Grid.RowIndex, 1);
            ((CpfObject)ContentScroll).Attacheds.Add(Grid.RowSpan, 2);
            children6.Add(ContentScroll);
            UIElementCollection children24 = Root.Children;
            Grid MoreThan13Members = new Grid{
            Name = "MoreThan13Members",
            PresenterFor = this,
            Height = 34F,
            Width = 250F,
            MarginBottom = 0F,
            MarginLeft = 2F,
            Visibility = Visibility.Collapsed,
            Background = Color.FromRgb(245, 245, 245)
            };
            UIElementCollection children25 = MoreThan13Members.Children;
            TextBlock arrowTextBox = new TextBlock{
            Text = "<  群成员",
            Cursor = Cursors.Hand
            };
            ((CpfObject)arrowTextBox).Commands.Add("Click", "arrowTextBox_Click", null, new Object[0]);
            children25.Add(arrowTextBox);
            ((CpfObject)MoreThan13Members).Attacheds.Add(Grid.RowIndex, 2);
            children24.Add(MoreThan13Members);
            UIElementCollection children26 = Root.Children;
            Grid PutMoreMemberGridGrid = new Grid();
            ((UIElement)PutMoreMemberGridGrid).Name = "MoreThan13Member";
            ((UIElement)PutMoreMemberGridGrid).PresenterFor = this;
            ((UIElement)PutMoreMemberGridGrid).Size = SizeField.Fill;
            ((UIElement)PutMoreMemberGridGrid).Visibility = Visibility.Collapsed;
            ((CpfObject)PutMoreMemberGridGrid).Attacheds.Add(Grid.RowIndex, 1);
            ((CpfObject)PutMoreMemberGridGrid).Attacheds.Add(Grid.RowSpan, 2);
            UIElementCollection children27 = PutMoreMemberGridGrid.Children;
            ShowMemberList = new WrapListBox();
            ((UIElement)ShowMemberList).MarginTop = 0F;
            ((UIElement)ShowMemberList).Name = "MoreThan13Member";
            ((UIElement)ShowMemberList).PresenterFor = this;
            ((UIElement)ShowMemberList).Width = 250F;
            ((UIElement)ShowMemberList).MarginLeft = 25F;
            ((ItemsControl<ListBoxItem>)ShowMemberList).ItemTemplate = new UIElementTemplate<ListBoxItem>(typeof(PictureButtonItem));
            children27.Add(ShowMemberList);
            children26.Add(PutMoreMemberGridGrid);
            Root.RowDefinitions.Add(new RowDefinition{
            Height = new GridLength(72F)
            });
            Root.RowDefinitions.Add(new RowDefinition());
            Root.RowDefinitions.Add(new RowDefinition{
            Height = new GridLength(44F)
            });
            children2.Add(Root);
            children.Add(GroupDetails);
            this.__EditNameText = this.FindPresenterByName<Border>("EditNameText");
            this.__EditNameInput = this.FindPresenterByName<PlaceholderTextBox>("EditNameInput");
            this.__EditNameInputPic = this.FindPresenterByName<Picture>("EditCreateNamePicture");
            this.__EditNameTextBox = this.FindPresenterByName<TextBox>("CreateNameTextBox");
            this.__MoreThan13Member = this.FindPresenterByName<WrapListBox>("MoreThan13Member");
            this.__CreateName = this.FindPresenterByName<TextBlock>("CreateName");
            this.__AnnouceTextBlock = this.FindPresenterByName<TextBlock>("AnnouceTextBlock");
            this.__LessOrEqual13Members = this.FindPresenterByName<Grid>("PutMoreMemberGrid");
            this.__CheckMoreThan13Members = this.FindPresenterByName<Grid>("MoreThan13Members");
            this.__ShowMemberList = this.FindPresenterByName<WrapListBox>("ShowMemberList");
            this.__MoreThan13Members = this.FindPresenterByName<Grid>("MoreThan13Member");
            this.__ContentScroll = this.FindPresenterByName<ScrollViewer>("ContentScroll");
            this.__PutMoreMemberTextBlock = this.FindPresenterByName<TextBlock>("PutMoreMemberTextBlock");
            this.__GroupChatTextBlock = this.FindPresenterByName<TextBlock>("GroupChatTextBlock");
            this.__TryChatSwitch = this.FindPresenterByName<Switch>("TryChatSwitch");
            this.__GroupChatSwitch = this.FindPresenterByName<Switch>("GroupChatSwitch");
            ((ToggleButton) this.__TryChatSwitch).Checked += new EventHandler(this.OnTryChatSwitchChecked);
            ((ToggleButton) this.__TryChatSwitch).Unchecked += new EventHandler(this.OnTryChatSwitchUnchecked);
            ((ToggleButton) this.__GroupChatSwitch).Checked += new EventHandler(this.OnGroupChatSwitchChecked);
            ((ToggleButton) this.__GroupChatSwitch).Unchecked += new EventHandler(this.OnGroupChatSwitchUnchecked);
            ((UIElement) this.__ShowMemberList).MouseWheel += new EventHandler<MouseWheelEventArgs>(this.OnMemberListMouseWheel);
            this.__EditNameInput.TextChanged += new EventHandler(this.OnSearchTextChanged);
        }

        /// <summary>
        /// The message-reminder switch reflects the main window's selected-id list, and the roaming
        /// switch reflects its pending-path list. The TryChat handlers check the list before
        /// acting, so setting a state that already matches the list changes nothing there.
        /// </summary>
        internal void RefreshToggleStates()
        {
            ((ToggleButton) this.__GroupChatSwitch).IsChecked = LoginWindow.mainWin.GetSelectedUserIds().Contains(this._groupId);
            ((ToggleButton) this.__TryChatSwitch).IsChecked = LoginWindow.mainWin.GetPendingFilePaths().Contains(this._groupId);
        }

        /// <summary>
        /// Only an edit that was actually made replaces the shown announcement, which is then no
        /// longer the placeholder. A cancelled dialog keeps the old text.
        /// </summary>
        private void OnAnnounceEditorClosing(Object sender, ClosingEventArgs args)
        {
            // The sender is cast directly, so this handler is only meant for EditGroupAnnouce
            // dialogs.
            EditGroupAnnouce editGroupAnnouce = (EditGroupAnnouce) sender;
            if (editGroupAnnouce.IsEdit)
            {
                this.__AnnouceTextBlock.Text = editGroupAnnouce.GetAnnounceText();
                this._announceEmpty = false;
            }
        }

        /// <summary>
        /// Despite its label, this switch controls do-not-disturb: leaving it clears the id from
        /// the pending list, cancels it in the session and hides the marker in the message history.
        /// It does nothing if the id is already absent.
        /// </summary>
        private void OnTryChatSwitchUnchecked(Object sender, EventArgs args)
        {
            MainWindow mainWindow = this.__MainWindow;
            Boolean contains    =   mainWindow.GetPendingFilePaths().Contains(this._group.ID);
            if (contains)
            {
                mainWindow.GetPendingFilePaths().Remove(this._group.ID);
                AppServices.GetChatContext().Session().CancelNotDisturb(this._group.ID);
                LoginWindow.mainWin.GetMessageHistory().SetDontDisturb(this._group.ID, Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Mirror of the unchecked handler. It adds the id, sets do-not-disturb in the session and
        /// shows the history marker, only when the id is not yet listed.
        /// </summary>
        private void OnTryChatSwitchChecked(Object sender, EventArgs args)
        {
            MainWindow mainWindow = this.__MainWindow;
            Boolean contains    =   mainWindow.GetPendingFilePaths().Contains(this._group.ID);
            if (!contains)
            {
                mainWindow.GetPendingFilePaths().Add(this._group.ID);
                AppServices.GetChatContext().Session().SetNotDisturb2(this._group.ID);
                LoginWindow.mainWin.GetMessageHistory().SetDontDisturb(this._group.ID, Visibility.Visible);
            }
        }

        /// <summary>
        /// Removes the group id from the selected-id list through both main-window references,
        /// cancels top chat in the session and refreshes the group's history item.
        /// </summary>
        private void OnGroupChatSwitchUnchecked(Object sender, EventArgs args)
        {
            List<String> stringList = this.__MainWindow.GetSelectedUserIds();
            stringList.Remove(this._groupId);
            LoginWindow.mainWin.GetSelectedUserIds().Remove(this._groupId);
            AppServices.GetChatContext().Session().CancelTopChat(this._groupId);
            LoginWindow.mainWin.GetMessageHistory().RefreshUserItem(this._group);
        }

        /// <summary>
        /// Checking only registers the group id with UiResources; the list and session updates of
        /// the unchecked path are not repeated here.
        /// </summary>
        private void OnGroupChatSwitchChecked(Object sender, EventArgs args)
        {
            UiResources.RegisterOnlineUser(this._group.ID);
        }

        /// <summary>
        /// A blank or whitespace-only query restores the normal view. Otherwise the session's user
        /// search is kept only for users in the group's member list. For example, three hits with
        /// two members give two items. Each keystroke builds a fresh result collection.
        /// </summary>
        private void OnSearchTextChanged(Object sender, EventArgs args)
        {
            PlaceholderTextBox searchBox = (PlaceholderTextBox) sender;
            String text = searchBox.Text.Trim();
            if (String.IsNullOrEmpty(text))
            {
                this.ClearSearch();
            }
            else
            {
                ((UIElement) this.__MoreThan13Members).Visibility = Visibility.Visible;
                ((UIElement) this.__CheckMoreThan13Members).Visibility = Visibility.Collapsed;
                ((UIElement) this.__ContentScroll).Visibility = Visibility.Collapsed;
                this._searchResults = new Collection<MemberItem>();
                List<string> memberList = this._group.MemberList;
                List<IUser> iuserList = AppServices.GetChatContext().Session().SearchUserList(text);
                foreach (IUser user in iuserList)
                {
                    if (memberList.Contains(user.ID))
                    {
                        CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(user.ID);
                        this._searchResults.Add(new MemberItem(cydebexUser));
                    }
                }
                ((MultiSelector<ListBoxItem>) this.__MoreThan13Member).SelectedIndex = -1;
                ((ItemsControl<ListBoxItem>) this.__MoreThan13Member).Items = (IList) this._searchResults;
            }
        }

        /// <summary>
        /// Undoes the search view: the overlay is collapsed, the bottom bar and content come back,
        /// and the result list is emptied with its selection reset.
        /// </summary>
        private void ClearSearch()
        {
            ((UIElement) this.__MoreThan13Members).Visibility = Visibility.Collapsed;
            ((UIElement) this.__CheckMoreThan13Members).Visibility = Visibility.Visible;
            ((UIElement) this.__ContentScroll).Visibility = Visibility.Visible;
            this._searchResults = new Collection<MemberItem>();
            ((MultiSelector<ListBoxItem>) this.__MoreThan13Member).SelectedIndex = -1;
            ((ItemsControl<ListBoxItem>) this.__MoreThan13Member).Items = (IList) null;
        }

        /// <summary>
        /// The first RefreshMembers call runs with _refreshCount at zero, so it does not trigger
        /// the main-window reload. An empty announcement shows 暂未设置 and sets _announceEmpty. The
        /// creator's display name fills the label next to 群聊.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            this.RefreshMembers(GroupChangedType.Create, null);
            if (String.IsNullOrEmpty(this._group.Announce))
            {
                this.__AnnouceTextBlock.Text = "暂未设置";
                this._announceEmpty = true;
            }
            IUnit iunit = AppServices.GetChatContext().GetTalkDirectory().FindUnit(this._group.CreatorID);
            ((TextBlock) this.__GroupChatTextBlock).Text = iunit.DisplayName;
            this._initTimer = new System.Timers.Timer();
            this._initTimer.Elapsed += new ElapsedEventHandler(this.OnInitTimerElapsed);
            this._initTimer.Interval = 10d;
            this._initTimer.Start();
        }

        /// <summary>
        /// _timerTicks starts at 1, so the toggles are read on the second Elapsed event, about 20
        /// ms after start, and the timer is then stopped. Elapsed runs on a thread-pool thread, so
        /// the toggles are set on the UI thread.
        /// </summary>
        private void OnInitTimerElapsed(Object sender, ElapsedEventArgs args)
        {
            // With ticks starting at 1, this matches on the second Elapsed event. The timer then
            // stops, so the toggles are synced once.
            if (this._timerTicks == 2)
            {
                Invocation.DelegateRunner.RunAction(this.RefreshToggleStates);
                this._initTimer.Stop();
            }
            this._timerTicks++;
        }

        /// <summary>
        /// Works directly on the DataContext's UserList, so adds and removals change that shared
        /// collection, not a copy. MemberQuit and MemberKick remove the first item with a matching
        /// ID and ignore unknown ids. MemberAdd ignores ids the directory cannot resolve. Dissolve
        /// only toggles the main window panels.
        /// </summary>
        internal void RefreshMembers(GroupChangedType changeType, String userId = null)
        {
            this._previewMembers = new Collection<MemberItem>();
            Collection<MemberItem> members = new Collection<MemberItem>();
            // Skips the main-window refresh on the first call from OnInitialized, which would
            // otherwise reload the details while they are still being built. Later Create
            // refreshes do reload.
            if (this._refreshCount > 0 && changeType == GroupChangedType.Create)
            {
                this.__MainWindow.GroupDetsils();
            }
            UserListModel userListModel   =
                (UserListModel) this.DataContext;
            members = userListModel.UserList;
            if (changeType == GroupChangedType.MemberAdd)
            {
                CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(userId);
                if (cydebexUser != null)
                {
                    members.Add(new MemberItem(cydebexUser));
                }
            }
            else if (changeType == GroupChangedType.MemberQuit)
            {
                MemberItem member = members.Find(e=>e.ID ==   userId);
                if (member != null)
                {
                    members.Remove(member);
                }
            }
            else if (changeType == GroupChangedType.Dissolve)
            {
                LoginWindow.mainWin.TogglePanels();
            }
            else if (changeType == GroupChangedType.MemberKick)
            {
                MemberItem member = members.Find(e=>e.ID ==   userId);
                if (member != null)
                {
                    members.Remove(member);
                }
            }
            // Above 13 members only the first 12 are previewed and the link row is shown. For
            // example, 20 members show 12, while exactly 13 are all listed.
            if (members.Count > 13)
            {
                Int32 index = 0;
                foreach (MemberItem memberItem      in
                    members)
                {
                    if (index == 12)
                    {
                        break;
                    }
                    this._previewMembers.Add(memberItem);
                    ++index;
                }
                ((MultiSelector<ListBoxItem>) this.__ShowMemberList).SelectedIndex = -1;
                ((ItemsControl<ListBoxItem>) this.__ShowMemberList).Items = (IList) this._previewMembers;
                ((UIElement) this.__LessOrEqual13Members).Visibility = Visibility.Visible;
            }
            else
            {
                ((MultiSelector<ListBoxItem>) this.__ShowMemberList).SelectedIndex = -1;
                ((ItemsControl<ListBoxItem>) this.__ShowMemberList).Items = (IList) members;
            }
            // Counted after the list is updated, so only the very first call sees zero.
            ++this._refreshCount;
            this.Invalidate();
        }

        /// <summary>
        /// Heights and offset are truncated to integers. With a scroll height of 400, extraHeight
        /// is 88.42. For a list of 600, offsets above 191.58 hide the bottom bar and show the link
        /// row. Offsets below 571.58 (and at or below 191.58) do the reverse.
        /// </summary>
        private void OnMemberListMouseWheel(Object sender, MouseWheelEventArgs args)
        {
            WrapListBox listBox = (WrapListBox) sender;
            Int32 listHeight    =   (Int32)
                ((UIElement)listBox).ActualSize.Height;
            Int32 offset = (Int32) this.__ContentScroll.VerticalOffset;
            Single scrollHeight = ((UIElement) this.__ContentScroll).ActualSize.Height;
            Double extraHeight = scrollHeight - 311.581055;
            if (offset > listHeight - extraHeight - 320)
            {
                ((UIElement) this.__CheckMoreThan13Members).Visibility = Visibility.Collapsed;
                ((UIElement) this.__LessOrEqual13Members).Visibility = Visibility.Visible;
            }
            else if (offset < listHeight - extraHeight + 60)
            {
                ((UIElement) this.__CheckMoreThan13Members).Visibility = Visibility.Visible;
                ((UIElement) this.__LessOrEqual13Members).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills the search box background and clears the placeholder while the box has focus.
        /// </summary>
        private void ElTextBoxGotFocus()
        {
            this.__EditNameText.Background = "#F7F7F7";
            this.__EditNameText.BorderFill = "#F7F7F7";
            this.__EditNameInput.Placeholder = "";
        }

        /// <summary>
        /// Clears the typed text and puts the placeholder back, removing the border fill but
        /// keeping the background.
        /// </summary>
        private void ElTextBoxLoseFocus()
        {
            this.__EditNameText.Background = "#F7F7F7";
            this.__EditNameText.BorderFill = null;
            ((TextBox) this.__EditNameInput).Text = "";
            this.__EditNameInput.Placeholder = "编辑群名";
        }

        /// <summary>
        /// Runs as the Enter command of both the search input and the name editor. The arrow
        /// appears only while the editor is not focused, so it does not overlay an edit in
        /// progress.
        /// </summary>
        private void EditGroupNameEnter()
        {
            if (!this.__EditNameTextBox.IsFocused)
            {
                ((UIElement) this.__EditNameInputPic).Visibility = Visibility.Visible;
            }
        }

        private void EditGroupNameLeave()
        {
            ((UIElement) this.__EditNameInputPic).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Swaps the name label for the editor, widens the editor to 190 and focuses it so typing
        /// goes straight in.
        /// </summary>
        private void EditGroupNameDown()
        {
            ((UIElement) this.__CreateName).Visibility = Visibility.Collapsed;
            ((UIElement) this.__EditNameInputPic).Visibility = Visibility.Collapsed;
            ((UIElement) this.__EditNameTextBox).Visibility = Visibility.Visible;
            ((UIElement) this.__EditNameTextBox).Width = 190F;
            ((UIElement) this.__EditNameTextBox).Focus();
        }

        private void EditGroupNameLostFocus()
        {
            ((UIElement) this.__CreateName).Visibility = Visibility.Visible;
            ((UIElement) this.__EditNameTextBox).Visibility = Visibility.Collapsed;
            // The editor is resized to its text measured in SimSun at 13pt, so it hugs the name
            // when next shown.
            Size textSize = TextMeasurer.MeasureText(this.__EditNameTextBox.Text, new Font("res://EvteMexFlat/Stylesheet1.css#SimsunFont", 13f, FontStyles.Regular), 0);
            ((UIElement) this.__EditNameTextBox).Width = (Single) textSize.Width;
            // Nothing is sent when the text is unchanged. Blank input falls back to the current
            // label.
            if (this.__EditNameTextBox.Text != this.__CreateName.Text)
            {
                if (String.IsNullOrEmpty(this.__EditNameTextBox.Text.Trim()))
                {
                    this.__EditNameTextBox.Text = this.__CreateName.Text;
                }
                else
                {
                    String announce = this.__AnnouceTextBlock.Text;
                    if (this._announceEmpty)
                    {
                        announce = String.Empty;
                    }
                    // Non-owners get a notice and their edit is reverted. Only owners send the
                    // trimmed name, with the current or empty announcement, to the session and
                    // update the label.
                    if (!this.IsOwner)
                    {
                        Notifier.ShowMessage("群名称在抢先版中不可更改，互动版将支持此功能");
                        this.__EditNameTextBox.Text = this.__CreateName.Text;
                    }
                    else
                    {
                        AppServices.GetChatContext().Session().ChangeGroupInfo(this._group.ID, this.__EditNameTextBox.Text.Trim(), announce);
                        this.__CreateName.Text = this.__EditNameTextBox.Text.Trim();
                    }
                }
            }
        }

        /// <summary>
        /// The link label toggles between 全部成员 and &lt;  群成员. Unless the label already reads &lt;
        /// 群成员, or showAll is set, the full UserList is shown. If that list is taller than the
        /// scroll height minus 38 (for example 500 against 400−38=362), the link row gives way to
        /// the bottom bar. Otherwise the label is switched. The &lt;  群成员 state without showAll
        /// collapses back to the 12-member preview.
        /// </summary>
        internal void RefreshMemberVisibility(Boolean  showAll    =    false)
        {
            String text = this.__PutMoreMemberTextBlock.Text;
            if (text != "<  群成员" || showAll)
            {
                UserListModel userListModel =
                    (UserListModel) this.DataContext;
                ((MultiSelector<ListBoxItem>) this.__ShowMemberList).SelectedIndex = -1;
                ((ItemsControl<ListBoxItem>) this.__ShowMemberList).Items = (IList) userListModel.UserList;
                Int32 listHeight = (Int32) ((UIElement) this.__ShowMemberList).ActualSize.Height;
                Single scrollHeight = ((UIElement) this.__ContentScroll).ActualSize.Height;
                if (listHeight > scrollHeight - 38)
                {
                    ((UIElement) this.__LessOrEqual13Members).Visibility = Visibility.Collapsed;
                    ((UIElement) this.__CheckMoreThan13Members).Visibility = Visibility.Visible;
                }
                else
                {
                    if (showAll)
                    {
                        this.__PutMoreMemberTextBlock.Text = "全部成员";
                    }
                    else
                    {
                        this.__PutMoreMemberTextBlock.Text = "<  群成员";
                    }
                }
            }
            else
            {
                ((MultiSelector<ListBoxItem>) this.__ShowMemberList).SelectedIndex = -1;
                ((ItemsControl<ListBoxItem>) this.__ShowMemberList).Items = (IList) this._previewMembers;
                this.__PutMoreMemberTextBlock.Text = "全部成员";
            }
            this.Invalidate();
        }

        /// <summary>
        /// Returns to the preview: the 12 preview members, the link row with 全部成员, and the bottom
        /// bar hidden.
        /// </summary>
        private void PutMoreMemberGridDown()
        {
            ((MultiSelector<ListBoxItem>) this.__ShowMemberList).SelectedIndex = -1;
            ((ItemsControl<ListBoxItem>) this.__ShowMemberList).Items = (IList) this._previewMembers;
            ((UIElement) this.__LessOrEqual13Members).Visibility = Visibility.Visible;
            this.__PutMoreMemberTextBlock.Text = "全部成员";
            ((UIElement) this.__CheckMoreThan13Members).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Async void, so nothing awaits it. Both confirm helpers catch their own exceptions and
        /// report false on failure. Owners take the quit path and others the delete path.
        /// </summary>
        private async void DeleteOrQuitGroup()
        {
            bool left;
            if (this.IsOwner)
            {
                left = await this.ConfirmQuitGroup();
            }
            else
            {
                left = await this.ConfirmDeleteGroup();
            }
            // The contact removal and panel toggle follow only a confirmed quit or delete.
            if (left)
            {
                this.__MainWindow.RemoveRecentContact(this._groupId);
                this.__MainWindow.TogglePanels();
            }
        }

        /// <summary>True when the user confirmed and the group was left.</summary>
        private async Task<bool> ConfirmQuitGroup()
        {
            // A locked own account returns false without a prompt. A declined prompt also falls
            // through to false.
            try
            {
                if (AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus == UserStatus.Locked)
                {
                    return false;
                }
                Task<ConfirmResult> confirmTask = Notifier.ConfirmAsync(this.__MainWindow, String.Format("您确认要退出群{0}吗?", this._group.Name));
                if (await confirmTask == ConfirmResult.Yes)
                {
                    // Quits on the session first, then drops the group from the session host and
                    // message history. If this group's chat is open, the second child of the chat
                    // container is removed before the chat is hidden and the user display
                    // refreshed.
                    AppServices.GetChatContext().Session().QuitGroup2(this._group.ID);
                    MainWindow mainWindow = this.__MainWindow;
                    mainWindow.GetSessionHost().RemoveGroup(this._group.ID);
                    mainWindow.GetMessageHistory().RemoveChatItem(this._group.ID);
                    if (mainWindow.PendingMessage == this._group.ID)
                    {
                        ((Panel) mainWindow.ChatContainer).Children.RemoveAt(1);
                    }
                    mainWindow.HideClosedChat(this._group.ID, false);
                    Notifier.ShowMessage(String.Format("你退出了群聊{0}", this._group.Name));
                    mainWindow.RefreshUserDisplay(this._group.ID);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Shows a notice and logs the exception, then the method returns false.
                Notifier.ShowMessage(StringDecryptor.GetStringAt(52748));
                AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(52782), ErrorLevel.Standard);
            }
            return false;
        }

        /// <summary>True when the user confirmed and the group was deleted.</summary>
        private async Task<bool> ConfirmDeleteGroup()
        {
            try
            {
                if (AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus == UserStatus.Locked)
                {
                    return false;
                }
                // Reloads the group with the flag set to true. Deletion needs a non-empty member
                // list that contains the own account; otherwise it returns false with no message.
                CydebexGroup cydebexGroup = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(this._group.ID, true);
                if (!(cydebexGroup == null || cydebexGroup.MemberList.Count == 0) && cydebexGroup.MemberList.Contains(AppServices.GetChatContext().AccountId()))
                {
                    // The creator is refused with 群主不能删除群聊 and false is returned.
                    if (cydebexGroup.CreatorID == AppServices.GetChatContext().AccountId())
                    {
                        Notifier.ShowMessage("群主不能删除群聊");
                    }
                    else
                    {
                        Task<ConfirmResult> task =
                            Notifier.ConfirmAsync(this.__MainWindow, String.Format("您将要删除不想聊的群{0}", cydebexGroup.Name));
                        if (await task == ConfirmResult.Yes)
                        {
                            MainWindow mainWindow = this.__MainWindow;
                            AppServices.GetChatContext().Session().DeleteGroup(cydebexGroup.ID);
                            mainWindow.GetSessionHost().RemoveGroup(cydebexGroup.ID);
                            mainWindow.GetMessageHistory().RemoveChatItem(cydebexGroup.ID);
                            if (mainWindow.PendingMessage == this._group.ID)
                            {
                                ((Panel) mainWindow.ChatContainer).Children.RemoveAt(1);
                            }
                            // Drops the cached group chat box from the main window only when the
                            // session cache reports one for this group.
                            if (ChatSessionCache.HasGroupBox(cydebexGroup.ID))
                            {
                                mainWindow.GetGroupChatBoxes().Remove(cydebexGroup.ID);
                            }
                            mainWindow.GetMessageHistory().RemoveChatItem(cydebexGroup.ID);
                            mainWindow.HideClosedChat(this._group.ID, false);
                            Notifier.ShowMessage(String.Format("您删除了群{0}", cydebexGroup.Name));
                            mainWindow.RefreshUserDisplay(this._group.ID);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions show a notice with the exception message appended, and the method
                // returns false.
                Notifier.ShowMessage(StringDecryptor.GetStringAt(52902) + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Bound to the collapsed GroupsName button inside the search box; clicking it restores the
        /// non-search view.
        /// </summary>
        private void OnClearSearchClick(CpfObject sender, Object parameter)
        {
            this.ClearSearch();
        }

        /// <summary>
        /// Calls RefreshMemberVisibility with showAll false, so each click flips between the full
        /// list and the preview.
        /// </summary>
        private void OnShowAllMembersClick(CpfObject sender, Object parameter)
        {
            this.RefreshMemberVisibility();
        }

        private void OnAnnounceClick(CpfObject sender, Object parameter)
        {
            // Each click creates a new announcement dialog for this group. OnAnnounceEditorClosing
            // copies a made edit back into the label when the dialog closes.
            EditGroupAnnouce editGroupAnnouce = new EditGroupAnnouce(this._group.ID);
            editGroupAnnouce.ShowDialog(null);
            ((UIElement) editGroupAnnouce).Focus();
            editGroupAnnouce.Closing += new EventHandler<ClosingEventArgs>(this.OnAnnounceEditorClosing);
        }

        private void OnDeleteQuitClick(CpfObject sender, Object parameter)
        {
            // Fire-and-forget: the click returns before any confirmation finishes.
            this.DeleteOrQuitGroup();
        }
    }
}
