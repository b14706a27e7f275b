/*
 * Edits a group's membership in a two-column window, with candidates on the left and picks on the
 * right. With IsAddingMembers set, candidates are session users not yet in the group, and
 * confirming sends the picks plus the current members. Otherwise candidates are the current
 * members, creator first, and confirming sends the members minus the picks, plus the creator.
 * OnInitialized runs LoadData after InitializeComponent, so GroupId, FallbackGroupId and
 * IsAddingMembers must be set before the window initializes. The search box filters the left list,
 * and mouse-up on that list rebuilds SelectedMembers, which drives the right list, the count text
 * and the confirm button.
 */
using CPF;
using CPF.Drawing;
using CPF.Input;
using CPF.Controls;

using System;
using System.Collections.Generic;
using System.Linq;
using CPF.Shapes;
using EvteMex.Flat.Linux.Controls;
using Assets;
using Client2;
using Login;
using Contacts;
using Utilities;

using static EvteMex.Flat.Linux.CydebexTranslation;
using Path = CPF.Shapes.Path;
using ListBox = CPF.Controls.ListBox;
using ListBoxItem = CPF.Controls.ListBoxItem;
using PlaceholderTextBox = global::Controls.PlaceholderTextBox;

namespace EvteMex.Flat.Linux.Views
{
    public class EditGroupMember:CPF.Controls.Window
    {
        #region Component
        internal PlaceholderTextBox SearchBox;
        Border searchBorder;
        ListBox selectedListBox;
        ListBox candidateListBox;
        bool isUpdateGroupDetail;
        TextBlock selectedCountText;
        ScrollBar selectedScrollBar;
        ScrollBar candidateScrollBar;
        ScrollViewer candidateScrollViewer;
        Picture closePicture;
        /// <summary>
        /// Sits in the same spot as the real confirm button, with a no-entry cursor. It covers the
        /// real button while nothing is picked and is collapsed once there is a pick.
        /// </summary>
        Button disabledConfirmButton;
        internal bool IsAddingMembers;
        /// <summary>
        /// Holds every member the left list can show in the current mode. FilteredCandidates is
        /// built from these same item objects, so an item found in one collection can be looked up
        /// in the other.
        /// </summary>
        internal Collection<MemberItem> AllCandidates;
        internal Collection<MemberItem> FilteredCandidates;
        internal Collection<MemberItem> SelectedMembers;  //选中的人员
        /// <summary>
        /// Set only in adding mode and sent again on confirm so that existing members stay in the
        /// group.
        /// </summary>
        List<string> currentMemberIds;
        internal bool IsMemberListDirty;
        internal string GroupId;
        string creatorId;   //群创建者
        internal bool CanEditMembers;
        internal string FallbackGroupId;

