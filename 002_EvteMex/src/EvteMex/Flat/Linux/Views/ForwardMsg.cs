/*
 * Runs a window where the user picks target chats and then forwards a message, a stored chat
 * record or a person card to each of them. Targets can come from recent chats, from friends
 * grouped by catalog, or from users and groups found by search. Each constructor picks the mode by
 * filling content, messageId or cardId, then loads the recent list. InitializeComponent builds the
 * layout and looks up the named controls, and OnInitialized binds the lists and loads friend
 * catalogs on a worker task. The click handlers keep selectedItems and selectedCount in step with
 * the list selections, and SureBtnDown sends to every selected ID and echoes the message into any
 * open chat panel.
 */
namespace EvteMex.Flat.Linux.Views {
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using global::EvteMex.Flat.Linux.Controls;
    using global::EvteMex.Flat.Linux.Controls.Templates;
    using CPF;
    using CPF.Controls;
    using CPF.Input;
    using TalkBase;
    using global::App.ChatFileTransfer;
    using global::Assets;
    using global::CatalogModels;
    using global::ChatPanels;
    using global::ChatRecords2;
    using global::ChatRegistry;
    using global::ChatSessions;
    using global::Client2;
    using global::Controls;
    using global::Dialogs3;
    using global::FriendListModels;
    using global::Imaging;
    using global::Login;
    using global::UserModels;
    using global::Contacts;
    using global::Utilities;
    using static global::Resources.StringDecryptor;
    /// <summary>
    ///定义窗口ForwardMsg
    /// </summary>
    public class ForwardMsg : CPF.Controls.Window {
        /// <summary>
        /// Initializes a new instance of the ForwardMsg class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ForwardMsg(string _msgID, string id, ChatUser _info = null, string _fileSavePath = null, string _filename = null) {
            // Every constructor starts from the same defaults: at most 9 picks, the user's own
            // chat included, the personal-card flag on, and the count hint visible.
            this.catalogs = new CPF.Collection<CatalogItem>();
            this.syncLock = new object();
            this.windowTitle = GetStringAt(10494);
            this.removedFromSelection = false;
            this.maxSelection = 9;
            this.includeSelf = true;
            this.isPersonalCard = true;
            this.hintVisibility = CPF.Visibility.Visible;
            // messageId names the stored record that SureBtnDown forwards by GUID. The file name,
            // save path and sender are only used when that record's type is 2 (a file).
            this.messageId = _msgID;
            this.currentChatId = id;
            this.fileName = _filename;
            this.fileSender = _info;
            this.fileSavePath = _fileSavePath;
            // currentChatId is assigned before LoadRecentItems runs, so the chat the message came
            // from is already left out of the recent list.
            this.LoadRecentItems();
        }

