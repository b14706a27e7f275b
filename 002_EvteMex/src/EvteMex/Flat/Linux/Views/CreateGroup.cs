/*
 * Dialog window for creating a group chat. The left column lists every session user except the
 * signed-in account, and typing in the search box swaps that list for a filtered copy. The right
 * column shows the chosen members, their count and an editable group name. InitializeComponent
 * builds the layout and binds the named parts, and OnInitialized fills allMembers and sets the
 * default group ID and name. The selection handlers keep selectedMembers, both left-hand lists and
 * the count text in step, matching members by ID, and OK hands the member IDs to the chat session
 * before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF;
using Assets;
using Client2;
using Controls;
using Dialogs3;
using GroupViews;
using Login;
using Resources;
using Contacts;
using Utilities;

namespace EvteMex.Flat.Linux.Views
{
    public class CreateGroup : Window
    {
		#region Designer
        internal PlaceholderTextBox SearchBox;
        
        private Border searchBorder;
        
        private ListBox selectedListBox;
        
        private ListBox friendListBox;
        
        private Picture closeIcon;
        
        private ListBox searchListBox;
        
        private TextBox groupNameTextBox;
        
        private RadioButton optionRadioButton;
        
        internal bool IsSelectAll { get; set; }
        
        /// <summary>
        /// When true, SureBtnDown asks the main window's session host to reload groups after a
        /// creation attempt that does not throw.
        /// </summary>
        internal bool RefreshOnClose;
        
        private TextBlock selectedCountText;
        
        private ScrollBar selectedScrollBar;
        
        private ScrollBar friendScrollBar;
        
        private ScrollViewer friendScrollViewer;
        
        private Button emptySelectionButton;
        
        /// <summary>
        /// Backs friendListBox.Items, so a friend-list selected index is also an index into this
        /// collection; it is filled only in OnInitialized.
        /// </summary>
        internal Collection<MemberItem> allMembers;
        
        /// <summary>
        /// Members shown on the right and sent on OK. OnFriendListMouseUp replaces the whole
        /// collection, while the search and remove handlers edit it in place.
        /// </summary>
        internal Collection<MemberItem> selectedMembers;
        
        /// <summary>
        /// Copies of matching allMembers entries backing searchListBox, so they are only comparable
        /// to other members by ID; it is replaced on every text change.
        /// </summary>
        internal Collection<MemberItem> searchResults;
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent() {
            this.Cursor = Cursors.Wait;
            this.Size = SizeField.Fill;
            this.CommandContext = this;
            this.Title = StringDecryptor.GetStringAt(4838);
            this.Width = 550;
            this.Height = 510;
            this.BorderFill = Color.FromRgb(218, 218, 218);
            IReadOnlyList<UIElement> selectedChildren;
            ScrollViewer selectedViewer;
            IReadOnlyList<UIElement> selectedPresenters;
            Grid selectedContent;
            IReadOnlyList<UIElement> selectedParts;
            IReadOnlyList<UIElement> friendChildren;
            IReadOnlyList<UIElement> friendPresenters;
            Grid friendContent;
            IReadOnlyList<UIElement> friendParts;
            Thickness windowThickness = new Thickness(1F, 1F, 1F, 1F);
            this.BorderThickness = windowThickness;
            this.BorderType = BorderType.BorderThickness;
            UIElementCollection windowChildren = this.Children;
            Panel rootPanel = new Panel();
            rootPanel.Size = SizeField.Fill;
            rootPanel.ClipToBounds = true;
            rootPanel.Background = Color.White;
            UIElementCollection rootChildren = rootPanel.Children;
            Grid mainGrid = new Grid();
            mainGrid.Size = SizeField.Fill;
            mainGrid.RowDefinitions.Add(new RowDefinition(){Height=30F});
            mainGrid.RowDefinitions.Add(new RowDefinition());
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition(){Width=274F});
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition(){Width=274F});
            UIElementCollection titleRowChildren = mainGrid.Children;
            Panel titlePanel = new Panel(){Size = SizeField.Fill, Background = StringDecryptor.GetStringAt(3166)};
            titlePanel.Children.Add(new TextBlock(){Text = StringDecryptor.GetStringAt(4838), MarginLeft = 6F, Foreground = Color.White});
            UIElementCollection titleChildren = titlePanel.Children;
            Button closeButton = new Button();
            closeButton.MarginTop = 0F;
            closeButton.Name = StringDecryptor.GetStringAt(3184);
            closeButton.PresenterFor = this;
            closeButton.MarginRight = 0F;
            closeButton.Classes = StringDecryptor.GetStringAt(3204);
            closeButton.Width = 28F;
            closeButton.Height = 28F;
            closeButton.ToolTip = StringDecryptor.GetStringAt(3224);
            closeButton.IsAntiAlias = true;
            closeButton.Commands.Add(StringDecryptor.GetStringAt(3232), StringDecryptor.GetStringAt(3256), null);
            closeButton.Commands.Add(StringDecryptor.GetStringAt(3288), StringDecryptor.GetStringAt(3312), null);
            closeButton.Commands.Add(StringDecryptor.GetStringAt(3344), StringDecryptor.GetStringAt(3366), null);
            closeButton.Content = new Picture(){Name = StringDecryptor.GetStringAt(3400), PresenterFor = this, Width = 20F, Height = 20F, Source = StringDecryptor.GetStringAt(3428)};
            titleChildren.Add(closeButton);
            titlePanel.Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CpfObject,object>(OnTitleBarMouseDown));
            titlePanel.Attacheds.Add(Grid.ColumnIndex, 0);
            titlePanel.Attacheds.Add(Grid.ColumnSpan, 2);
            titlePanel.Attacheds.Add(Grid.RowIndex, 0);
            titleRowChildren.Add(titlePanel);
            UIElementCollection leftColumnChildren = mainGrid.Children;
            Panel friendPanel = new Panel();
            friendPanel.Size = SizeField.Fill;
            friendPanel.Attacheds.Add(Grid.ColumnIndex, 0);
            friendPanel.Attacheds.Add(Grid.RowIndex, 1);
            friendPanel.BorderFill = Color.FromRgb(241, 241, 241);
            Thickness friendPanelThickness = new Thickness(1F, 1F, 1F, 1F);
            friendPanel.BorderThickness = friendPanelThickness;
            friendPanel.BorderType = BorderType.BorderThickness;
            friendPanel.Children.Add(new Grid(){Height=23F, Width=StringDecryptor.GetStringAt(3154), MarginTop=0F});
            UIElementCollection friendPanelChildren = friendPanel.Children;
            Border searchBorderElement = new Border();
            searchBorderElement.MarginLeft = 26F;
            searchBorderElement.MarginTop = 20F;
            searchBorderElement.Name = StringDecryptor.GetStringAt(4848);
            searchBorderElement.PresenterFor = this;
            searchBorderElement.Classes = StringDecryptor.GetStringAt(4848);
            searchBorderElement.Width = 232F;
            searchBorderElement.Height = 26F;
            searchBorderElement.CornerRadius = StringDecryptor.GetStringAt(4876);
            Border searchBorderHost = searchBorderElement;
            Grid searchGrid = new Grid();
            searchGrid.Children.Add(new Picture(){MarginLeft=-2F, Width=16F, Height=16F, Source=StringDecryptor.GetStringAt(4882)});
            UIElementCollection searchGridChildren = searchGrid.Children;
            PlaceholderTextBox searchTextBox = new PlaceholderTextBox();
            searchTextBox.AcceptsReturn = false;
            searchTextBox.Name = StringDecryptor.GetStringAt(5002);
            searchTextBox.PresenterFor = this;
            searchTextBox.Classes = StringDecryptor.GetStringAt(5036);
            searchTextBox.Placeholder = StringDecryptor.GetStringAt(5064);
            searchTextBox.MarginLeft = 14F;
            searchTextBox.TopOffset = (4);
            searchTextBox.Width = 200F;
            searchTextBox.Height = 26F;
            searchTextBox.Background = Color.Transparent;
            searchTextBox.Commands.Add(StringDecryptor.GetStringAt(5072), StringDecryptor.GetStringAt(5094), null);
            searchTextBox.Commands.Add(StringDecryptor.GetStringAt(5134), StringDecryptor.GetStringAt(5154), null);
            searchGridChildren.Add(searchTextBox);
            searchBorderHost.Child = searchGrid;
            friendPanelChildren.Add(searchBorderElement);
            UIElementCollection friendListChildren = friendPanel.Children;
            ListBox friendList = new ListBox();
            friendList.MarginLeft = 0F;
            friendList.Height = 418F;
            friendList.Width = 274F;
            friendList.Name = StringDecryptor.GetStringAt(5192);
            friendList.PresenterFor = this;
            friendList.SelectionMode = SelectionMode.Multiple;
            friendList.MarginTop = 63F;
            friendList.ItemTemplate = typeof(EvteMex.Flat.Linux.Controls.EditGroupListBoxItemLeft);
            friendListChildren.Add(friendList);
            UIElementCollection searchListChildren = friendPanel.Children;
            ListBox searchList = new ListBox();
            searchList.Height = 418F;
            searchList.Width = 274F;
            searchList.Name = StringDecryptor.GetStringAt(5218);
            searchList.PresenterFor = this;
            searchList.SelectionMode = SelectionMode.Multiple;
            searchList.Visibility = Visibility.Collapsed;
            searchList.MarginTop = 63F;
            EvteMex.Flat.Linux.Controls.EditGroupListBoxItemLeft searchItemTemplate = new EvteMex.Flat.Linux.Controls.EditGroupListBoxItemLeft();
            searchItemTemplate.Commands.Add(StringDecryptor.GetStringAt(5248), new Action<CpfObject,object>(OnSearchItemSelected));
            searchList.ItemTemplate = searchItemTemplate;
            searchListChildren.Add(searchList);
            leftColumnChildren.Add(friendPanel);
            UIElementCollection rightColumnChildren = mainGrid.Children;
            Panel selectedPanel = new Panel();
            selectedPanel.Size = SizeField.Fill;
            selectedPanel.Attacheds.Add(Grid.ColumnIndex, 1);
            selectedPanel.Attacheds.Add(Grid.RowIndex, 1);
            selectedPanel.Children.Add(new Grid(){Height=23F, Width=StringDecryptor.GetStringAt(3154), MarginTop=0F});
            UIElementCollection selectedHeaderChildren = selectedPanel.Children;
            Grid countGrid = new Grid();
            countGrid.MarginLeft = 26F;
            countGrid.MarginTop = 20F;
            countGrid.Width = 232F;
            countGrid.Height = 26F;
            countGrid.CornerRadius = StringDecryptor.GetStringAt(4876);
            countGrid.Children.Add(new TextBlock(){Name=StringDecryptor.GetStringAt(5266), PresenterFor=this, FontSize=12F, FontFamily=StringDecryptor.GetStringAt(1692), MarginLeft=0F, Text=StringDecryptor.GetStringAt(5292)});
            selectedHeaderChildren.Add(countGrid);
            UIElementCollection selectedListChildren = selectedPanel.Children;
            ListBox selectedList = new ListBox();
            selectedList.MarginTop = 62F;
            selectedList.Width = StringDecryptor.GetStringAt(3154);
            selectedList.Height = 340F;
            selectedList.Name = StringDecryptor.GetStringAt(5314);
            selectedList.PresenterFor = this;
            selectedList.ItemTemplate = typeof(CreateGroupListBoxItem);
            selectedListChildren.Add(selectedList);
            UIElementCollection footerChildren = selectedPanel.Children;
            Panel footerPanel = new Panel(){Height = 78F, Width = StringDecryptor.GetStringAt(3154), MarginBottom = 0F};
            footerPanel.Children.Add(new TextBlock(){MarginLeft=26F, MarginTop=4F, Text=StringDecryptor.GetStringAt(5332), FontSize=12F});
            footerPanel.Children.Add(new TextBox(){Name=StringDecryptor.GetStringAt(5340), PresenterFor=this, Classes=StringDecryptor.GetStringAt(5036), MarginTop=2F, MarginLeft=54F, MaxLength=20, Width=196F, Height=20F, AcceptsReturn = false, BorderFill = Color.FromRgb(231, 231, 231), BorderThickness = (Thickness)StringDecryptor.GetStringAt(4528), BorderType = BorderType.BorderThickness});
            footerPanel.Children.Add(new RadioButton(){Visibility=Visibility.Collapsed, Name = StringDecryptor.GetStringAt(5362), PresenterFor = this, IsEnabled = true, MarginTop = 2F, MarginRight = 20F, Width = 30F, Height = 20F, Content = StringDecryptor.GetStringAt(5382), Cursor = Cursors.Hand});
            UIElementCollection okButtonChildren = footerPanel.Children;
            Button okButton = new Button();
            okButton.Classes = StringDecryptor.GetStringAt(3744);
            okButton.MarginRight = 103F;
            okButton.MarginTop = 38F;
            okButton.Width = 69F;
            okButton.Height = 27F;
            okButton.Content = StringDecryptor.GetStringAt(1718);
            okButton.Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CpfObject,object>(OnOkClick));
            okButtonChildren.Add(okButton);
            UIElementCollection cancelButtonChildren = footerPanel.Children;
            Button cancelButton = new Button();
            cancelButton.Classes = StringDecryptor.GetStringAt(4594);
            cancelButton.MarginRight = 23F;
            cancelButton.MarginTop = 38F;
            cancelButton.Width = 69F;
            cancelButton.Height = 27F;
            cancelButton.Content = StringDecryptor.GetStringAt(3786);
            cancelButton.Commands.Add(StringDecryptor.GetStringAt(3344), StringDecryptor.GetStringAt(5392), null);
            cancelButtonChildren.Add(cancelButton);
            UIElementCollection emptyButtonChildren = footerPanel.Children;
            Button emptyButton = new Button();
            emptyButton.Name = StringDecryptor.GetStringAt(5418);
            emptyButton.PresenterFor = this;
            emptyButton.MarginRight = 23F;
            emptyButton.MarginTop = 38F;
            emptyButton.Width = 69F;
            emptyButton.Height = 27F;
            emptyButton.Content = StringDecryptor.GetStringAt(3786);
            emptyButton.Classes = StringDecryptor.GetStringAt(5436);
            emptyButton.Cursor = Cursors.No;
            emptyButtonChildren.Add(emptyButton);
            footerChildren.Add(footerPanel);
            rightColumnChildren.Add(selectedPanel);
            rootChildren.Add(mainGrid);
            windowChildren.Add(rootPanel);
            this.selectedListBox = base.FindPresenterByName<ListBox>(StringDecryptor.GetStringAt(5314));
            this.searchBorder = base.FindPresenterByName<Border>(StringDecryptor.GetStringAt(4848));
            this.searchListBox = base.FindPresenterByName<ListBox>(StringDecryptor.GetStringAt(5218));
            this.SearchBox = base.FindPresenterByName<PlaceholderTextBox>(StringDecryptor.GetStringAt(5002));
            this.SearchBox.TextChanged += new EventHandler(this.OnSearchTextChanged);
            this.friendListBox = base.FindPresenterByName<ListBox>(StringDecryptor.GetStringAt(5192));
            this.groupNameTextBox = base.FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(5340));
            this.optionRadioButton = base.FindPresenterByName<RadioButton>(StringDecryptor.GetStringAt(5362));
            friendListBox.MouseUp += new EventHandler<MouseButtonEventArgs>(OnFriendListMouseUp);
            this.selectedCountText = base.FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(5266));
            this.emptySelectionButton = base.FindPresenterByName<Button>(StringDecryptor.GetStringAt(5418));
            this.closeIcon = base.FindPresenterByName<Picture>(StringDecryptor.GetStringAt(3400));
            this.optionRadioButton.MouseUp += new EventHandler<MouseButtonEventArgs>(OnOptionRadioMouseUp);
            this.Closing += new EventHandler<ClosingEventArgs>(OnWindowClosing);
            selectedChildren = selectedListBox.GetChildren();
            selectedViewer = selectedChildren[0] as ScrollViewer;
            selectedViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            selectedPresenters = selectedViewer.GetChildren();
            selectedContent = selectedPresenters[0] as Grid;
            selectedParts = selectedContent.GetChildren();
            this.selectedScrollBar = selectedParts[1] as ScrollBar;
            selectedScrollBar.Visibility = Visibility.Hidden;
            selectedListBox.MouseEnter += new EventHandler<MouseEventArgs>(OnSelectedListMouseEnter);
            selectedListBox.MouseLeave += new EventHandler<MouseEventArgs>(OnSelectedListMouseLeave);
            friendChildren = friendListBox.GetChildren();
            this.friendScrollViewer = friendChildren[0] as ScrollViewer;
            friendScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            friendPresenters = friendScrollViewer.GetChildren();
            friendContent = friendPresenters[0] as Grid;
            friendParts = friendContent.GetChildren();
            this.friendScrollBar = friendParts[1] as ScrollBar;
            friendScrollBar.Visibility = Visibility.Hidden;
            friendListBox.MouseEnter += new EventHandler<MouseEventArgs>(OnFriendListMouseEnter);
            friendListBox.MouseLeave += new EventHandler<MouseEventArgs>(OnFriendListMouseLeave);
            this.LoadStyleFile(String.Format(StringDecryptor.GetStringAt(4634), StringDecryptor.GetStringAt(3834)), false);
            if(!DesignMode)
            {
                this.Icon = AvatarCache.GetStatusIconSheet(); 
            }
        }
        #endregion
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnWindowClosing(object e, ClosingEventArgs g)
        {
            // Runs on every close, including the one at the end of SureBtnDown, so the main window
            // drops its reference to this dialog.
            LoginWindow.mainWin.SetGroupCreator(null);
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnOptionRadioMouseUp(object e, MouseButtonEventArgs g)
        {
            // Flips the check state on each mouse release.
            if ((this.optionRadioButton.IsChecked.Value))
            {
                this.optionRadioButton.IsChecked = false;
            }
            else
            {
                this.optionRadioButton.IsChecked = true;
            }
        }
        
        private String groupId;
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSearchTextChanged(object e, EventArgs g)
        {
            TextBox tb = ((TextBox)(e));
            String client = tb.Text;
            if (!(String.IsNullOrEmpty(tb.Text.Trim())))
            {
                this.searchResults = new Collection<MemberItem>();
                this.searchListBox.Visibility = Visibility.Visible;
                this.friendListBox.Visibility = Visibility.Collapsed;
                foreach (MemberItem member in this.allMembers)
                {
                    // Matching is a substring test against the untrimmed text, so a query of " ab"
                    // with a leading space only matches values that contain that space.
                    if (member.ID.Contains(client) || member.DisplayName.Contains(client) || member.Name.Contains(client))
                    {
                        // Each hit is added as a new MemberItem built from the contact, so rows
                        // are later matched to selectedMembers by ID rather than by reference.
                        this.searchResults.Add(new MemberItem(member));
                    }
                }
                this.searchListBox.SelectedIndex = -1;
                this.searchListBox.Items = this.searchResults;
                using (IEnumerator<MemberItem> enumerator2 = this.selectedMembers.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        MemberItem selected = enumerator2.Current;
                        MemberItem listViewItemModel = this.searchResults.Find(item => item.ID == selected.ID);
                        if ((listViewItemModel != null))
                        {
                            int index = this.searchResults.IndexOf(listViewItemModel);
                            this.searchListBox.SelectedIndexs.Add(index);
                        }
                    }
                }
            }
            else
            {
                this.searchResults = new Collection<MemberItem>();
                this.searchListBox.Visibility = Visibility.Collapsed;
                this.friendListBox.Visibility = Visibility.Visible;
                Collection<System.Int32> collection = this.friendListBox.SelectedIndexs;
                // collection is the live SelectedIndexs, so removing from the end keeps the
                // earlier positions valid while the loop runs.
                for (int i = (collection.Count - 1); (i >= 0); i = (i - 1))
                {
                    this.friendListBox.SelectedIndexs.Remove(collection[i]);
                }
                using (IEnumerator<MemberItem> enumerator2 = this.selectedMembers.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        MemberItem selected = enumerator2.Current;
                        MemberItem listViewItemModel = this.allMembers.Find(item => item.ID == selected.ID);
                        if ((listViewItemModel != null))
                        {
                            int index = this.allMembers.IndexOf(listViewItemModel);
                            this.friendListBox.SelectedIndexs.Add(index);
                        }
                    }
                }
            }
        }
        
        public CreateGroup()
        {
            // An empty initialMemberId makes SureBtnDown skip the extra member; callers set it
            // before showing the window.
            this.initialMemberId = string.Empty;
            this.RefreshOnClose = false;
        }
        
        /// <summary>
        /// An extra member ID that SureBtnDown adds unless it is empty or equals the current user's
        /// ID.
        /// </summary>
        internal string initialMemberId;
        
        internal bool HasPendingChanges;
        
        /// <summary>
        /// When set, SureBtnDown shows a notice after the create call returns.
        /// </summary>
        internal bool ShowCreatedNotice;
        
        /// <summary>
        /// Only a GroupListView is acted on: its groups are reloaded after creation. Any other
        /// value is ignored.
        /// </summary>
        internal object createdCallback;

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnTitleBarMouseDown(CpfObject e, object g) => base.DragMove();

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnInitialized()
        {
            base.OnInitialized();
            this.Cursor = Cursors.Arrow;
            // The group ID joins the account ID with the current minute and second, so two dialogs
            // opened by one account within the same minute and second get the same ID.
            this.groupId = StringDecryptor.GetStringAt(724) + AppServices.GetChatContext().AccountId() + StringDecryptor.GetStringAt(5462) + DateTime.Now.Minute.ToString(StringDecryptor.GetStringAt(5468)) + DateTime.Now.Second.ToString(StringDecryptor.GetStringAt(5468));
            this.SearchBox.Focus();
            this.allMembers = new Collection<MemberItem>();
            this.selectedMembers = new Collection<MemberItem>();
            this.searchResults = new Collection<MemberItem>();
            // Every user in the session except the signed-in account becomes a contact row, in the
            // order the session returns them.
            List<CydebexUser> list = LoginWindow.mainWin.GetSession().GetAllUsers();
            CydebexUser currentUser = list.Find(delegate(CydebexUser user)
            {
                return (user.ID == AppServices.GetChatContext().AccountId());
            });
            list.Remove(currentUser);
            foreach (CydebexUser mod in list)
            {
                this.allMembers.Add(new MemberItem(mod));
            }
            this.friendListBox.SelectedIndex = -1;
            this.friendListBox.Items = this.allMembers;
            // The default group name ends with the month, day, hour and minute at the time the
            // dialog opens.
            string s = DateTime.Now.Month.ToString(StringDecryptor.GetStringAt(5468)) + DateTime.Now.Day.ToString(StringDecryptor.GetStringAt(5468)) + DateTime.Now.Hour.ToString(StringDecryptor.GetStringAt(5468)) + DateTime.Now.Minute.ToString(StringDecryptor.GetStringAt(5468));
            this.groupNameTextBox.Text = StringDecryptor.GetStringAt(5476) + s;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SureBtnDown()
        {
            // Validation failures show a message and leave the window open; only the create path
            // below closes it.
            if ((this.groupId.Length == 0))
            {
                Notifier.ShowMessage(StringDecryptor.GetStringAt(5482));
            }
            else
            {
                if ((this.groupNameTextBox.Text.Trim().Length == 0))
                {
                    Notifier.ShowMessage(StringDecryptor.GetStringAt(5504));
                }
                else
                {
                    try
                    {
                        this.Cursor = Cursors.Wait;
                        // The current user is always first. For example, current user u1, selected
                        // u2 and u3, and initialMemberId u2 give u1, u2, u3, u2, and Distinct
                        // reduces that to u1, u2, u3.
                        List<string> list = new List<string>();
                        list.Add(AppServices.GetRapidPassiveEngine().CurrentUserID);
                        foreach (MemberItem member in this.selectedMembers)
                        {
                            list.Add(member.ID);
                        }
                        if (((!string.IsNullOrEmpty(this.initialMemberId)) 
                                    && (this.initialMemberId != AppServices.GetRapidPassiveEngine().CurrentUserID)))
                        {
                            list.Add(this.initialMemberId);
                        }
                        AppServices.GetChatContext().Session().CreateGroup(this.groupId, this.groupNameTextBox.Text.Trim(), "", new List<string>(list.Distinct<string>()), false);
                        if (this.ShowCreatedNotice)
                        {
                            Notifier.ShowMessage(StringDecryptor.GetStringAt(5526));
                        }
                        if ((this.createdCallback != null))
                        {
                            GroupListView groupListView = (this.createdCallback as GroupListView);
                            if ((groupListView != null))
                            {
                                groupListView.LoadGroups(null);
                            }
                        }
                        if (this.RefreshOnClose)
                        {
                            LoginWindow.mainWin.GetSessionHost().LoadGroups();
                        }
                    }
                    catch (Exception exp)
                    {
                        // A failing create call or refresh shows its message here, and finally
                        // still closes the window.
                        UiResources.ShowMessage(exp.Message, StringDecryptor.GetStringAt(1522));
                        
                    }
                    finally
                    {
                        this.Cursor = Cursors.Arrow;
                        base.Close();
                    }
                }
            }
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnFriendListMouseUp(object e, MouseButtonEventArgs g)
        {
            // Friend-list indices map straight into allMembers, so the right-hand list is rebuilt
            // from them in selection order, replacing selectedMembers entirely.
            Collection<System.Int32> collection = this.friendListBox.SelectedIndexs;
            if ((collection.Count > 0))
            {
                // The empty-selection button is shown only while nothing is chosen.
                this.emptySelectionButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.emptySelectionButton.Visibility = Visibility.Visible;
            }
            this.selectedMembers = new Collection<MemberItem>();
            foreach (System.Int32 index in collection)
            {
                MemberItem model = this.allMembers[index];
                this.selectedMembers.Add(model);
            }
            this.selectedListBox.SelectedIndex = -1;
            this.selectedListBox.Items = this.selectedMembers;
            this.selectedCountText.Text = StringDecryptor.GetStringAt(5542) + this.selectedMembers.Count.ToString() + StringDecryptor.GetStringAt(5554);
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnFriendListMouseLeave(object e, MouseEventArgs g)
        {
            // Together with the handlers below, this shows each list's scroll bar only while the
            // pointer is over that list.
            this.friendScrollBar.Visibility = Visibility.Hidden;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnFriendListMouseEnter(object e, MouseEventArgs g)
        {
            this.friendScrollBar.Visibility = Visibility.Visible;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSelectedListMouseLeave(object e, MouseEventArgs g)
        {
            this.selectedScrollBar.Visibility = Visibility.Hidden;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSelectedListMouseEnter(object e, MouseEventArgs g)
        {
            this.selectedScrollBar.Visibility = Visibility.Visible;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ElTextBoxGotFocus()
        {
            // Highlights the search border and clears the placeholder while the box has focus.
            this.searchBorder.Background = StringDecryptor.GetStringAt(3522);
            this.searchBorder.BorderFill = StringDecryptor.GetStringAt(5566);
            this.SearchBox.Placeholder = "";
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void OnRemoveMemberClick(object e, MouseEventArgs g)
        {
            // The button's Tag carries the member ID to remove from the selection.
            Button btn = ((Button)(e));
            foreach (MemberItem member in this.selectedMembers)
            {
                if ((member.ID == ((object)(btn.Tag)).ToString()))
                {
                    this.selectedMembers.Remove(member);
                    // A member chosen through the search list is a copy, so its contact row is
                    // found by ID too.
                    int index = this.allMembers.IndexOf(this.allMembers.Find(candidate => candidate.ID == member.ID));
                    this.friendListBox.SelectedIndexs.Remove(index);
                    MemberItem item = this.searchResults.Find(delegate(MemberItem candidate)
                    {
                        return (candidate.ID == member.ID);
                    });
                    if ((item != null))
                    {
                        int i = this.searchResults.IndexOf(item);
                        this.searchListBox.SelectedIndexs.Remove(i);
                    }
                    // selectedMembers was just modified, so the loop must stop here rather than
                    // continue enumerating it.
                    break;
                }
            }
            if ((this.selectedMembers.Count == 0))
            {
                this.emptySelectionButton.Visibility = Visibility.Visible;
            }
            this.selectedCountText.Text = StringDecryptor.GetStringAt(5542) + this.selectedMembers.Count.ToString() + StringDecryptor.GetStringAt(5554);
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ElTextBoxLoseFocus()
        {
            // Discards the current results, empties the search box and hides the search list.
            this.searchResults = new Collection<MemberItem>();
            this.SearchBox.Text = "";
            this.searchListBox.Visibility = Visibility.Collapsed;
            this.selectedListBox.Visibility = Visibility.Visible;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void btn_close_Click()
        {
            // Closes with a false dialog result, unlike SureBtnDown, which closes without setting
            // one.
            base.DialogResult = false;
            this.Close();
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void TopButtonEnter()
        {
            // TopButtonEnter and TopButtonLeave swap the close icon image on hover.
            this.closeIcon.Source = StringDecryptor.GetStringAt(5584);
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void TopButtonLeave()
        {
            this.closeIcon.Source = StringDecryptor.GetStringAt(5704);
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSearchItemSelected(CpfObject e, object g)
        {
            if ((this.selectedMembers == null))
            {
                this.selectedMembers = new Collection<MemberItem>();
            }
            ListBoxItem item = ((ListBoxItem)(e));
            MemberItem tag = ((MemberItem)(e.DataContext));
            MemberItem existing = this.selectedMembers.Find(delegate(MemberItem candidate)
            {
                return (candidate.ID == tag.ID);
            });
            if ((bool)(item.IsSelected))
            {
                if ((existing == null))
                {
                    // A newly chosen member goes to the front of the list, and an ID already
                    // present is not added twice.
                    this.selectedMembers.Insert(0, tag);
                }
            }
            else
            {
                if ((existing != null))
                {
                    this.selectedMembers.Remove(existing);
                }
            }
            // Items is reassigned so the right-hand list shows the edited collection.
            this.selectedListBox.SelectedIndex = -1;
            this.selectedListBox.Items = this.selectedMembers;
            this.selectedCountText.Text = StringDecryptor.GetStringAt(5542) + this.selectedMembers.Count.ToString() + StringDecryptor.GetStringAt(5554);
            if ((this.selectedMembers.Count > 0))
            {
                this.emptySelectionButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.emptySelectionButton.Visibility = Visibility.Visible;
            }
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnOkClick(CpfObject e, object g)
        {
            // SureBtnDown creates the group, refreshes the group tree when RefreshOnClose is set
            // and closes the dialog.
            this.SureBtnDown();
        }
    }
}