        internal bool GetCanEditMembers()
        {
            return CanEditMembers;
        }
        internal void SetCanEditMembers(bool value)
        {
            CanEditMembers = value;
        }
        internal string GetCreatorId()
        {
            return creatorId;
        }
        /// <summary>
        /// When true, a successful confirm refreshes the GroupDetails view if it is the first child
        /// of the main window's side panel.
        /// </summary>
        public bool IsUpdateGroupDetail
        {
            get => isUpdateGroupDetail;
            set => isUpdateGroupDetail = value;
        }
        /// <summary>
        /// Builds a 30-pixel title bar over two 274-wide columns. The left column holds the search
        /// box and the multi-select candidate list. The right column holds the count text, the
        /// picked list and the cancel and confirm buttons. Controls are then looked up by name.
        /// Each list's scroll bar is found by walking its template (ScrollViewer, then Grid, then
        /// the Grid's second child) and stays hidden until the mouse enters the list. A template of
        /// another shape makes those casts yield null and the setup throw. The theme's style sheet
        /// is loaded last.
        /// </summary>
        protected override void InitializeComponent()
        {
            Cursor = Cursors.Wait ;
            Size = SizeField.Fill ; // 必须
            CommandContext = this; // 命令响应主体
            Title=(string) Translations["editing_group_member"] ; 
            Width = 550;
            Height = 510;
            BorderFill = Color.FromRgb(0xDA, 0xDA, 0xDA);

            BorderThickness = new Thickness(1f, 1f, 1f, 1f);
            BorderType=BorderType.BorderThickness;
            Children.Add(new Panel
            {
                Size = SizeField.Fill,
                ClipToBounds = true,
                Background = Color.White,
                Children =
                {
                     new Grid
                    {
                        Size=SizeField.Fill ,
                        RowDefinitions=
                        {
                            new RowDefinition{ Height = 30},
                            new RowDefinition()
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{Width=274 },
                            new ColumnDefinition{Width=274 }
                        },
                        Children=
                        {
                            //标题栏
                            new Panel
                            {
                                Size = SizeField.Fill,
                                Background=(string) Translations["theme_color"] ,
                                Children=
                                {
                                    new TextBlock{
                                        Text=(string) Translations["editing_group_member"] ,
                                        MarginLeft=6,
                                        Foreground=Color.White
                                    },
                                    new Button
                                    {
                                        MarginTop=0,
                                        Name="btn_close",
                                        PresenterFor=this ,
                                        MarginRight=0 ,
                                        Classes="unclick_topButton",
                                        Width=28,
                                        Height = 28 ,
                                        ToolTip=(string) Translations["close"] ,
                                        IsAntiAlias=true ,
                                        Commands={
                                            { "MouseEnter", (sender, e) => TopButtonEnter() },
                                            { "MouseLeave", (sender, e) => TopButtonLeave() },
                                            { "MouseDown", (sender, e) => btn_close_Click() }
                                        },
                                        Content=new Picture
                                        {
                                            Name="P_close",
                                            PresenterFor=this ,
                                            Width=20,
                                            Height=20,
                                            Source = "M9.00499,1.002 L1.872,8.135 L1.002,7.265 L8.135 0.132 L9.00499,1.002 z M1.99,0.132 L9.13,7.264 L8.26,8.134 L1.12499,1.001 L1.99,0.132 z"
                                        }
                                    },
                                },
                                Commands={
                                    { "MouseDown", new Action<CpfObject,object>((e,g)=> DragMove())}
                                },
                                Attacheds =
                                {
                                    {Grid.ColumnIndex,0},
                                    {Grid.ColumnSpan,2},
                                    {Grid.RowIndex,0}
                                }
                            },
                            new Panel
                            {
                                Size=SizeField.Fill ,
                                BorderThickness=new Thickness(1,1,1,1),
                                BorderFill=Color.FromRgb(0xF1,0xF1,0xF1),
                                BorderType =BorderType.BorderThickness ,
                                Attacheds={
                                    {Grid.ColumnIndex,0},
                                    { Grid.RowIndex, 1}
                                },
                                Children ={
                                    new Border
                                    {
                                        MarginLeft=26,
                                        MarginTop=23,
                                        Name="rM28IKk3ob",
                                        PresenterFor=this ,
                                        Classes="rM28IKk3ob",
                                        Width=232 ,
                                        Height =26 ,
                                        CornerRadius = "13" ,
                                        Child = new Grid
                                        {
                                            Children={
                                                new Picture
                                                {
                                                    MarginLeft=-2,
                                                    Width = 16,
                                                    Height = 16,
                                                    Source= "M7.051 0a7.045 7.045 0 0 0-1.991.286C2.269 1.216 0.546 3.468 0.546 6.585 0.546 7.967 0.793 9.161 1.419 10.156L0.012 15.39 5.252 13.983C6.296 14.504 7.566 14.766 9.065 14.766 10.612 14.766 12.105 14.502 13.084 14.159 15.756 13.223 17.555 11.182 17.555 8.233 17.555 4.753 14.946 1.964 11.169 0.68 10.207 0.345 8.68 0.081 7.051 0 ZM6.824 0.993 7.229 0.999C9.449 1.14 11.24 2.098 12.501 3.636 13.018 4.264 13.212 4.673 13.495 5.536 15.125 10.492 7.304 13.544 4.556 10.497 4.124 10.018 3.861 9.578 3.502 8.682 2.071 5.113 3.883 1.545 7.301 1.012L6.824 0.993Z"
                                                },
                                                new PlaceholderTextBox
                                                {
                                                    AcceptsReturn =false,
                                                    Name="WS28IKk3ob",
                                                    PresenterFor=this ,
                                                    Classes="WS28IKk3ob",
                                                    Placeholder=(string) Translations["friend_symbol"] ,
                                                    MarginLeft = 14,
                                                    TopOffset = 4,
                                                    Width = 200,
                                                    Height = 26,
                                                    Background=Color.Transparent,
                                                    Commands={
                                                        { "GotFocus", (sender,e)=>ElTextBoxGotFocus()},
                                                        { "LostFocus", (sender,e)=>ElTextBoxLoseFocus()}
                                                    }
                                                },
                                            }
                                        }
                                    },
                                    new ListBox
                                    {
                                        Height=435 ,
                                        Width=275 ,
                                        Name="QJc8GQSh9s",
                                        PresenterFor=this,
                                        SelectionMode=SelectionMode.Multiple,
                                        MarginTop=46,
                                        ItemTemplate=typeof(Controls.EditGroupListBoxItemLeft)
                                    }
                                }
                            },
                            new Panel
                            {
                                Size = SizeField.Fill,
                                Attacheds=
                                {
                                    {Grid.ColumnIndex,1},
                                    {Grid.RowIndex,1}
                                },
                                Children={
                                    new Grid
                                    {
                                        MarginTop=0,
                                        MarginLeft=26,
                                        Width=232 ,
                                        Height=49 ,
                                        BorderThickness=new Thickness(0,0,0,1),
                                        BorderFill=Color.FromRgb(0xF1,0xF1,0xF1),
                                        BorderType=BorderType.BorderThickness ,
                                        CornerRadius="13" ,
                                        Children={
                                            new TextBlock
                                            {
                                                Name="t_fq",
                                                PresenterFor=this ,
                                                FontSize=12 ,
                                                FontFamily="Regular" ,
                                                MarginLeft=0 ,
                                                Text=(string) Translations["participating_in_discussions"] ,                                                
                                            },
                                        }
                                    },
                                    new ListBox
                                    {
                                        MarginTop = 50, Width = 273, Height = 370,
                                        Name="QxL8XrCD4K",
                                        PresenterFor=this,
                                        ItemTemplate=typeof(EditGroupMemberListBoxItem)
                                    },
                                    new Panel
                                    {
                                        Height=48 ,
                                        Width=273 ,
                                        MarginBottom = 0,
                                        Children={
                                            new Button
                                            {
                                                Classes="quxiao" ,
                                                MarginRight=97 ,
                                                MarginTop=8 ,
                                                Width=69,
                                                Height=27,
                                                Content=(string) Translations["cancle"] ,
                                                Commands={
                                                    { "MouseDown", new Action<CpfObject,object>((e,g)=>Close())}
                                                }
                                            },
                                            new Button
                                            {
                                                Classes="queding" ,
                                                MarginRight=17 ,
                                                MarginTop=8,
                                                Width=69,
                                                Height=27 ,
                                                Content=(string) Translations["confirm"] ,
                                                Commands={
                                                    { "MouseDown", (sender,e)=>SureBtnDown()}
                                                }
                                            },
                                            new Button
                                            {
                                                Name="EMC8Bts9l4",
                                                PresenterFor=this,
                                                Classes="qx8" ,
                                                MarginRight=17 ,
                                                MarginTop=8,
                                                Width=69,
                                                Height=27 ,
                                                BorderFill=null,
                                                Content=(string) Translations["confirm"] ,
                                                Cursor=Cursors.No
                                            }
                                        }
                                    }
                                }
                            }
                        }
                     }
                }
            });


            selectedListBox = FindPresenterByName<ListBox>("QxL8XrCD4K");
            searchBorder = FindPresenterByName<Border>("rM28IKk3ob");
            SearchBox = FindPresenterByName<PlaceholderTextBox>("WS28IKk3ob");
            SearchBox.TextChanged += SearchBox_TextChanged;
            candidateListBox = FindPresenterByName<ListBox>("QJc8GQSh9s");
            candidateListBox.MouseUp += CandidateListBox_MouseUp;
            closePicture = FindPresenterByName<Picture>("P_close");
            selectedCountText = FindPresenterByName<TextBlock>("t_fq");
            disabledConfirmButton = FindPresenterByName<Button>("EMC8Bts9l4");

            SearchBox.Focus();
            SearchBox.LostFocus += SearchBox_LostFocus;

            #region selectedListBox滚动条滚动
            var selectedListBox_child = selectedListBox.GetChildren();
            var scroll_selectedListBox = selectedListBox_child[0] as ScrollViewer;
            scroll_selectedListBox.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            var scroll_child = scroll_selectedListBox.GetChildren();
            var grid_child = scroll_child[0] as Grid;
            var grid = grid_child.GetChildren();
            selectedScrollBar = grid[1] as ScrollBar;
            selectedScrollBar.Visibility = Visibility.Hidden;
            selectedListBox.MouseEnter += CpsLb_MouseEnter;
            selectedListBox.MouseLeave += CpsLb_MouseLeave;
            #endregion

            #region candidateListBox滚动条滚动
            var candidateListBox_child = candidateListBox.GetChildren();
            candidateScrollViewer = candidateListBox_child[0] as ScrollViewer;
            candidateScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            var candidateListBox_scroll_child = candidateScrollViewer.GetChildren();
            var candidateListBox_grid_child = candidateListBox_scroll_child[0] as Grid;
            var candidateListBox_grid = candidateListBox_grid_child.GetChildren();
            candidateScrollBar = candidateListBox_grid[1] as ScrollBar;
            candidateScrollBar.Visibility = Visibility.Hidden;
            candidateListBox.MouseEnter += CandidateListBox_MouseEnter;
            candidateListBox.MouseLeave += CandidateListBox_MouseLeave;
            #endregion
            LoadStyleFile($"Linux/Chat/StyleSheets/{UserLoginInfo.Instance.StyleName}.less", false);
            if (!DesignMode)
                Icon = AvatarCache.GetStatusIconSheet();
        }
        #endregion
        #region Event