        /// <summary>
        /// Forwards live message content: with content non-null, SureBtnDown always takes the
        /// ForwardMessages path, whatever messageId holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ForwardMsg(ChatBoxContent2 _content, string id, string _msgID) {
            this.catalogs = new CPF.Collection<CatalogItem>();
            this.syncLock = new object();
            this.windowTitle = GetStringAt(10494);
            this.removedFromSelection = false;
            this.maxSelection = 9;
            this.includeSelf = true;
            this.isPersonalCard = true;
            this.hintVisibility = CPF.Visibility.Visible;
            this.content = _content;
            this.currentChatId = id;
            this.LoadRecentItems();
            // Assigned after the recent list loads; LoadRecentItems does not read messageId, so
            // this order does not change the list.
            this.messageId = _msgID;
        }

        /// <summary>
        /// Card overload; currentChatId is never set here and stays null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ForwardMsg(string _cardID, bool _isSendPenSonCard, string _msgID = null) {
            this.catalogs = new CPF.Collection<CatalogItem>();
            this.syncLock = new object();
            this.windowTitle = GetStringAt(10494);
            this.removedFromSelection = false;
            this.maxSelection = 9;
            this.includeSelf = true;
            this.isPersonalCard = true;
            this.hintVisibility = CPF.Visibility.Visible;
            // includeSelf is cleared before LoadRecentItems, so the current user's own chat is
            // left out of the recent list and the window uses the non-self title word.
            this.includeSelf = false;
            this.LoadRecentItems();
            this.cardId = _cardID;
            if (_msgID != null) {
                this.messageId = _msgID;
            }

            // With _isSendPenSonCard true, SureBtnDown has no content and includeSelf is false, so
            // it takes the per-recipient SendPersonCard branch. With false it takes the
            // record-forward branch, keyed by _msgID.
            this.isPersonalCard = _isSendPenSonCard;
            if (this.isPersonalCard) {
                this.windowTitle = GetStringAt(10506);
                this.hintVisibility = CPF.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Copies the first recent-list model of the main window's history into a new recentItems
        /// collection. It skips the current chat, one fixed ID read through GetStringAt, and the
        /// current user unless includeSelf is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadRecentItems() {
            this.recentItems = new CPF.Collection<ChatSummary>();

            // Assumes RecentListModels holds at least one entry.
            CPF.Collection<ChatSummary> e = LoginWindow.mainWin.GetMessageHistory().AllChatListModel.RecentListModels[0].RecentList;
            foreach (var s in e) {
                if (s.ID == this.currentChatId) {
                    continue;
                }

                if (s.ID == GetStringAt(198)) {
                    continue;
                }

                if (s.ID == AppServices.GetRapidPassiveEngine().CurrentUserID) {
                    if (this.includeSelf == true) {
                        this.recentItems.Add(s);
                    }
                } else {
                    this.recentItems.Add(s);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnMouseDown(CPF.Input.MouseButtonEventArgs e) {
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Lays out a 30-pixel title row over two 274-pixel columns. The left column holds search,
        /// the friend switch, the recent list, the hidden friend tree and the hidden search
        /// results; the right holds the selected list, the count text and the buttons. Named
        /// controls are then fetched with FindPresenterByName, so each Name used in the tree and in
        /// the lookup must match. Scroll bars are reached by child index (list, ScrollViewer, Grid
        /// child 1) and are shown only while the pointer is over their list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent() {
            string titleStr = GetStringAt(8068);
            if (this.includeSelf) {
                titleStr = GetStringAt(10518);
            }

            this.Size = CPF.SizeField.Fill;
            this.CommandContext = this;
            this.Title = this.windowTitle;
            this.Width = 550;
            this.Height = 510;
            this.BorderFill = CPF.Drawing.Color.FromRgb(218, 218, 218);
            this.BorderThickness = new CPF.Thickness(1, 1, 1, 1);
            this.BorderType = CPF.Controls.BorderType.BorderThickness;
            {
                CPF.UIElementCollection children = ((CPF.Controls.View)this).Children;
                children.Add(
                    new CPF.Controls.Panel {
                        Size = CPF.SizeField.Fill,
                        ClipToBounds = true,
                        Background = CPF.Drawing.Color.White,
                        Children = {
                            new CPF.Controls.Grid {
                                Size = CPF.SizeField.Fill,
                                RowDefinitions = {
                                    new RowDefinition {
                                        Height = 30
                                    },
                                    new RowDefinition ()
                                },
                                ColumnDefinitions = {
                                    new ColumnDefinition {
                                        Width = 274
                                    },
                                    new ColumnDefinition {
                                        Width = 274
                                    }
                                },
                                Children = {
                                    new CPF.Controls.Panel {
                                        Size = CPF.SizeField.Fill,
                                        Background = GetStringAt(3166),
                                        Children = {
                                            new CPF.Controls.TextBlock {
                                                Text = this.windowTitle,
                                                MarginLeft = 6,
                                                Foreground = CPF.Drawing.Color.White,
                                            },
                                            new CPF.Controls.Button() {
                                                Name = GetStringAt(10526),
                                                PresenterFor = this,
                                                MarginRight = 0,
                                                MarginTop = 0,
                                                Classes = GetStringAt(3204),
                                                Width = 28,
                                                Height = 28,
                                                ToolTip = GetStringAt(3224),
                                                Commands = {
                                                    {GetStringAt(3344), OnCloseButtonClick}
                                                },
                                                Content = new CPF.Controls.Picture {
                                                    Name = GetStringAt(8494),
                                                    PresenterFor = this,
                                                    Width = 20,
                                                    Height = 20,
                                                    Source = GetStringAt(3428)
                                                }
                                            }
                                        },
                                        Commands = {
                                            {GetStringAt(3344), OnTitleBarMouseDown}
                                        },
                                        Attacheds = {
                                            {Grid.ColumnIndex, 0},
                                            {Grid.ColumnSpan, 2},
                                            {Grid.RowIndex, 0},
                                        }
                                    },
                                    new CPF.Controls.Panel {
                                        Size = CPF.SizeField.Fill,
                                        Attacheds = {
                                            {Grid.ColumnIndex, 0},
                                            {Grid.RowIndex, 1},
                                        },
                                        BorderFill = CPF.Drawing.Color.FromRgb(241, 241, 241),
                                        BorderThickness = new CPF.Thickness(1, 1, 1, 1),
                                        BorderType = CPF.Controls.BorderType.BorderThickness,
                                        Children = {
                                            new CPF.Controls.Grid {
                                                MarginTop = 0,
                                                Height = 23,
                                                Width = GetStringAt(3154),
                                            },
                                            new Border {
                                                Width = 232,
                                                Height = 26,
                                                MarginLeft = 26,
                                                MarginTop = 20,
                                                CornerRadius = GetStringAt(4876),
                                                Background = CPF.Drawing.Color.FromRgb(232, 232, 232),
                                                BorderFill = CPF.Drawing.Color.Transparent,
                                                Name = GetStringAt(4848),
                                                PresenterFor = this,
                                                Child = new CPF.Controls.Grid {
                                                    Children = {
                                                        new Picture {
                                                            Width = 16,
                                                            Height = 16,
                                                            MarginLeft = -2,
                                                            Source = GetStringAt(4882)
                                                        },
                                                        new PlaceholderTextBox {
                                                            Width = 200,
                                                            Height = 26,
                                                            Background = CPF.Drawing.Color.Transparent,
                                                            Placeholder = GetStringAt(5064),
                                                            MarginLeft= 14,
                                                            TopOffset = 4,
                                                            AcceptsReturn = false,
                                                            Name = GetStringAt(5002),
                                                            PresenterFor = this,
                                                            Classes = GetStringAt(5036),
                                                            Commands = {
                                                                { GetStringAt(5072), GetStringAt(5094), null },
                                                                { GetStringAt(5134), GetStringAt(5154), null }
                                                            }
                                                        },
                                                    }
                                                }
                                            },
                                            new CPF.Controls.Grid {
                                                Width = 274,
                                                Name = GetStringAt(10546),
                                                PresenterFor = this,
                                                Height = GetStringAt(10570),
                                                MarginTop = 50,
                                                Classes = GetStringAt(10578),
                                                Children = {
                                                    new Picture {
                                                        MarginLeft = 30,
                                                        Width = 18,
                                                        Height = 18,
                                                        Stretch = CPF.Controls.Stretch.UniformToFill,
                                                        Source = GetStringAt(10604)
                                                    },
                                                    new CPF.Controls.TextBlock {
                                                        MarginLeft = 52,
                                                        FontSize = 13,
                                                        Foreground = CPF.Drawing.Color.FromRgb(96, 96, 96),
                                                        Text = GetStringAt(10732)
                                                    }
                                                },
                                                Commands = {
                                                    {GetStringAt(3344), OnFriendSwitchClick}
                                                },
                                            },
                                            new CPF.Controls.ListBox {
                                                MarginLeft = 0,
                                                Height = 400,
                                                Width = 274,
                                                Name = GetStringAt(5192),
                                                PresenterFor = this,
                                                SelectionMode = SelectionMode.Multiple,
                                                MarginTop = 86,
                                                ItemTemplate = new ForwardListBoxItemL() {
                                                    Commands = {
                                                        {GetStringAt(5248), OnRecentItemClick}
                                                    }
                                                }
                                            },
                                            new CPF.Controls.TreeView {
                                                Width = 274,
                                                MarginTop = 60,
                                                MarginLeft = 0,
                                                Height = 368,
                                                Classes = GetStringAt(10746),
                                                Name = GetStringAt(10768),
                                                PresenterFor = this,
                                                DisplayMemberPath = GetStringAt(10788),
                                                ItemsMemberPath = GetStringAt(10814),
                                                ItemTemplate = new FlatGroupItem() {
                                                    ItemTemplate = new ForWardTreeViewItem() {
                                                        Commands = {
                                                            {GetStringAt(5248), OnFriendItemClick}
                                                        }
                                                    }
                                                },
                                                Visibility = CPF.Visibility.Collapsed
                                            },
                                            new CPF.Controls.ScrollViewer {
                                                MarginTop = 50,
                                                Name = GetStringAt(10834),
                                                PresenterFor = this,
                                                Visibility = CPF.Visibility.Collapsed,
                                                Height = 368,
                                                Width = GetStringAt(3154),
                                                Background = CPF.Drawing.Color.White,
                                                Content = new CPF.Controls.WrapPanel {
                                                    Width = GetStringAt(3154),
                                                    MarginTop = 0,
                                                    Children = {
                                                        new CPF.Controls.Grid {
                                                            MarginTop = 16,
                                                            Name = GetStringAt(10854),
                                                            PresenterFor = this,
                                                            Height = 16,
                                                            Width = GetStringAt(3154),
                                                            Background = CPF.Drawing.Color.FromRgb(250, 250, 250),
                                                            BorderFill = CPF.Drawing.Color.Transparent,
                                                            Children= {
                                                                new CPF.Controls.TextBlock {
                                                                    MarginLeft = 8,
                                                                    FontSize = 12.0f,
                                                                    Text = GetStringAt(10886),
                                                                },
                                                                new CPF.Controls.TextBlock {
                                                                    MarginRight = 10,
                                                                    Name = GetStringAt(10896),
                                                                    PresenterFor = this,
                                                                    FontSize = 12.0f,
                                                                    Foreground = CPF.Drawing.Color.FromRgb(2, 187, 0),
                                                                    Cursor = CPF.Cursors.Hand,
                                                                    Text = GetStringAt(10918),
                                                                    Commands = {
                                                                        {GetStringAt(3344), OnShowAllUsersClick}
                                                                    },
                                                                    Visibility = CPF.Visibility.Collapsed
                                                                }
                                                            }
                                                        },
                                                        new CPF.Controls.ListBox {
                                                            Width = GetStringAt(3154),
                                                            Name = GetStringAt(10930),
                                                            PresenterFor = this,
                                                            SelectionMode = SelectionMode.Multiple,
                                                            ItemTemplate = new ForwardListBoxItemL() {
                                                                Commands = {
                                                                    {GetStringAt(5248), OnUserResultClick}
                                                                }
                                                            }
                                                        },
                                                        new CPF.Controls.Grid {
                                                            Name = GetStringAt(10968),
                                                            PresenterFor = this,
                                                            Height = 16,
                                                            Width = GetStringAt(3154),
                                                            Background = CPF.Drawing.Color.FromRgb(250, 250, 250),
                                                            BorderFill = CPF.Drawing.Color.Transparent,
                                                            Children= {
                                                                new CPF.Controls.TextBlock {
                                                                    Margin = GetStringAt(11002),
                                                                    FontSize = 12.0f,
                                                                    Text = GetStringAt(11020),
                                                                },
                                                            }
                                                        },
                                                        new CPF.Controls.ListBox {
                                                            Width = GetStringAt(3154),
                                                            Name = GetStringAt(11028),
                                                            PresenterFor = this,
                                                            SelectionMode = SelectionMode.Multiple,
                                                            ItemTemplate = new ForwardListBoxItemL() {
                                                                Commands = {
                                                                    {GetStringAt(5248), OnGroupResultClick}
                                                                }
                                                            }
                                                        }
                                                    }
                                                },
                                            }
                                        },
                                    },
                                    new CPF.Controls.Panel {
                                        Size = CPF.SizeField.Fill,
                                        Attacheds = {
                                            {Grid.ColumnIndex, 1},
                                            {Grid.RowIndex, 1},
                                        },
                                        Children = {
                                            new CPF.Controls.Grid {
                                                MarginTop = 0,
                                                Height = 23,
                                                Width=GetStringAt(3154),
                                            },
                                            new CPF.Controls.Grid {
                                                MarginLeft = 26,
                                                MarginTop = 20,
                                                Width = 232,
                                                Height = 26,
                                                CornerRadius= GetStringAt(4876),
                                                Children = {
                                                    new CPF.Controls.TextBlock {
                                                        FontSize = 12.0f,
                                                        MarginLeft = 0,
                                                        Text = GetStringAt(11068) + titleStr + GetStringAt(11076) ,
                                                    },
                                                    new CPF.Controls.TextBlock {
                                                        Name = GetStringAt(5266),
                                                        PresenterFor = this,
                                                        FontSize = 11.0f,
                                                        Text = GetStringAt(11084),
                                                        MarginRight = 18,
                                                        Visibility = this.hintVisibility,
                                                        Foreground = CPF.Drawing.Color.FromRgb(127, 127, 127),
                                                    },
                                                }
                                            },
                                            new CPF.Controls.ListBox {
                                                MarginTop = 62,
                                                Width = GetStringAt(3154),
                                                Height = 370,
                                                Name = GetStringAt(5314),
                                                PresenterFor = this,
                                                ItemTemplate =  typeof(ForwardListBoxItemR)
                                            },
                                            new CPF.Controls.Panel {
                                                Height = 48,
                                                Width = GetStringAt(3154),
                                                MarginBottom = 0,
                                                Children = {
                                                    new CPF.Controls.Button {
                                                        Classes = GetStringAt(3744),
                                                        Width = 69,
                                                        Height = 27,
                                                        MarginRight = 97,
                                                        MarginTop = 8,
                                                        Content = GetStringAt(1718),
                                                        Commands = {
                                                            {GetStringAt(3344), OnCancelClick}
                                                        },
                                                    },
                                                    new CPF.Controls.Button {
                                                        Classes = GetStringAt(4594),
                                                        Width = 69,
                                                        Height = 27,
                                                        MarginRight = 17,
                                                        MarginTop = 8,
                                                        Content = GetStringAt(8068),
                                                        Commands = {
                                                            { GetStringAt(3344), GetStringAt(5392), null }
                                                        },
                                                    },
                                                    new CPF.Controls.Button {
                                                        Name = GetStringAt(5418),
                                                        PresenterFor = this,
                                                        Width = 69,
                                                        Height = 27,
                                                        MarginRight = 17,
                                                        MarginTop = 8,
                                                        Content = GetStringAt(8068),
                                                        Classes = GetStringAt(5436),
                                                        Cursor = CPF.Cursors.No
                                                    }
                                                }
                                            },
                                        }
                                    },
                                }
                            }
                        }
                    }
                );
            }
            this.selectedList = FindPresenterByName<CPF.Controls.ListBox>(GetStringAt(5314));
            this.searchBorder = FindPresenterByName<CPF.Controls.Border>(GetStringAt(4848));
            this.searchBox = FindPresenterByName<PlaceholderTextBox>(GetStringAt(5002));
            this.searchBox.TextChanged += (sender, args) =>
            {
                string s = this.searchBox.Text.Trim();
                if (System.String.IsNullOrEmpty(s)) {
                    if (this.friendTreeShown == false) {
                        this.recentList.Visibility = CPF.Visibility.Visible;
                    } else {
                        this.selectedItems = new CPF.Collection<ChatSummary>();
                        this.selectedList.Items = this.selectedItems;
                        this.selectedCountText.Text = GetStringAt(5542) + this.selectedItems.Count.ToString() + GetStringAt(5554);
                        var friendModels = this.friendListModel.FriendListModelList;
                        foreach (var model in friendModels) {
                            var users = model.UserList;
                            foreach (var user in users) {
                                if(user.Tag != null){
                                    user.Tag = null;
                                }
                            }
                        }
                        this.RefreshFriendTree();
                    }
                    this.searchResultViewer.Visibility = CPF.Visibility.Collapsed;
                    this.userResultHeader.Visibility = CPF.Visibility.Collapsed;
                    this.groupResultHeader.Visibility = CPF.Visibility.Collapsed;
                    this.showAllUsersText.Visibility = CPF.Visibility.Collapsed;
                    this.userResultList.Visibility = CPF.Visibility.Collapsed;
                    this.groupResultList.Visibility = CPF.Visibility.Collapsed;
                    this.userResultList.SelectedIndex = -1;
                    this.groupResultList.SelectedIndex = -1;
                    this.userResultList.Items = null;
                    this.groupResultList.Items = null;
                    if (this.recentItems != null) {
                        for (int idx = 0; idx < this.recentItems.Count; ++idx) {
                            this.recentList.SelectedIndexs.Remove(idx);
                        }
                    }
                    if (this.selectedItems != null && this.selectedItems.Count > 0) {
                        foreach (ChatSummary t in this.selectedItems) {
                            var r = this.recentItems.Find(p => p.ID == t.ID);
                            if (r == null) {
                                this.recentItems.Add(t);
                            }
                            foreach (ChatSummary y in this.recentItems) {
                                if (y.ID == t.ID) {
                                    int i = this.recentItems.IndexOf(y);
                                    this.recentList.SelectedIndexs.Add(i);
                                }
                            }
                        }
                    }
                } else {
                    this.searchUserItems = new CPF.Collection<ChatSummary>();
                    this.searchGroupItems = new CPF.Collection<ChatSummary>();
                    this.recentList.Visibility = CPF.Visibility.Collapsed;
                    this.searchResultViewer.Visibility = CPF.Visibility.Visible;
                    var searchUserList = AppServices.GetChatContext().GetTalkDirectory().FindUserOrFriends(s);
                    var temp = searchUserList.Find(u => u.ID == this.currentChatId);
                    if (temp != null)
                        searchUserList.Remove(temp);

                    var searchGroupList = AppServices.GetChatContext().Session().SearchGroupList(s);

                    var tempg = searchGroupList.Find(g => g.ID == this.currentChatId);
                    if (tempg != null)
                        searchGroupList.Remove(tempg);


                    if (searchUserList.Count > 0) {
                        this.userResultHeader.Visibility = CPF.Visibility.Visible;
                        this.userResultList.Visibility = CPF.Visibility.Visible;
                        this.searchUserItems = new CPF.Collection<ChatSummary>();
                        foreach (var user in searchUserList) {
                            ChatSummary t = this.CreateListEntry(user);
                            this.searchUserItems.Add(t);
                        }
                        if (this.searchUserItems.Count > 5) {
                            this.showAllUsersText.Visibility = CPF.Visibility.Visible;
                            this.shownUserItems = new CPF.Collection<ChatSummary>();
                            for (int i = 0; i < 5; i++) {
                                this.shownUserItems.Add(this.searchUserItems[i]);
                            }
                            this.userResultList.SelectedIndex = -1;
                            this.userResultList.Items = this.shownUserItems;
                        } else {
                            this.userResultList.SelectedIndex = -1;
                            this.userResultList.Items = this.searchUserItems;
                        }
                    } else {
                        this.userResultHeader.Visibility = CPF.Visibility.Collapsed;
                        this.showAllUsersText.Visibility = CPF.Visibility.Collapsed;
                        this.userResultList.SelectedIndex = -1;
                        this.userResultList.Items = null;
                    }

                    if (searchGroupList.Count > 0) {

                        this.groupResultHeader.Visibility = CPF.Visibility.Visible;
                        this.groupResultList.Visibility = CPF.Visibility.Visible;

                        this.searchGroupItems = new CPF.Collection<ChatSummary>();
                        foreach (var group in searchGroupList) {
                            ChatSummary t = this.CreateListEntry(group);
                            this.searchGroupItems.Add(t);
                        }

                        this.groupResultList.SelectedIndex = -1;
                        this.groupResultList.Items = this.searchGroupItems;
                    } else {
                        this.groupResultHeader.Visibility = CPF.Visibility.Collapsed;
                        this.groupResultList.SelectedIndex = -1;
                        this.groupResultList.Items = null;
                    }

                    var curr = this.selectedList.Items;
                    if (curr.Count > 0) {
                        foreach (ChatSummary item in curr) {

                            var isUser = item.IsUser;
                            if (isUser) {
                                var itemI = this.userResultList.Items;
                                if (itemI == null) continue;
                                foreach (ChatSummary temp1 in itemI) {
                                    if (item.ID == temp1.ID) {
                                        int idx = this.searchUserItems.IndexOf(temp1);
                                        this.userResultList.SelectedIndexs.Add(idx);
                                        break;
                                    }
                                }
                            } else {
                                var itemg = this.groupResultList.Items;
                                if (itemg == null) continue;
                                foreach (ChatSummary temp1 in itemg) {
                                    if (item.ID == temp1.ID) {
                                        int idx = this.searchGroupItems.IndexOf(temp1);
                                        this.groupResultList.SelectedIndexs.Add(idx);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            };
            this.recentList = FindPresenterByName<CPF.Controls.ListBox>(GetStringAt(5192));
            this.friendTree = FindPresenterByName<CPF.Controls.TreeView>(GetStringAt(10768));
            this.recentList.MouseUp += this.OnRecentListMouseUp;
            this.closeIcon = FindPresenterByName<CPF.Controls.Picture>(GetStringAt(8494));
            this.selectedCountText = FindPresenterByName<CPF.Controls.TextBlock>(GetStringAt(5266));
            this.disabledSendButton = FindPresenterByName<CPF.Controls.Button>(GetStringAt(5418));
            this.searchResultViewer = FindPresenterByName<CPF.Controls.ScrollViewer>(GetStringAt(10834));
            this.userResultList = FindPresenterByName<CPF.Controls.ListBox>(GetStringAt(10930));
            this.groupResultList = FindPresenterByName<CPF.Controls.ListBox>(GetStringAt(11028));
            this.userResultHeader = FindPresenterByName<CPF.Controls.Grid>(GetStringAt(10854));
            this.friendSwitch = FindPresenterByName<CPF.Controls.Grid>(GetStringAt(10546));
            this.groupResultHeader = FindPresenterByName<CPF.Controls.Grid>(GetStringAt(10968));
            this.showAllUsersText = FindPresenterByName<CPF.Controls.TextBlock>(GetStringAt(10896));
            var childrenSelectedList = this.selectedList.GetChildren();
            var selectedScrollViewer = childrenSelectedList[0] as CPF.Controls.ScrollViewer;
            selectedScrollViewer.VerticalScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden;
            var childrenSelectedScrollViewer = selectedScrollViewer.GetChildren();
            var selectedScrollGrid = childrenSelectedScrollViewer[0] as CPF.Controls.Grid;
            var childrenSelectedScrollGrid = selectedScrollGrid.GetChildren();
            this.selectedScrollBar = childrenSelectedScrollGrid[1] as CPF.Controls.ScrollBar;
            this.selectedScrollBar.Visibility = CPF.Visibility.Hidden;

            this.selectedList.MouseEnter += this.OnSelectedListMouseEnter;
            this.selectedList.MouseLeave += this.OnSelectedListMouseLeave;


            var childrenRecentList = this.recentList.GetChildren();
            this.recentScrollViewer = childrenRecentList[0] as CPF.Controls.ScrollViewer;
            this.recentScrollViewer.VerticalScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden;
            var childrenRecentScrollViewer = this.recentScrollViewer.GetChildren();
            var recentScrollGrid = childrenRecentScrollViewer[0] as CPF.Controls.Grid;
            var childrenRecentScrollGrid = recentScrollGrid.GetChildren();
            this.recentScrollBar = childrenRecentScrollGrid[1] as CPF.Controls.ScrollBar;
            this.recentScrollBar.Visibility = CPF.Visibility.Hidden;

            this.recentList.MouseEnter += this.OnRecentListMouseEnter;
            this.recentList.MouseLeave += this.OnRecentListMouseLeave;

            base.LoadStyleFile(string.Format(GetStringAt(4634), GetStringAt(3834)), false);
            if (!base.DesignMode) {
                this.Icon = AvatarCache.GetStatusIconSheet();
            }
        }

        /// <summary>
        /// Runs after InitializeComponent, so the control fields are already filled. selectedItems
        /// is still null here unless a handler has created it. The catalog load runs on a
        /// thread-pool task and posts its tree refresh back through the dispatcher.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnInitialized() {
            base.OnInitialized();

            this.recentList.SelectedIndex = -1;
            this.selectedList.SelectedIndex = -1;
            this.recentList.Items = this.recentItems;
            this.selectedList.Items = this.selectedItems;
            this.searchBox.Focus();
            Task.Run(() =>
            {
                this.LoadFriendCatalogs();
            });
            // Grows the friend tree from its declared 368 pixels to 418.
            this.friendTree.Height+=50;
        }

        /// <summary>
        /// Sends to every ID in selectedItems, then closes. There are three modes, tested in order.
        /// With content present, it calls ForwardMessages and echoes the content. Otherwise, if
        /// includeSelf is set or the window is not for a personal card, it forwards the record by
        /// messageId and draws a copy according to the record type. Otherwise it calls
        /// SendPersonCard once per recipient. Only targets that FindChatPanel resolves get a local
        /// echo.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SureBtnDown() {
            CydebexUser currentUser = AppServices.GetChatContext().GetTalkDirectory().GetSelf();
            DateTime now = DateTime.Now;
            List<string> recipientList = new List<string>();
            // selectedItems must be non-null here; it stays null until a click handler creates it.
            foreach (ChatSummary temp in this.selectedItems) {
                recipientList.Add(temp.ID);
            }

            if (this.content != null) {
                AppServices.GetChatContext().Session().ForwardMessages(recipientList, this.content);

                foreach (string targetId in recipientList) {
                    ChatPanel tar = this.FindChatPanel(targetId);
                    if (tar != null) {
                        tar.AddChatMessage(true, currentUser, now, this.messageId, this.content, null);
                    }
                }
            } else if (this.includeSelf == true || this.isPersonalCard == false) {
                AppServices.GetChatContext().Session().ForwardChatRecordByGuid(recipientList, this.messageId);

                var sourceMsg = AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(this.messageId);
                // The source record's ChatMessageType decides how the copy is drawn locally: 1 as
                // an image, 2 as a file item, 4 as a user card (the card ID is the record's
                // content, as sent). Any other type is forwarded to the server but not drawn in
                // any open panel.
                if (sourceMsg.ChatMessageType == 1) {
                    // When SourceFileUrl passes IsWebUrl, the echo loads ThumbnailUrl instead; any
                    // other source string is loaded as is, and LoadImageOrDefault supplies a
                    // fallback image.
                    var sourceUrl = UiResources.IsWebUrl(sourceMsg.SourceFileUrl) ? sourceMsg.ThumbnailUrl : sourceMsg.SourceFileUrl;
                    foreach (string targetId in recipientList) {
                        ChatPanel tar = this.FindChatPanel(targetId);
                        if (tar != null) {
                            tar.AddImageMessage(true, currentUser, now, this.messageId, UiResources.LoadImageOrDefault(sourceUrl));
                        }
                    }
                } else if (sourceMsg.ChatMessageType == 2) {
                    foreach (string targetId in recipientList) {
                        ChatPanel tar = this.FindChatPanel(targetId);
                        if (tar != null) {
                            // Each panel gets its own FileMessageItem, bound to the file name,
                            // save path and sender given to the first constructor.
                            FileMessageItem message = new FileMessageItem(this.messageId, tar.chatContent);
                            message.BindFile(this.fileName, this.fileSavePath, this.fileSender, null);
                            lock (this.syncLock) {
                                // The renderer's item list is added to under syncLock, the same
                                // lock AddFriendUser takes; projectItems, keyed by the message
                                // Title, is updated outside it, then the items are laid out again.
                                tar.chatContent.GetRenderer().GetItems().Add(message);
                            }
                            tar.chatContent.GetRenderer().projectItems.Add(message.Title(), message);
                            tar.chatContent.GetRenderer().RelayoutItems();
                        }
                    }
                } else if (sourceMsg.ChatMessageType == 4) {
                    foreach (string targetId in recipientList) {
                        ChatPanel tar = this.FindChatPanel(targetId);
                        if (tar != null) {
                            tar.AddUserMessage(true, currentUser.ID, sourceMsg.ContentString, DateTime.Now, sourceMsg.GUID);
                        }
                    }
                }
            } else {
                // Each recipient gets its own SendPersonCard call, and the local panel is tagged
                // with the GUID of the message that comes back. The messageId forwarding branches
                // reuse the original id instead.
                foreach (string targetId in recipientList) {
                    var theMsg = AppServices.GetChatContext().Session().SendPersonCard(targetId, this.cardId);
                    ChatPanel tar = this.FindChatPanel(targetId);
                    if (tar != null) {
                        tar.AddUserMessage(true, currentUser.ID, this.cardId, DateTime.Now, theMsg.GUID);
                    }
                }
            }
            // Close is reached only after every recipient is processed; an exception from any send
            // skips it and leaves the window open.
            this.Close();
        }

        /// <summary>
        /// Tries the single-chat session cache first and returns its panel, then the group-box
        /// cache and its filePanel; null when neither cache has the ID, and callers then skip the
        /// local echo.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ChatPanel FindChatPanel(string targetId) {
            ChatSession se = ChatSessionCache.FindChatSession(targetId);

            if (se != null) {
                return se.GetChatPanel();
            }

            FlatChatGroupBox sem = ChatSessionCache.FindGroupBox(targetId);
            if (sem != null) {
                return sem.filePanel;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Subscribed to the recent list's MouseUp but has no body; recent selections are handled
        /// by OnRecentItemClick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRecentListMouseUp(object e, CPF.Input.MouseButtonEventArgs g) {
        }

        /// <summary>
        /// Drops one pick when its text is clicked; the sender's Tag carries the chat ID. The ID is
        /// deselected in each left-hand list that holds it, its friend-tree mark is cleared and the
        /// tree rebuilt, and then the entry leaves selectedItems and the count text updates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnSelectedTextClicked(object e, CPF.Input.MouseEventArgs g) {
            this.removedFromSelection = true;
            CPF.Controls.TextBlock ta = (CPF.Controls.TextBlock)e;
            string taID = ta.Tag.ToString();
            var y = this.selectedItems.Find(i => i.ID == taID);

            if (this.recentItems != null) {
                foreach (ChatSummary i in this.recentItems) {
                    if (i.ID == taID) {
                        int iD = this.recentItems.IndexOf(i);
                        // Indexes come from the backing collection, which lines up with the
                        // ListBox rows because each list is bound to that collection.
                        this.recentList.SelectedIndexs.Remove(iD);
                        break;
                    }
                }
            }

            if (this.searchUserItems != null) {
                foreach (ChatSummary i in this.searchUserItems) {
                    if (i.ID == taID) {
                        // The user result list may show only shownUserItems, the first five
                        // matches; those five keep the same indexes as in searchUserItems, so the
                        // lookup still lines up.
                        int iD = this.searchUserItems.IndexOf(i);
                        this.userResultList.SelectedIndexs.Remove(iD);
                        break;
                    }
                }
            }

            if (this.searchGroupItems != null) {
                foreach (ChatSummary i in this.searchGroupItems) {
                    if (i.ID == taID) {
                        int iD = this.searchGroupItems.IndexOf(i);
                        this.groupResultList.SelectedIndexs.Remove(iD);
                        break;
                    }
                }
            }


            // A member's Tag is the friend tree's "picked" mark; clearing it lets
            // OnFriendItemClick add that member again later.
            if (this.friendListModel != null && this.friendListModel.FriendListModelList != null) {
                var friendModels = this.friendListModel.FriendListModelList;
                foreach (var model in friendModels) {
                    var users = model.UserList;
                    var user = users.Find(u => u.ID == taID);
                    if (user != null) {
                        user.Tag = null;
                    }
                }
                this.RefreshFriendTree();
            }
            this.selectedItems.Remove(y);
            // The disabled send button sits at the same margin and size as the real one and is
            // shown again once the selection is empty.
            if (this.selectedItems.Count == 0) {
                this.disabledSendButton.Visibility = CPF.Visibility.Visible;
            }
            this.selectedCountText.Text = GetStringAt(5542) + this.selectedItems.Count.ToString() + GetStringAt(5554);
        }

        /// <summary>
        /// Casts by IsUser first, then by UnitType Group; any other unit kind, and null input, give
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ChatSummary CreateListEntry(IUnit e) {
            if (e == null) {
                return null;
            }
            if (e.IsUser == true) {
                ChatSummary entry = new ChatSummary((CydebexUser)e);
                return entry;
            } else if (e.UnitType == UnitType.Group) {
                ChatSummary entry = new ChatSummary((CydebexGroup)e);
                return entry;
            } else return null;
        }

        /// <summary>
        /// Runs on a worker task. It adds the fallback catalog that GetCatalogUsers uses, then
        /// every catalog of the user except one excluded name. Next it places every friend other
        /// than the user into a catalog, with no refresh per friend. It ends with one sort and one
        /// dispatched tree refresh, and any exception is logged and shown as a notice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void LoadFriendCatalogs() {
            try {
                this.catalogComparison = this.CompareCatalogs;
                this.memberComparison = this.CompareFriendUsers;
                List<string> catalogNames = AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetFriendCatalogList();
                // If the user's own status is Hide, AddCatalog adds nothing, so every
                // AddFriendUser below finds no catalog and the tree stays empty.
                this.AddCatalog(GetStringAt(624), false);
                foreach (string catalogName in catalogNames) {
                    if (catalogName == GetStringAt(3876))
                    {
                        continue;
                    }

                    this.AddCatalog(catalogName, false);
                }

                var friendIds = AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetAllFriendList();
                foreach (var friendId in friendIds) {
                    if (friendId == AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserID) {
                        continue;
                    } else {
                        var user = AppServices.GetChatContext().GetTalkDirectory().GetUser(friendId);
                        if (user != null) {
                            // Friends that GetUser cannot resolve are skipped, and AddFriendUser
                            // drops repeated IDs.
                            this.AddFriendUser(new MemberItem(user), false);
                        }
                    }
                }


                this.catalogs.Sort(this.catalogComparison);
                CPF.Threading.Dispatcher.MainThread.BeginInvoke(() => this.RefreshFriendTree());

            } catch (Exception ex) {
                AvatarCache.LogCaller(ex);
                Notifier.ShowMessage(GetStringAt(2868) + ex.Message);
            }
        }

        /// <summary>
        /// Re-sorts catalogs and binds them to the tree through a new FriendListModel, then expands
        /// every node. The same catalogs object is reused, so member Tag marks survive a refresh.
        /// It sets the tree's Items, and the worker-thread loader reaches it through the
        /// dispatcher.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshFriendTree() {
            try {
                this.catalogs.Sort(this.catalogComparison);
                this.friendListModel = new FriendListModel {
                    FriendListModelList = this.catalogs
                };

                this.friendTree.Items = this.friendListModel.FriendListModelList;
                ControlExtensions.ExpandAll(this.friendTree);
            } catch (Exception se) {
                AvatarCache.LogCaller(se);
                Notifier.ShowMessage(GetStringAt(2868) + se.Message);
            }
        }

        /// <summary>
        /// Under syncLock, finds the member's catalog list. It returns without adding when the
        /// catalog is missing or a member with that ID is already in it; otherwise it adds and
        /// re-sorts with memberComparison, which LoadFriendCatalogs assigns before calling this.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void AddFriendUser(MemberItem member, bool refresh = false)
        {
            lock (this.syncLock) {
                CPF.Collection<MemberItem> users = this.GetCatalogUsers(member);
                if (users == null) {
                    return;
                }

                foreach (MemberItem i in users) {
                    if (i.ID == member.ID) {
                        return;
                    }
                }

                users.Add(member);
                users.Sort(this.memberComparison);
                if (refresh == true) {
                    this.RefreshFriendTree();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CatalogItem FindCatalog(string catalogName) {
            return catalogs.Find(j => j.CatalogName == catalogName);
        }

        /// <summary>
        /// The catalog name comes from the user's own friend-catalog map, with the fallback catalog
        /// used when the map has none. Null means that catalog is not loaded: for example, a friend
        /// mapped to the name LoadFriendCatalogs excludes is not shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CPF.Collection<MemberItem> GetCatalogUsers(IUser user) {
            string catalogName = AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetFriendCatalog(user.ID) ?? GetStringAt(624);

            if (System.String.IsNullOrEmpty(catalogName) || this.CatalogExists(catalogName) == false) {
                return null;
            }

            return this.FindCatalog(catalogName).UserList;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CatalogExists(string catalogName)
        {
            return catalogs.Exists(z => z.CatalogName == catalogName);
        }

        /// <summary>
        /// Rejects a name already present, with a notice when notify is true; otherwise it adds an
        /// empty catalog and re-sorts. Only with notify is it also created through the session's
        /// AddFriendCatalog2; LoadFriendCatalogs passes false, so it is never sent from this
        /// window.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void AddCatalog(string catalogName, bool notify) {
            if (AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus == UserStatus.Hide) {
                return;
            }

            List<string> existingNames = this.GetCatalogNames();
            foreach (string existingName in existingNames) {
                if (existingName == catalogName) {
                    if (notify) {
                        Notifier.ShowMessage(GetStringAt(11098));
                    }

                    return;
                }
            }

            catalogs.Add(new CatalogItem {
                CatalogName = catalogName,
                UserList = new CPF.Collection<MemberItem>()
            });
            catalogs.Sort(this.catalogComparison);

            if (notify == true) {
                AppServices.GetChatContext().Session().AddFriendCatalog2(catalogName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> GetCatalogNames() {
            List<string> names = new List<string>();
            foreach (CatalogItem i in this.catalogs) {
                names.Add(i.CatalogName);
            }

            return names;
        }

        /// <summary>
        /// Puts the fallback catalog first and the excluded-name catalog last, and orders the rest
        /// by CatalogName.CompareTo. For example, catalogs named B, A and the fallback sort as
        /// fallback, A, B.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int CompareCatalogs(CatalogItem t, CatalogItem x) {
            if (t == x) {
                return 0;
            }

            if (t.CatalogName == GetStringAt(624))
            {
                return -1;
            }

            if (x.CatalogName == GetStringAt(624))
            {
                return 1;
            }

            if (t.CatalogName == GetStringAt(3876))
            {
                return 1;
            }

            if (x.CatalogName == GetStringAt(3876))
            {
                return -1;
            }

            return t.CatalogName.CompareTo(x.CatalogName);
        }

        /// <summary>
        /// Puts the account's own ID first, then members not in Hide status before hidden ones, and
        /// orders within each group by DisplayName. For example, a hidden member named A sorts
        /// after a visible member named B, because the status test wins over the name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int CompareFriendUsers(MemberItem t, MemberItem x) {
            if (t == x) {
                return 0;
            }

            if (t == null) {
                return -1;
            }

            if (x == null) {
                return 1;
            }

            if (t.ID == AppServices.GetChatContext().AccountId()) {
                return -1;
            }

            if (x.ID == AppServices.GetChatContext().AccountId()) {
                return 1;
            }

            if (t.UserStatus == UserStatus.Hide && x.UserStatus == UserStatus.Hide) {
                return t.DisplayName.CompareTo(x.DisplayName);
            }

            if ((t.UserStatus != UserStatus.Hide) && (x.UserStatus != UserStatus.Hide)) {
                return t.DisplayName.CompareTo(x.DisplayName);
            }

            if (t.UserStatus == UserStatus.Hide) {
                return 1; //一个用户在线，一个用户隐身
            }

            return -1;
        }

        /// <summary>
        /// Together with OnRecentListMouseEnter, keeps the recent list's scroll bar visible only
        /// while the pointer is over the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRecentListMouseLeave(object sender, CPF.Input.MouseEventArgs e) {
            this.recentScrollBar.Visibility = CPF.Visibility.Hidden;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRecentListMouseEnter(object sender, CPF.Input.MouseEventArgs e) {
            this.recentScrollBar.Visibility = CPF.Visibility.Visible;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSelectedListMouseEnter(object sender, CPF.Input.MouseEventArgs e) {
            this.selectedScrollBar.Visibility = CPF.Visibility.Visible;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSelectedListMouseLeave(object sender, CPF.Input.MouseEventArgs e) {
            this.selectedScrollBar.Visibility = CPF.Visibility.Hidden;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ElTextBoxGotFocus() {
            this.searchBox.Placeholder = "";
        }

        /// <summary>
        /// Resets the search border's background, clears its border fill and puts focus back on the
        /// search box.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ElTextBoxLoseFocus() {
            this.searchBorder.Background = GetStringAt(5566);
            this.searchBorder.BorderFill = null;
            this.searchBox.Focus();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Btn_close_Click() {
            this.Close();
        }

        /// <summary>
        /// This and TopButtonLeave swap the close button's picture between two images.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TopButtonEnter() {
            this.closeIcon.Source = GetStringAt(5584);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TopButtonLeave() {
            this.closeIcon.Source = GetStringAt(5704);
        }

        /// <summary>
        /// Marks the event handled so the title-bar panel, bound to the same event name, does not
        /// also act on it; DialogResult is set to false before closing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCloseButtonClick(CPF.CpfObject sender, object e) {
            (e as CPF.Input.MouseButtonEventArgs).Handled = true;
            this.DialogResult = false;
            this.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTitleBarMouseDown(CPF.CpfObject sender, object e) => this.DragMove();

        /// <summary>
        /// Switches the left pane to the friend tree for the rest of the window's life, since only
        /// this handler sets friendTreeShown. Once it is set, clearing the search box empties the
        /// whole selection and every tree mark instead of restoring recent-list picks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFriendSwitchClick(CPF.CpfObject sender, object e) {
            this.friendTreeShown = true;
            this.recentList.Visibility = CPF.Visibility.Collapsed;
            this.friendTree.Visibility = CPF.Visibility.Visible;
            this.friendSwitch.Visibility = CPF.Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds the selection from the recent list's SelectedIndexs. While selectedCount is 8
        /// or less, selectedItems is replaced first, so picks made through search or the tree are
        /// not kept in it. With maxSelection 9 and selectedCount at 9, clicking an item whose
        /// IsSelected is false removes its index from the list selection and returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRecentItemClick(CPF.CpfObject sender, object e) {
            if (!(this.selectedCount > (this.maxSelection - 1))) {
                this.selectedItems = new CPF.Collection<ChatSummary>();
            }

            CPF.Controls.ListBoxItem a = (CPF.Controls.ListBoxItem)sender;
            if (a.IsSelected == false) {
                if (this.selectedCount > (this.maxSelection - 1)) {
                    ChatSummary entry = (ChatSummary)sender.DataContext;
                    int j = this.recentItems.IndexOf(entry);
                    this.recentList.SelectedIndexs.Remove(j);
                    return;
                }
            }

            var te = this.recentList.SelectedIndexs;
            this.selectedCount = 0;
            foreach (int i in te) {
                // selectedCount stops rising at 9, while every selected index still adds an entry.
                if (!(this.selectedCount > (this.maxSelection - 1))) this.selectedCount++;
                ChatSummary entry = this.recentItems[i];
                this.selectedItems.Add(entry);
            }
            this.selectedList.SelectedIndex = -1;
            this.selectedList.Items = this.selectedItems;

            if (this.selectedItems.Count > 0) {
                this.disabledSendButton.Visibility = CPF.Visibility.Collapsed;
            } else {
                this.disabledSendButton.Visibility = CPF.Visibility.Visible;
            }
            this.selectedCountText.Text = GetStringAt(5542) + this.selectedItems.Count.ToString() + GetStringAt(5554);
        }

        /// <summary>
        /// Left clicks toggle a member: a null Tag means not picked, so the member is marked and
        /// added; otherwise the mark is cleared and the entry with the same ID is removed. An
        /// unmarked member is added only while selectedItems.Count is not above maxSelection; past
        /// that the click goes to the removal branch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFriendItemClick(CPF.CpfObject sender, object e) {
            if (this.selectedItems == null) {
                this.selectedItems = new CPF.Collection<ChatSummary>();
            }

            CPF.Input.MouseButtonEventArgs mouseEventArgs = e as CPF.Input.MouseButtonEventArgs;
            if (mouseEventArgs.MouseButton == CPF.Input.MouseButton.Left) {
                mouseEventArgs.Handled = true;
                var member = sender.DataContext as MemberItem;
                if (member.Tag == null && !(this.selectedItems.Count > maxSelection)) {
                    member.Tag = GetStringAt(4528);
                    ChatSummary entry = this.CreateListEntry(member);
                    this.selectedItems.Add(entry);
                } else {
                    member.Tag = null;
                    //除去
                    ChatSummary entry = this.selectedItems.Find(u => u.ID == member.ID);
                    this.selectedItems.Remove(entry);
                }
                this.Focus();
            }

            // Resets selectedCount to 0, so the cap checks in the recent, user and group handlers
            // count again from zero after any tree click.
            this.selectedCount = 0;
            this.selectedList.SelectedIndex = -1;
            this.selectedList.Items = this.selectedItems;
            if (this.selectedItems.Count > 0) {
                this.disabledSendButton.Visibility = CPF.Visibility.Collapsed;
            } else {
                this.disabledSendButton.Visibility = CPF.Visibility.Visible;
            }
            this.selectedCountText.Text = GetStringAt(5542) + this.selectedItems.Count.ToString() + GetStringAt(5554);
        }

        /// <summary>
        /// When a search finds more than five users, only the first five are bound and this link is
        /// shown. Clicking it binds all of searchUserItems and reselects picked IDs by their index
        /// there. For example, with 7 matches the list grows from rows 0–4 to rows 0–6.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnShowAllUsersClick(CPF.CpfObject sender, object e) {
            this.userResultList.SelectedIndex = -1;
            this.userResultList.Items = this.searchUserItems;
            var items = this.selectedList.Items;
            foreach (ChatSummary t in items) {
                var y = this.searchUserItems.Find(u => u.ID == t.ID);
                if (y != null) {
                    int j = this.searchUserItems.IndexOf(y);
                    this.userResultList.SelectedIndexs.Add(j);
                }
            }
            this.showAllUsersText.Visibility = CPF.Visibility.Collapsed;
        }

        /// <summary>
        /// IsSelected is read as the state after the click: selected means add and unselected means
        /// remove. A new pick is undone by clearing IsSelected once selectedCount has reached 9.
        /// Entries match by ID, so an item already picked elsewhere is not added twice and does not
        /// raise the count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUserResultClick(CPF.CpfObject sender, object e) {
            if (this.selectedItems == null) this.selectedItems = new CPF.Collection<ChatSummary>();

            CPF.Controls.ListBoxItem a = (CPF.Controls.ListBoxItem)sender;

            ChatSummary entry = (ChatSummary)sender.DataContext;

            var y = this.selectedItems.Find(t => t.ID == entry.ID);

            if (a.IsSelected == true) {
                if (this.selectedCount > (this.maxSelection - 1)) {
                    a.IsSelected = false;
                    return;
                }
                if (y == null) {
                    this.selectedItems.Add(entry);
                    this.selectedCount++;
                }
            } else {
                if (y != null) {
                    this.selectedItems.Remove(y);
                    this.selectedCount--;
                }
            }
            this.selectedList.SelectedIndex = -1;
            this.selectedList.Items = this.selectedItems;
            this.selectedCountText.Text = GetStringAt(5542) + this.selectedItems.Count.ToString() + GetStringAt(5554);
            if (this.selectedItems.Count > 0) {
                this.disabledSendButton.Visibility = CPF.Visibility.Collapsed;
            } else {
                this.disabledSendButton.Visibility = CPF.Visibility.Visible;
            }
        }

        /// <summary>
        /// Follows the same rules as OnUserResultClick. A deselected group that was never in the
        /// selection returns early, which skips the panel and count refresh.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnGroupResultClick(CPF.CpfObject sender, object e) {
            if (this.selectedItems == null) this.selectedItems = new CPF.Collection<ChatSummary>();

            CPF.Controls.ListBoxItem a = (CPF.Controls.ListBoxItem)sender;

            ChatSummary entry = (ChatSummary)sender.DataContext;

            var y = this.selectedItems.Find(t => t.ID == entry.ID);

            if (a.IsSelected == true) {
                if (this.selectedCount > (this.maxSelection - 1)) {
                    a.IsSelected = false;
                    return;
                }
                if (y == null) {
                    this.selectedItems.Add(entry);
                    this.selectedCount++;
                }
            } else {
                if (y == null) return;
                this.selectedItems.Remove(y);
                this.selectedCount--;
            }
            this.selectedList.SelectedIndex = -1;
            this.selectedList.Items = this.selectedItems;
            this.selectedCountText.Text = GetStringAt(5542) + this.selectedItems.Count.ToString() + GetStringAt(5554);
            if (this.selectedItems.Count > 0) {
                this.disabledSendButton.Visibility = CPF.Visibility.Collapsed;
            } else {
                this.disabledSendButton.Visibility = CPF.Visibility.Visible;
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, unlike the title-bar close button.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCancelClick(CPF.CpfObject sender, object e) {
            this.Close();
        }

        /// <summary>
        /// Assigned in LoadFriendCatalogs; AddCatalog, AddFriendUser and RefreshFriendTree sort
        /// with them.
        /// </summary>
        private Comparison<CatalogItem> catalogComparison;
        private Comparison<MemberItem> memberComparison;

        /// <summary>
        /// Every catalog with its member list, filled by the worker-thread load and bound to the
        /// tree.
        /// </summary>
        private CPF.Collection<CatalogItem> catalogs;

        private CPF.Controls.TreeView friendTree;

        private object syncLock;

        private FriendListModel friendListModel;

        /// <summary>
        /// Built once by the constructor; when the search box is cleared outside tree mode, any
        /// picks missing from it are appended and reselected.
        /// </summary>
        private CPF.Collection<ChatSummary> recentItems;
        private CPF.Collection<ChatSummary> selectedItems; //模板的具体条目选中后该条目的集合
        /// <summary>
        /// All user matches for the current search text, rebuilt on each non-empty text change.
        /// </summary>
        private CPF.Collection<ChatSummary> searchUserItems;

        private CPF.Collection<ChatSummary> shownUserItems;

        private CPF.Collection<ChatSummary> searchGroupItems;

        /// <summary>
        /// Picks counted by the recent, user and group handlers against maxSelection; tree clicks
        /// reset it to 0.
        /// </summary>
        private int selectedCount;

        private string messageId;

        //联系人
        private string currentChatId;

        //标题
        private string windowTitle;

        //内容
        private ChatBoxContent2 content;

        /// <summary>
        /// Bound by the search text handler to searchGroupItems and to searchUserItems or
        /// shownUserItems; set to null and hidden when the box is cleared.
        /// </summary>
        private CPF.Controls.ListBox groupResultList;

        private CPF.Controls.ListBox userResultList;
        private bool removedFromSelection;
        /// <summary>
        /// Set to 9 by every constructor; the list handlers refuse a new pick once selectedCount
        /// exceeds maxSelection − 1.
        /// </summary>
        private int maxSelection;

        private CPF.Controls.ScrollViewer searchResultViewer;

        private CPF.Controls.Grid userResultHeader;

        private CPF.Controls.Grid groupResultHeader;

        private CPF.Controls.Grid friendSwitch;

        private CPF.Controls.TextBlock showAllUsersText;

        internal PlaceholderTextBox searchBox;

        private CPF.Controls.Border searchBorder;

        private CPF.Controls.ListBox selectedList;
        private CPF.Controls.ListBox recentList;
        private CPF.Controls.TextBlock selectedCountText;

        private CPF.Controls.ScrollBar selectedScrollBar;

        private CPF.Controls.ScrollBar recentScrollBar;

        private CPF.Controls.ScrollViewer recentScrollViewer;

        private CPF.Controls.Picture closeIcon;

        private CPF.Controls.Button disabledSendButton;

        internal FlatChatGroupBox chatGroupBox;
        /// <summary>
        /// Tells the search handler, on an empty query, whether to restore the recent list or reset
        /// the tree selection.
        /// </summary>
        private bool friendTreeShown;

        private ChatUser fileSender;

        private string fileSavePath;

        private string fileName;

        /// <summary>
        /// Cleared only by the card constructor. It decides whether the user's own chat appears in
        /// the recent list, which title word is shown, and which SureBtnDown branch runs.
        /// </summary>
        private bool includeSelf;

        /// <summary>
        /// Only read by SureBtnDown, after content is checked, to pick between record forwarding
        /// and sending a card.
        /// </summary>
        private bool isPersonalCard;

        private string cardId;

        /// <summary>
        /// Read once when the count hint is built; changing it later does not affect the shown
        /// control.
        /// </summary>
        private CPF.Visibility hintVisibility;
    }
}
