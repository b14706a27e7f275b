/*
 * Shows the session's users in a paged grid of ten rows a page, with a search box, page navigation
 * buttons and actions that enable, disable, delete or show the chosen users. LoadUsers and
 * RefreshPersonData both take the slice of allUsers that starts at pageIndex*10 as
 * currentPageUsers, and BuildDataTable turns that slice into a DataTable whose items reach the
 * grid through the PersonData property. Grid selections are page-relative indices into
 * currentPageUsers, so the two actions that read them work only on the page shown. State changes
 * go to the session on a background task. The UI thread then re-fetches the changed users with
 * ReloadUsersByIds, which keeps their positions, and passes their IDs to the navigation
 * presenter's ReplaceUsers. SelectedUsers and IsRefreshing are static, so all instances share
 * them.
 */
namespace UserManagement
{
    using EvteMex;
    using EvteMex.Flat.Linux.Controls.Templates;
    using UserProfileDialogs;
    using Assets;
    using DialogResults;
    using Registration;
    using TalkBase;
    using ESBasic.Loggers;
    using Login;
    using CPF;
    using CPF.Design;
    using CPF.Controls;
    using CPF.Drawing;
    using Invocation;
    using CPF.Input;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;
    using Utilities;
    using Controls;
    using App.Grid.Header;
    using Ui.GridCells.Selection;
    using DataGridStyles;
    using App.Grid.Accent;
    using App.Grid.Status;
    using GridCellButtons;
    using GroupMemberDialogs;
    using AppShell;
    using Imaging;
    using Configuration;

    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    internal class UserListView : Control
    {

        #region "Variables"

        /// <summary>
        /// Owning main window. Its navigation presenter supplies rootOrgId and receives
        /// ReplaceUsers after state changes, and it is the owner of the enable and disable
        /// confirmation dialogs.
        /// </summary>
        internal MainWindow2 Contacts;

        /// <summary>
        /// Grid found by the name "holdingsummary" at the end of InitializeComponent, so the
        /// DataGrid's Name and this lookup must stay equal.
        /// </summary>
        DataGrid userGrid;

        /// <summary>
        /// Static, so one list is shared across instances. It is rebuilt from the grid selection by
        /// the show and delete actions and reset to empty on every RefreshPersonData. It stays null
        /// until one of those runs.
        /// </summary>
        public static List<CydebexUser> SelectedUsers;

        /// <summary>
        /// Users of the displayed page in row order, so grid selected index k maps to
        /// currentPageUsers[k]. When all users fit on one page it is the same list object as
        /// allUsers.
        /// </summary>
        List<CydebexUser> currentPageUsers;

        /// <summary>
        /// Full list being paged: either the whole session list or the search results. It is
        /// replaced on each LoadUsers.
        /// </summary>
        List<CydebexUser> allUsers;

        TextBlock pageNumberText;

        /// <summary>
        /// Reset to a new empty list whenever a page is built.
        /// </summary>
        List<int> checkedRows;

        /// <summary>
        /// Zero-based page shown. The label displays pageIndex + 1, and LoadUsers keeps the current
        /// value, so callers reset it first when needed.
        /// </summary>
        int pageIndex = 0;

        /// <summary>
        /// Zero-based index of the final page, 0 for an empty or one-page list. It is worked out
        /// again in both LoadUsers and RefreshPersonData.
        /// </summary>
        int lastPageIndex;

        /// <summary>
        /// These four widths are copied into the column definitions once, when InitializeComponent
        /// builds them. AdjustColumnWidths must change them before that point, or the change is
        /// never seen.
        /// </summary>
        int nameColumnWidth = 126;

        int idColumnWidth = 90;

        int phoneColumnWidth = 120;

        int organizationColumnWidth = 288;

        int departmentColumnWidth = 80;

        PlaceholderTextBox searchBox;

        /// <summary>
        /// Static flag that is true only while RefreshPersonData removes the grid's selected
        /// indices, and false at all other times.
        /// </summary>
        public static bool IsRefreshing;

        #endregion

        #region "Methods"

        /// <summary>
        /// Reads the option on each call, without caching. It decides whether the view-details menu
        /// item is visible, the column widths, and whether rows get organisation and position text.
        /// </summary>
        public bool IsOrgEnabled()
        {
            return AppConfiguration.Options.OrgEnabled;
        }

        /// <summary>
        /// Returns an empty string when the main window has no navigation presenter. Otherwise it
        /// returns that presenter's rootOrgId.
        /// </summary>
        string GetPresenterId()
        {
            if (Contacts.GetNavigationPresenter() == null)
            {
                return "";
            }
            return Contacts.GetNavigationPresenter().rootOrgId;
        }

        /// <summary>
        /// LoadUsers writes to userGrid, so it relies on InitializeComponent having found the grid
        /// before this point. Passing null loads the full session list, and pageIndex is still 0
        /// here, so the first page is shown.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            this.currentPageUsers = new List<CydebexUser>();
            this.CommandContext = this;
            LoadUsers(null);
        }