        /// <summary>
        /// Text that trims to empty goes two ways: a truly empty box shows all candidates, while
        /// whitespace only shows an empty list. Otherwise a candidate matches when the text occurs,
        /// case kept, in its name, ID or comment name. For example, "li" keeps "Alice" but not
        /// "ALICE". After Items is replaced, the selection is cleared and rebuilt by index from
        /// SelectedMembers, so picks survive filtering.
        /// </summary>
        void SearchBox_TextChanged(object e, EventArgs g)
        {
            string searchStr = SearchBox.Text.Trim();
            if (string.IsNullOrEmpty(searchStr))
            {
                if (SearchBox.Text.Length < 1)    //为空时显示讨论列表
                {
                    candidateListBox.SelectedIndex = -1;
                    candidateListBox.Items = AllCandidates;
                    foreach (var bdd in SelectedMembers)
                    {
                        var innerBeen = AllCandidates.Find(f => f.ID == bdd.ID);
                        if (innerBeen != null)
                        {
                            var index = AllCandidates.IndexOf(innerBeen);
                            if (index >= 0)
                                candidateListBox.SelectedIndexs.Add(index);
                        }
                    }
                }
                else //显示空白
                {
                    candidateListBox.SelectedIndex = -1;
                    candidateListBox.Items = null;
                }
            }
            else
            {
                FilteredCandidates = new Collection<MemberItem>();
                foreach (MemberItem eb in AllCandidates)
                {
                    var name = eb.Name;
                    if (eb.CommentName != null)
                    {
                        name = eb.CommentName;
                    }
                    if (!eb.Name.Contains(searchStr) && !eb.ID.Contains(searchStr) && !name.Contains(searchStr))
                        continue;

                    FilteredCandidates.Add(eb);
                }
                candidateListBox.SelectedIndex = -1;
                candidateListBox.Items = FilteredCandidates;
                foreach (var bdd in SelectedMembers)
                {
                    var innerBeen = FilteredCandidates.Find(f => f.ID == bdd.ID);
                    if (innerBeen != null)
                    {
                        var index = FilteredCandidates.IndexOf(innerBeen);
                        if (index >= 0)
                            candidateListBox.SelectedIndexs.Add(index);
                    }
                }

            }
        }
        /// <summary>
        /// Pulls focus straight back, so the search box keeps the focus.
        /// </summary>
        private void SearchBox_LostFocus(object e, RoutedEventArgs g)
        {
            SearchBox.Focus();
        }