        /// <summary>
        /// Without organisation data, the two organisation columns get width 0 and their 368 pixels
        /// (288 + 80) go to the name, ID and phone columns at 121 each. For example, name becomes
        /// 126 + 121 = 247. Each call adds 121 again, so it must run only once, before the columns
        /// are created.
        /// </summary>
        void AdjustColumnWidths()
        {
            if (!IsOrgEnabled())
            {
                nameColumnWidth = nameColumnWidth + 121;
                idColumnWidth = idColumnWidth + 121;
                phoneColumnWidth = phoneColumnWidth + 121;
                organizationColumnWidth = 0;
                departmentColumnWidth = 0;
            }
        }

        /// <summary>
        /// Builds three areas: a 50-high toolbar, a grid in the upper row of a 676-high area, and a
        /// 150-high pager row. The "新建联系人" button opens the context menu at its own position. The
        /// menu's two items call ShowSelectedUsers and DeleteSelectedUsers. The grid's Items are
        /// bound two-way to PersonData. The pager buttons' Names ("firstPage", "last", "next",
        /// "lastPage") are the keys ImageButton_Click switches on. The grid, page label and search
        /// box carry PresenterFor = this, so FindPresenterByName can find them by Name at the end.
        /// </summary>
        protected override void InitializeComponent()
        {
            AdjustColumnWidths();
            FlatContextMenuA contextMenu = new FlatContextMenuA
            {
                UseWideLayout = true,
                FontFamily = "微软雅黑",
                FontStyle = FontStyles.Regular,
                Items = new UIElement[]{
                    new FlatMenuItemA { Visibility = ControlExtensions.ToVisibility(this.IsOrgEnabled()), CompactMode = true, Header = "查看资料" }.Tee(menuItem =>{menuItem.Commands.Add("Click", (sender, e) =>
                    {
                        ShowSelectedUsers();
                    });}),
                    new FlatMenuItemA { CompactMode = true, Header = "删除选中" }.Tee(menuItem =>{menuItem.Commands.Add("Click", (sender, e) =>
                    {
                        DeleteSelectedUsers();
                    });})
                }
            };
            this.Size = SizeField.Fill;
            this.Children.Add(new Grid
            {
                Size = SizeField.Fill,
                Background = Color.White,
                Children = {
					new Grid
					{
						Width = "100%",
						Height = 50,
						MarginTop = 0,
						Background = Color.White,
						Children = {
							new Button
							{
                                MarginTop=8,
                                MarginLeft=20,
                                Classes="ERoundButton",
								Width = 82,
                                Height = 34,
								Content = "刷新数据",
							}.Tee(b=>{b.Commands.Add("Click", "ExcelExports");}),
							new Button
							{
                                MarginTop=8,
                                MarginLeft=120,
                                Classes="ERoundButton",
								Width = 112,
                                Height = 34,
								Content = "新建联系人",
                                ContextMenu=contextMenu
							}.Tee(b=>{b.Commands.Add("Click", (sender, e) =>
                                {
                                    contextMenu.PlacementTarget = (UIElement)sender;
                                    contextMenu.IsOpen = true;
                                });}),
							new PlaceholderTextBox
							{
								Name = "ti",
								PresenterFor = this,
								TopOffset = 3,
								CornerRadius= "18",
								Classes= "ERoundTextBox",
                                BorderThickness=new Thickness(0, 0, 0, 0),
                                AcceptsReturn=false,
                                BorderType= BorderType.BorderThickness,
                                HScrollBarVisibility = ScrollBarVisibility.Hidden,
                                VScrollBarVisibility = ScrollBarVisibility.Hidden,
								Width = 140,
								Height = 28,
								FontSize=13,
								MarginRight = 20,
                                Placeholder="搜索用户名"
							}.Tee(b=>{b.Commands.Add("TextChanged", (sender, e) =>
                                {
                                    TextBoxTextChanged(sender, (CPFPropertyChangedEventArgs)e);
                                });})
						},
                        
					},
					new Grid
					{
                        Height = 676,
                        Width = "100%",
                        MarginBottom = 0,
						Background = Color.White,
						ColumnDefinitions =
						{
							new ColumnDefinition()
						},
						Children = {
							new Grid
							{
								Size = SizeField.Fill,
								Background = Color.White,
								Attacheds = {
									{ Grid.ColumnIndex, 0}
								},
								RowDefinitions =
								{
									new RowDefinition(),
									new RowDefinition(){Height = 150},
								},
								Children = {
									new DataGrid()
									{
										Name = "holdingsummary",
										PresenterFor = this,
                                        BorderThickness=new Thickness(1),
                                        BorderType= BorderType.BorderThickness,
                                        Size = SizeField.Fill,
                                        Background="#F5F5FF",
										Columns =
										{
											new DataGridTemplateColumn()
											{
												Tag="Friend",
												Binding=new DataGridBinding("checkbox_column_width"){BindingMode=BindingMode.OneWay},
												Width="checkbox_width",
												HeaderTemplate=typeof(SelectAllHeaderTemplate),
                                                CellTemplate=typeof(SelectionCellTemplate),
											},
                                            new DataGridTemplateColumn(){
                                                Header="ID",
                                                Binding=new DataGridBinding("user_column_width", BindingMode.OneWay),
                                                Width=(float)this.idColumnWidth,
                                                HeaderTemplate=typeof(ResizableColumnTemplate),
                                                CellTemplate=typeof(AccentCellTemplate),
                                            },
											new DataGridTemplateColumn()
											{
												Header="昵称",
                                                Binding=new DataGridBinding("user_column_title"){BindingMode=BindingMode.OneWay},
                                                Width=(float)this.nameColumnWidth,
                                                HeaderTemplate=typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate=typeof(StatusCellTemplate),
											},
											new DataGridTemplateColumn()
											{
												Header="所属机构",
                                                Width=(float)this.organizationColumnWidth,
                                                Binding=new DataGridBinding("user_column_organization"){BindingMode=BindingMode.OneWay},
                                                HeaderTemplate=typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate=typeof(StatusCellTemplate),
                                            },
											new DataGridTemplateColumn()
											{
												Header="所属部门",
                                                Width=(float)this.departmentColumnWidth,
                                                Binding=new DataGridBinding("user_column_department"){BindingMode=BindingMode.OneWay},
                                                HeaderTemplate=typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate=typeof(StatusCellTemplate),
											},
											new DataGridTemplateColumn()
											{
												Header="手机",
                                                Binding=new DataGridBinding("user_column_name"),
												Width=(float)this.phoneColumnWidth,
                                                HeaderTemplate=typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate=typeof(StatusCellTemplate),
											},
											new DataGridTemplateColumn()
											{
												Header="状态",
                                                Binding=new DataGridBinding("add_time"),
                                                Width=70,
                                                HeaderTemplate=typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate=typeof(StatusCellTemplate),
											},
											new DataGridTemplateColumn()
											{
												Header="添加时间",
                                                Binding=new DataGridBinding("checkbox_status"),
                                                Width=120,
                                                HeaderTemplate=typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate=typeof(StatusCellTemplate),
											},
											new DataGridTemplateColumn()
											{
												Header="操作",
                                                Binding=new DataGridBinding("checkbox_status"),
                                                Width=126,
                                                HeaderTemplate=typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate=typeof(GridButtonCellTemplate),
											}
                                        },
										Bindings=
										{
											{ nameof(DataGrid.Items), nameof(PersonData), this, BindingMode.TwoWay}
										},
										Attacheds = {
											{ Grid.RowIndex, 0}
										},
                                    },
									new WrapPanel
									{
										Width = "100%",
										Height = "100%",
										MarginTop = 30,
                                        MarginLeft=80,
										Children =
										{
                                            new Button
                                            {
                                                Name="firstPage",
                                                Classes="personArowBtn",
                                                Width=22,
                                                Height=22,
                                                MarginLeft=365,
                                                ToolTip="首页",
                                                Content = new Picture
                                                {
                                                    Stretch = Stretch.Fill,
                                                    Source = "images/first.png"
                                                }
                                            }.Tee(b=>{b.Commands.Add("Click", (sender, e) =>
                                            {
                                                ImageButton_Click(sender,(MouseEventArgs)e);
                                            });}),
											new Button
											{
												Name = "last",
												Classes = "personArowBtn",
												Width = 22,
												Height = 22,
												MarginLeft = 30,
												ToolTip = "上一页",
                                                Content = new Picture
                                                {
                                                    Stretch = Stretch.Fill,
                                                    Source = "images/left_arrow.png"
                                                }
											}.Tee(b=>{b.Commands.Add("Click", (sender, e) =>
                                            {
                                                ImageButton_Click(sender,(MouseEventArgs)e);
                                            });}),
											new TextBlock
											{
                                                Name="pageNumber",
												PresenterFor = this,
												Text = "当前第" + (this.pageIndex + 1).ToString() + "页",
												FontSize = 14,
												MarginLeft = 30,
                                                Foreground=Color.FromRgb(179,166,196)
											},
                                            new Button
                                            {
                                                Name="next",
                                                Classes="personArowBtn",
                                                Width=22,
                                                Height=22,
                                                MarginLeft=30,
                                                ToolTip="下一页",
                                                Content = new Picture
                                                {
                                                    Stretch = Stretch.Fill,
                                                    Source = "images/right_arrow.png"
                                                }
                                            }.Tee(b=>{b.Commands.Add("Click", (sender, e) =>
                                            {
                                                ImageButton_Click(sender,(MouseEventArgs)e);
                                            });}),
                                            new Button
                                            {
                                                Name="lastPage",
                                                Classes="personArowBtn",
                                                Width=22,
                                                Height=22,
                                                MarginLeft=30,
                                                ToolTip="尾页",
                                                Content = new Picture
                                                {
                                                    Stretch = Stretch.Fill,
                                                    Source = "images/last.png"
                                                }
                                            }.Tee(b=>{b.Commands.Add("Click", (sender, e) =>
                                            {
                                                ImageButton_Click(sender,(MouseEventArgs)e);
                                            });})
										},
										Attacheds = {
											{ Grid.RowIndex, 1}
										},
									},
								}
                            },
						}
					}
				}
            });

            this.userGrid = this.FindPresenterByName<DataGrid>("holdingsummary");
            this.pageNumberText = this.FindPresenterByName<TextBlock>("pageNumber");
            this.searchBox = this.FindPresenterByName<PlaceholderTextBox>("ti");
        }

        /// <summary>
        /// Stored under the key "PersonData". The grid binds its Items to it through nameof, so
        /// renaming the property also changes the binding path, and the string key must be renamed
        /// with it.
        /// </summary>
        System.Collections.IList PersonData
        {
            get { return this.GetValue<System.Collections.IList>("PersonData"); }
            set { this.SetValue(value, "PersonData"); }
        }

        /// <summary>
        /// A null argument takes the full list from the session. A list argument is copied item by
        /// item into a new allUsers, so later additions and replacements do not touch the caller's
        /// list. The page label is not updated here. TextBoxTextChanged calls SetPageNumber(true)
        /// first, which resets pageIndex to 0.
        /// </summary>
        internal void LoadUsers(List<CydebexUser> e)
        {
            this.allUsers = new List<CydebexUser>();
            if (e == null)
            {
                allUsers = LoginWindow.mainWin.GetSession().GetAllUsers();
            }
            else
            {
                foreach (var user in e)
                {
                    allUsers.Add(user);
                }
            }
            checkedRows = new List<int>();
            // Pages hold ten users. For example, 25 users give 25/10 = 2, so pages 0 to 2. With 20
            // users, 20/10 = 2 is reduced to 1 because the division is exact. With 0 to 9 users
            // the result is 0, and the Count < 10 guard keeps an empty list from giving -1.
            lastPageIndex = allUsers.Count / 10;
            if ((allUsers.Count % 10 == 0) && !(allUsers.Count < 10))
            {
                lastPageIndex--;
            }
            int temp = 0;
            // With 25 users on pageIndex 2, 25 - 20 = 5 is below 10, so temp is 5 and indices 20
            // to 24 are shown. Ten users or fewer are shown whole, with temp equal to the count.
            if (allUsers.Count > 10)
            {
                if ((allUsers.Count - pageIndex * 10) < 10)
                {
                    temp = allUsers.Count - pageIndex * 10;
                }
                else
                {
                    temp = 10;
                }
                currentPageUsers = new List<CydebexUser>();
                for (int i = pageIndex * 10; i < pageIndex * 10 + temp; i++)
                {
                    currentPageUsers.Add(allUsers[i]);
                }
            }
            else
            {
                temp = allUsers.Count;
                currentPageUsers = allUsers;
            }
            DataTable dt = BuildDataTable(temp);
            this.PersonData = dt.ToItems();
            // Clears the single selection before the new items are assigned, so no stale row stays
            // selected.
            this.userGrid.SelectedIndex = -1;
            this.userGrid.Items = this.PersonData;
        }