        /// <summary>
        /// Fills the lists once the window is initialized, then drops the wait cursor set in
        /// InitializeComponent.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            LoadData();
            Cursor = Cursors.Arrow ;
        }
        /// <summary>
        /// An empty GroupId falls back to FallbackGroupId. In adding mode, every session user whose
        /// ID is not in the group's member list becomes a candidate. Otherwise each member ID is
        /// resolved to a user, and the creator is inserted at index 0 to head the list. For
        /// example, members [u2, c, u3] with creator c give [c, u2, u3].
        /// </summary>
        void LoadData()
        {
            AllCandidates = new Collection<MemberItem>();
            SelectedMembers = new Collection<MemberItem>();
            if (string.IsNullOrEmpty(GroupId))
                GroupId = FallbackGroupId;

            CydebexGroup group = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(GroupId, false);//群组的信息
            // Assumes GetOrLoadGroup returned a group. A null here throws before the list is filled.
            creatorId = group.CreatorID;

            if (IsAddingMembers)
            {
                List<string> memberList = group.MemberList;
                currentMemberIds = memberList;//讨论组当前成员列表
                List<CydebexUser> allUserList = LoginWindow.mainWin.GetSession().GetAllUsers();

                foreach (CydebexUser eb in allUserList)
                {
                    //过滤已经加到讨论组中的成员
                    if (memberList.Contains(eb.ID))
                        continue;
                    AllCandidates.Add(new MemberItem(eb));
                }
            }
            else
            {
                List<string> memberIdList = group.MemberList;
                for (int index = 0; index < memberIdList.Count; index++)
                {
                    CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetUser(memberIdList[index]);

                    if (user.ID == group.CreatorID) 
                    {
                        AllCandidates.Insert(0, new MemberItem(user));                       
                    }
                    else
                    {
                        AllCandidates.Add(new MemberItem(user));
                    }
                }
            }

            candidateListBox.SelectedIndex = -1;
            candidateListBox.Items = AllCandidates;
        }
        /// <summary>
        /// Builds the whole new member list and sends it in one ChangeGroupMembers call. In adding
        /// mode this is the picks followed by the current members, so picks [u5] and members [u1,
        /// u2] give [u5, u1, u2]. In removing mode it is all candidates minus the picks, with the
        /// creator ID appended. Any exception is shown as a message, and the finally block closes
        /// the window whether or not the save worked.
        /// </summary>
        void SureBtnDown()
        {
            try
            {
                Cursor = Cursors.Wait;
                if (IsAddingMembers)  //拉讨论组参与成员
                {
                    List<string> allMemberIdList = new List<string>();
                    foreach (MemberItem user in SelectedMembers)
                    {
                        allMemberIdList.Add(user.ID);
                    }
                    allMemberIdList.AddRange(currentMemberIds); //讨论组以前的成员也要传给后端
                    AppServices.GetChatContext().Session().ChangeGroupMembers(GroupId, allMemberIdList);
                }
                else                               //更新讨论组参与成员
                {
                    List<string> memberIdList = new List<string>();
                    foreach (MemberItem user in AllCandidates)
                    {
                        memberIdList.Add(user.ID);
                    }
                    foreach (MemberItem user in SelectedMembers)
                    {
                        memberIdList.Remove(user.ID);
                    }
                    memberIdList.Add(creatorId);
                    AppServices.GetChatContext().Session().ChangeGroupMembers(GroupId, memberIdList);
                }

                UiResources.ShowMessage(UserAccountManager.Instance.Schinese ? "保存成功!" : "Save successfully!", "Tip");

                if (isUpdateGroupDetail)
                {
                    // Only the side panel's first child is checked, and it is refreshed only when
                    // it is a GroupDetails view.
                    if (MainWindow.SidePanel.Children.Count > 0)
                    {
                        var t1 = MainWindow.SidePanel.Children[0];
                        if (t1 is Controls.GroupDetails)
                        {
                            var t2 = (Controls.GroupDetails)t1;
                            t2.RefreshMemberVisibility(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UiResources.ShowMessage(ex.Message, "Tip");
            }
            finally
            {
                Cursor = Cursors.Arrow;
                Close();
            }
        }
        /// <summary>
        /// The visible selection count first sets the cover button. SelectedMembers is then
        /// rebuilt: earlier picks absent from the shown list are kept, and each selected item,
        /// matched by ID in AllCandidates, is inserted at the front. For example, with picks [A,
        /// B], a search showing B and C, and both selected, A is kept and then B and C go in front,
        /// giving [C, B, A]. The right list and the count text are refreshed, and the cover button
        /// returns when no pick is left.
        /// </summary>
        void CandidateListBox_MouseUp(object e, MouseButtonEventArgs g)
        {
            var selList = candidateListBox.SelectedIndexs;
            var selection = candidateListBox.SelectedItems;
            if (selList.Count > 0)
            {
                disabledConfirmButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                disabledConfirmButton.Visibility = Visibility.Visible;
            }

            var visibleItems = candidateListBox.Items;
            var keptMembers = new Collection<MemberItem>();
            foreach (MemberItem kept in SelectedMembers)
            {
                // Picks hidden by the current search are kept, since the list box cannot report them.
                if (visibleItems == null || visibleItems.IndexOf(kept) < 0)
                    keptMembers.Add(kept);
            }
            SelectedMembers = keptMembers;
            foreach (MemberItem selUser in selection)
            {
                var selUserBdd = AllCandidates.Find(f => f.ID == selUser.ID);
                // A selected item that is the creator or has no match is skipped, and the
                // remaining picks are still added.
                if (selUserBdd == null || selUserBdd.ID == creatorId)
                {
                    continue;
                }
                SelectedMembers.Insert(0, selUserBdd);
            }
            selectedListBox.SelectedIndex = -1;
            selectedListBox.Items = SelectedMembers;

            if (SelectedMembers.Count == 0)
            {
                selectedCountText.Text = (string) Translations["participating_in_discussions"];
                disabledConfirmButton.Visibility = Visibility.Visible;
            }
            else
            {
                disabledConfirmButton.Visibility = Visibility.Collapsed;
                selectedCountText.Text = (string) Translations["participating_in_discussions2"] + SelectedMembers.Count.ToString() + (string) Translations["people"];
            }
        }
        /// <summary>
        /// The candidate scroll bar shows only while the pointer is over its list.
        /// </summary>
        void CandidateListBox_MouseLeave(object e, MouseEventArgs g)
        {
            candidateScrollBar.Visibility = Visibility.Hidden;
        }

        void CandidateListBox_MouseEnter(object e, MouseEventArgs g)
        {
            candidateScrollBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The picked list's scroll bar follows the same hover rule.
        /// </summary>
        void CpsLb_MouseLeave(object e, MouseEventArgs g)
        {
            selectedScrollBar.Visibility = Visibility.Hidden;
        }

        void CpsLb_MouseEnter(object e, MouseEventArgs g)
        {
            selectedScrollBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Turns the search border white with a theme-colored outline and hides the placeholder.
        /// ElTextBoxLoseFocus undoes this and also clears the search text.
        /// </summary>
        void ElTextBoxGotFocus()
        {
            searchBorder.Background = (string) Translations["white"];
            searchBorder.BorderFill = (string) Translations["theme_color"] ;
            SearchBox.Placeholder = "";
        }
        /// <summary>
        /// The sender is a TextBlock whose Tag holds the member ID to drop. The first pick with
        /// that ID is removed. The matching candidate's index in the list's current Items is then
        /// taken out of the selection, so the left list no longer shows it picked. The count text
        /// is refreshed, and the cover button returns when no pick is left.
        /// </summary>
        internal void OnRemoveMemberMouseDown(object e, MouseEventArgs g)
        {
            TextBlock t = (TextBlock)e;
            string tip = t.Tag.ToString();

            foreach (MemberItem f in SelectedMembers)
            {
                if (f.ID == tip)
                {
                    SelectedMembers.Remove(f);
                    break;
                }
            }

            foreach (MemberItem eb in AllCandidates)
            {
                if (eb.ID == tip)
                {
                    // The index is taken from Items rather than AllCandidates because a search may
                    // be showing FilteredCandidates, whose positions differ.
                    int b4e = candidateListBox.Items.IndexOf(eb);
                    candidateListBox.SelectedIndexs.Remove(b4e);
                    break;
                }
            }

            if (SelectedMembers.Count == 0)
            {
                selectedCountText.Text = (string) Translations["participating_in_discussions"];
                disabledConfirmButton.Visibility = Visibility.Visible;
            }
            else
            {
                selectedCountText.Text = (string) Translations["participating_in_discussions2"] + SelectedMembers.Count.ToString() + (string) Translations["people"];
            }

        }
        void ElTextBoxLoseFocus()
        {
            searchBorder.Background = (string) Translations["theme_color"];
            searchBorder.BorderFill = null;
            SearchBox.Text = "";
            SearchBox.Placeholder = (string) Translations["friend_symbol"];
        }
        void btn_close_Click()
        {
            Close();
        }
        /// <summary>
        /// Swaps the close icon for a variant path while hovered. TopButtonLeave restores the path
        /// set in InitializeComponent.
        /// </summary>
        void TopButtonEnter()
        {
            closePicture.Source = "M1.002 9.005L8.135 1.872 7.265 1.002 0.132 8.135 1.002 9.005zM0.132 1.99L7.264 9.13 8.134 8.26 1.001 1.12499 0.132 1.99z";
        }
        void TopButtonLeave()
        {
            closePicture.Source = "M9.00499,1.002 L1.872,8.135 L1.002,7.265 L8.135 0.132 L9.00499,1.002 z M1.99,0.132 L9.13,7.264 L8.26,8.134 L1.12499,1.001 L1.99,0.132 z";
        }
        #endregion
        /// <summary>
        /// Defaults to adding mode with an empty GroupId, so LoadData uses FallbackGroupId unless a
        /// group ID is set.
        /// </summary>
        public EditGroupMember()
        {
            IsAddingMembers = true;
            GroupId = string.Empty;
        }
    }
}