        /// <summary>
        /// Picks the action by the clicked button's Name. The button named "last" is the
        /// previous-page button. Moving beyond either end shows a message and leaves pageIndex
        /// unchanged. A name matching no case does nothing.
        /// </summary>
        void ImageButton_Click(object sender, MouseEventArgs e)
        {
            var pl = (Button)sender;
            var name = pl.Name;
            switch (name)
            {
                case "firstPage":
                    {
                        if (pageIndex == 0)
                        {
                            UiResources.ShowMessage("已经是第一页了", "提示");
                            return;
                        }
                        else
                        {
                            pageIndex = 0;
                            RefreshPersonData();
                        }
                    }
                    break;
                case "last":
                    {
                        if (pageIndex == 0)
                        {
                            UiResources.ShowMessage("已经是第一页了", "提示");
                            return;
                        }
                        if (pageIndex > 0)
                        {
                            this.pageIndex--;
                            RefreshPersonData();
                        }
                    }
                    break;
                case "next":
                    {
                        if (pageIndex == lastPageIndex)
                        {
                            UiResources.ShowMessage("已经是最后一页了", "提示");
                            return;
                        }
                        if (pageIndex < lastPageIndex)
                        {
                            this.pageIndex++;
                            RefreshPersonData();
                        }
                    }
                    break;
                case "lastPage":
                    {
                        if (pageIndex == lastPageIndex)
                        {
                            UiResources.ShowMessage("已经是最后一页了", "提示");
                            return;
                        }
                        this.pageIndex = lastPageIndex;
                        RefreshPersonData();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Replaces each listed user with fresh data from the session at the same index, so the
        /// user stays on the same page and row. Each ID must already be in allUsers. Otherwise
        /// IndexOf returns -1, RemoveAt throws, and the catch shows the message without refreshing.
        /// An empty list just refreshes the page.
        /// </summary>
        internal void ReloadUsersByIds(List<string> e)
        {
            try
            {
                foreach (string uuid in e)
                {
                    CydebexUser newobj = (CydebexUser)Client2.AppServices.GetChatContext().Session().GetUserInfo(uuid);
                    CydebexUser oldobj = this.allUsers.Find(r => r.ID == uuid);
                    if (this.allUsers.Count > 0)
                    {
                        int index = allUsers.IndexOf(oldobj);
                        this.allUsers.RemoveAt(index);
                        this.allUsers.Insert(index, newobj);
                    }
                }
                RefreshPersonData();
            }
            catch (Exception ex)
            {
                UiResources.ShowMessage("错误：" + ex.Message, "提示");
            }
        }

        /// <summary>
        /// A found user is appended, so it lands on the last page. RefreshPersonData then
        /// recomputes lastPageIndex to include it. A null lookup adds nothing but still refreshes.
        /// </summary>
        internal void AddUserById(string e)
        {
            try
            {
                CydebexUser newobj = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(e);
                if (newobj != null)
                {
                    this.allUsers.Add(newobj);
                }
                RefreshPersonData();
            }
            catch (Exception ex)
            {
                UiResources.ShowMessage("错误：" + ex.Message, "提示");
            }
        }

        /// <summary>
        /// Rebuilds the current page without changing pageIndex, and sets the current user
        /// profile's showHintsCheck toggle to unchecked first.
        /// </summary>
        void RefreshPersonData()
        {
            ((ToggleButton)LoginWindow.mainWin.GetCurrentUserProfile().showHintsCheck).IsChecked = false;
            // Selections are tied to the previous page's rows, so they are dropped whenever the
            // page content changes. lastPageIndex is computed again, as in LoadUsers, because a
            // user may have been added since.
            SelectedUsers = new List<CydebexUser>();
            lastPageIndex = allUsers.Count / 10;
            if ((allUsers.Count % 10 == 0) && !(allUsers.Count < 10))
            {
                lastPageIndex--;
            }
            checkedRows = new List<int>();
            // Passing false keeps pageIndex and only redraws the label.
            SetPageNumber(false);
            var temp = userGrid.SelectedIndexs;
            int pageShowNum = 0;
            List<CydebexUser> pageUsers = new List<CydebexUser>();
            if (allUsers.Count > 10)
            {
                if ((allUsers.Count - pageIndex * 10) < 10)
                {
                    pageShowNum = allUsers.Count - pageIndex * 10;
                }
                else
                {
                    pageShowNum = 10;
                }
                for (int i = pageIndex * 10; i < pageIndex * 10 + pageShowNum; i++)
                {
                    pageUsers.Add(allUsers[i]);
                }
            }
            else
            {
                pageShowNum = allUsers.Count;
                pageUsers = allUsers;
            }
            currentPageUsers = pageUsers;
            DataTable dt = BuildDataTable(pageShowNum);
            this.PersonData = dt.ToItems();
            // Removes indices 0 to 9, which covers every row a ten-row page can have, and raises
            // IsRefreshing only for that loop.
            IsRefreshing = true;
            for (int i = 0; i < 10; i++)
            {
                userGrid.SelectedIndexs.Remove(i);
            }
            IsRefreshing = false;
        }

        /// <summary>
        /// A search always restarts at the first page. The label shows pageIndex + 1, so pageIndex
        /// 2 reads as page 3. Invalidate makes the changed text redraw.
        /// </summary>
        void SetPageNumber(bool isSearch)
        {
            if (isSearch)
            {
                pageIndex = 0;
            }
            pageNumberText.Text = "当前第" + (this.pageIndex + 1).ToString() + "页";
            pageNumberText.Invalidate();
        }

        /// <summary>
        /// Builds rows for allUsers[pageIndex*10] up to temp entries, with nine columns "datagrid1"
        /// to "datagrid9". Cells 0 and 1 hold the ID. Cell 2 holds the name. Cells 3 and 4 hold the
        /// organisation and position, filled only with organisation data enabled. Cell 5 holds the
        /// phone, cell 6 the state text, and cell 7 the creation date as yyyy-MM-dd.
        /// </summary>
        DataTable BuildDataTable(int temp)
        {
            DataTable dt = new DataTable();
            for (int i = 0; i < 9; i++)
            {
                dt.Columns.Add("datagrid" + (i + 1).ToString());
            }
            for (int i = pageIndex * 10; i < pageIndex * 10 + temp; i++)
            {
                CydebexUser cydebexUser = allUsers[i];
                Contacts.MemberItem item = new Contacts.MemberItem(cydebexUser);
                string isUserState = string.Empty;
                DataRow dr = dt.NewRow();
                for (int j = 0; j < 9; j++)
                {
                    if (j == 1)
                    {
                        dr[1] = item.ID;
                    }
                    else if (j == 2)
                    {
                        dr[2] = item.Name;
                    }
                    else if (j == 3)
                    {
                        if (this.IsOrgEnabled())
                        {
                            dr[3] = item.FetchOrgFullName();
                        }
                    }
                    else if (j == 4)
                    {
                        if (this.IsOrgEnabled())
                        {
                            dr[4] = item.Position;
                        }
                    }
                    else if (j == 5)
                    {
                        dr[5] = item.Phone;
                    }
                    else if (j == 6)
                    {
                        // Compares the enum member's name as text, so a member named otherwise
                        // falls into the else branch.
                        if (item.UserState.ToString() == "OffLine")
                        {
                            dr[6] = "未启用";
                            isUserState = "未启用";
                        }
                        else
                        {
                            dr[6] = "启用";
                            isUserState = "notHaveLiuuser";
                        }
                    }
                    else if (j == 7)
                    {
                        dr[j] = item.CreateTime.ToString("yyyy-MM-dd");
                    }
                    else if (j == 8)
                    {
                        // Written as marker|ID. For an offline user "u7" this is "未启用|u7".
                        // OnActionButtonClickAsync splits button tags on '|' and compares part 0
                        // with this same "未启用" text.
                        dr[j] = isUserState + "|" + item.ID;
                    }
                    else
                    {
                        dr[j] = item.ID;
                    }
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }

        void AddPerson_Click()
        {
            // Passes this view to the registration window and waits for the modal dialog to close.
            RegisterWindow registerWindow = new RegisterWindow(this);
            registerWindow.ShowDialog();
        }

        /// <summary>
        /// Sends the same sender and arguments to ShowUserDetail through DelegateRunner.RunAction2.
        /// </summary>
        internal void OnDetailClick(object e, MouseEventArgs g)
        {
            DelegateRunner.RunAction2(
                new Action<object, MouseEventArgs>(ShowUserDetail),e,g
                );
        }

        internal void ShowUserDetail(object e, MouseEventArgs g)
        {
            // The sender must be a Button whose Tag contains '|'. A tag without '|' splits into
            // one part, and t[1] then throws.
            Button s = (Button)e;
            string[] t = SplitTag(s.Tag.ToString());
            string u = t[1];
            CydebexUser userData = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(u);
            UserProfileWindow uw = new UserProfileWindow(userData, this);
            uw.ShowDialog();
        }

        string[] SplitTag(string e)
        {
            // Splits on the string "|" and keeps empty parts. For example, "|u7" gives "" and
            // "u7", so the ID stays at index 1.
            string[] g = e.Split(new string[] { "|" }, StringSplitOptions.None);
            return g;
        }

        /// <summary>
        /// Reacts only to Text changes after initialisation. SetPageNumber(true) runs first, so
        /// LoadUsers slices from page 0.
        /// </summary>
        void TextBoxTextChanged(object e, CPFPropertyChangedEventArgs g)
        {
            if (this.IsInitialized && g.PropertyName == "Text")
            {
                SetPageNumber(true);
                string score = this.searchBox.Text.Trim();
                if (!string.IsNullOrEmpty(score))
                {
                    List<CydebexUser> onlineUserList = LoginWindow.mainWin.GetSession().SearchUsers(score);
                    this.LoadUsers(onlineUserList);
                }
                else
                {
                    // Reached only when the trimmed text is empty. An empty box reloads the full
                    // list. Text made only of spaces, such as "  " of length 2, loads an empty
                    // list, so the grid shows no rows.
                    if(searchBox.Text.Length < 1)
                    {
                        this.LoadUsers(null);
                    }
                    else
                    {
                        this.LoadUsers(new List<CydebexUser>());
                    }
                }
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Its exceptions are handled by the catch
        /// below, and the finally puts the cursor back on every path, early return included.
        /// </summary>
        async void DeleteSelectedUsers()
        {
            try
            {
                this.Cursor = Cursors.Wait;
                SelectedUsers = new List<CydebexUser>();
                var temp = this.userGrid.SelectedIndexs;
                // Maps page-relative selected indices to users and skips duplicates, so one user
                // selected twice is handled once.
                for (int i = 0; i < temp.Count; i++)
                {
                    CydebexUser p = this.currentPageUsers[temp[i]];
                    if (!SelectedUsers.Contains(p))
                    {
                        SelectedUsers.Add(p);
                    }
                }

                if (!(SelectedUsers.Count > 0))
                {
                    UiResources.ShowMessage("请先选择数据", "提示");
                    return;
                }
                List<string> deletedIds = new List<string>();
                for (int i = 0; i < SelectedUsers.Count; i++)
                {
                    // A user already in IsHidden is reported and skipped. When that user is the
                    // last one in the list, the views are refreshed here, because the task branch
                    // never runs for it.
                    if (SelectedUsers[i].UserState == UserState.IsHidden)
                    {
                        UiResources.ShowMessage(SelectedUsers[i].ID + "未禁用，无法删除", "提示");
                        if (i == SelectedUsers.Count - 1)
                        {
                            this.Contacts.GetNavigationPresenter().ReplaceUsers(deletedIds);
                            this.ReloadUsersByIds(deletedIds);
                        }
                        continue;
                    }
                    // Each deletion is awaited before the next starts, so deletedIds grows in
                    // selection order. The refresh, queued by the last item, sees all earlier IDs.
                    await Task.Run(() =>
                    {
                        string id = SelectedUsers[i].ID;
                        bool last = i == SelectedUsers.Count - 1;
                        Client2.AppServices.GetChatContext().Session().ChangeUserState(id, UserState.IsHidden);
                        deletedIds.Add(id);
                        // The views are updated on the UI thread, with this user's own ID and
                        // place, since i moves on.
                        DelegateRunner.RunAction(() =>
                        {
                            UiResources.ShowMessage(id + "已被删除", "提示");
                            if (last)
                            {
                                this.Contacts.GetNavigationPresenter().ReplaceUsers(deletedIds);
                                this.ReloadUsersByIds(deletedIds);
                            }
                        });
                    }).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "很抱歉,删除人员联系人列表数据时出错", ErrorLevel.Standard);
                UiResources.ShowMessage(ex.Message, "提示");
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Collects the selection the same way as DeleteSelectedUsers. With at least one user, it
        /// opens the batch window modally with that list.
        /// </summary>
        void ShowSelectedUsers()
        {
            try
            {
                this.Cursor = Cursors.Wait;
                SelectedUsers = new List<CydebexUser>();
                var temp = this.userGrid.SelectedIndexs;
                for (int i = 0; i < temp.Count; i++)
                {
                    CydebexUser p = this.currentPageUsers[temp[i]];
                    if (!SelectedUsers.Contains(p))
                    {
                        SelectedUsers.Add(p);
                    }
                }

                if (!(SelectedUsers.Count > 0))
                {
                    UiResources.ShowMessage("请先选择数据", "提示");
                    return;
                }
                BatchUserConfirmWindow onlineUserInfoWindow = new BatchUserConfirmWindow(SelectedUsers);
                onlineUserInfoWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "很抱歉,查看联系人时出错", ErrorLevel.Standard);
                UiResources.ShowMessage(ex.Message, "提示");
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// The clicked button's tag gives the user's ID in part 1 and its state marker in part 0.
        /// Only a Yes answer to the confirmation changes anything.
        /// </summary>
        internal async Task OnActionButtonClickAsync(object sender, MouseEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                Button button = (Button)sender;
                string[] parts = SplitTag(button.Tag.ToString());
                string userId = parts[1];
                // "未启用" is the marker BuildDataTable writes for offline users, so those users are
                // offered activation.
                if (parts[0] == "未启用")
                {
                    ConfirmResult result = await Dialogs3.Notifier.ConfirmAsync(this.Contacts, "确定启用用户" + userId + "吗？").ConfigureAwait(true);
                    if (result == ConfirmResult.Yes)
                    {
                        await Task.Run(() =>
                        {
                            Client2.AppServices.GetChatContext().Session().ChangeUserState(userId, UserState.Activated);
                            // The views are updated on the UI thread.
                            DelegateRunner.RunAction(() =>
                            {
                                UiResources.ShowMessage(userId + "已启用", "提示");
                                List<string> ids = new List<string>();
                                ids.Add(userId);
                                this.ReloadUsersByIds(ids);
                                this.Contacts.GetNavigationPresenter().ReplaceUsers(ids);
                            });
                        }).ConfigureAwait(true);
                    }
                }
                else
                {
                    // Any other marker, including "notHaveLiuuser", takes this branch and offers
                    // to set the user Inactive.
                    ConfirmResult result = await Dialogs3.Notifier.ConfirmAsync(this.Contacts, "确定禁用用户" + userId + "吗？").ConfigureAwait(true);
                    if (result == ConfirmResult.Yes)
                    {
                        await Task.Run(() =>
                        {
                            Client2.AppServices.GetChatContext().Session().ChangeUserState(userId, UserState.Inactive);
                            // The views are refreshed here, as in the enable branch, with the
                            // changed user's ID.
                            DelegateRunner.RunAction(() =>
                            {
                                UiResources.ShowMessage(userId + "已禁用", "提示");
                                List<string> ids = new List<string>();
                                ids.Add(userId);
                                this.ReloadUsersByIds(ids);
                                this.Contacts.GetNavigationPresenter().ReplaceUsers(ids);
                            });
                        }).ConfigureAwait(true);
                    }
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "很抱歉,修改用户状态时出错", ErrorLevel.Standard);
                UiResources.ShowMessage(ex.Message, "提示");
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion
    }
}
