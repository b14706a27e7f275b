/*
 * Shows the chat groups in a data grid, ten rows per page, with a search box, a refresh button,
 * per-row detail, edit and delete actions, and a batch delete. LoadGroups fills allGroups, either
 * from the session or by reloading each group of a given list by ID. It then clamps currentPage,
 * slices the page into pageGroups and turns it into a DataTable through BuildPageTable; that table
 * becomes GroupData, the grid's bound items. Page buttons go through OnPageButtonClick to
 * ChangePage. ChangePage first adds the grid's checked rows to the static SelectedGroups, then
 * rebuilds the page and re-checks rows whose groups are in that list, so checks survive paging.
 * currentPage, lastPage and pageGroups are shared by all these steps, and pageGroups must still
 * hold the shown page whenever grid row indexes are read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CPF;
using CPF.Controls;
using CPF.Shapes;
using CPF.Drawing;
using CPF.Animation;
using CPF.Design;
using CPF.Input;
using Controls;
using System.Data;
using EvteMex;
using Dialogs3;
using Login;
using Assets;
using DialogResults;
using Utilities;
using Client2;
using AppShell;
using Imaging;
using Resources;
using App.Grid.Header;
using App.Grid.Status;
using Ui.GridCells.Selection;
using HeaderColumnTemplates;
using ActionCellTemplates;

namespace GroupViews
{
    /// <summary>
    /// A full-size control whose layout is built in code. A 50-high toolbar holds the refresh and
    /// export buttons and the search box. Below it, a wrapping panel holds the 440-high group grid
    /// and a pager row: first page, last page, the page label, then previous and next.
    /// </summary>
    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet3.css")]
    internal class GroupListView : Control
    {
        /// <summary>
        /// Static, so every instance shares one set of checked groups across pages; a new instance
        /// resets it in OnInitialized.
        /// </summary>
        public static List<CydebexGroup> SelectedGroups;

        /// <summary>
        /// Raised only while ChangePage removes rows 0–9 from the grid's selection, so code that
        /// checks it can tell those removals from user clicks.
        /// </summary>
        public static bool suppressSelectionEvents;

        /// <summary>
        /// Groups of the page now shown, in grid row order; grid selection indexes are resolved
        /// against this list.
        /// </summary>
        List<CydebexGroup> pageGroups;
        /// <summary>
        /// Every group currently listed, either all of the session's groups or the search result.
        /// </summary>
        List<CydebexGroup> allGroups;
        /// <summary>
        /// Row positions, within the current page, of groups found in SelectedGroups;
        /// BuildPageTable fills it.
        /// </summary>
        List<int> selectedRowIndexes;

        /// <summary>
        /// Used as the owner window of the delete confirmation in LeaveGroupAsync.
        /// </summary>
        MainWindow2 hostWindow;

        public void SetHostWindow(MainWindow2 e)
        {
            hostWindow = e;
        }

        /// <summary>
        /// 在初始化页面元素时，尽可能的在OnInitialized事件中对控件的
        /// 初始值进行修改，而不是在InitializeComponent中修改
        /// </summary>
        protected override void OnInitialized()
        {
            // Static SelectedGroups is replaced here, so creating the view drops any checks left
            // from an earlier one.
            base.OnInitialized();
            SelectedGroups = new List<CydebexGroup>();
            pageGroups = new List<CydebexGroup>();
            // The buttons name their Click commands as strings; this makes them resolve against
            // methods of this control.
            this.CommandContext = this;
        }

        /// <summary>
        /// 使用XAML设计器手动编写上述代码时必须执行的方法
        /// </summary>
        protected override void InitializeComponent()
        {
            this.Size = SizeField.Fill;

            this.Children.Add(new Grid
            {
                Size = SizeField.Fill,
                Background = Color.White,
                Children =                        {
                           new Grid
                           {
                               Width=StringDecryptor.GetStringAt(3154),
                               Height=50,
                               MarginTop=0,
                               Background=Color.White,
                               Children=
                               {
                                    new Button
                                    {
                                        MarginTop=8,
                                        MarginLeft=20,
                                        Classes="l4-small blue",
                                        Width=99,
                                        Height=34,
                                        Content="刷新列表",
                                        Commands={{"Click","RefreshListButtonClick"}}
                                    },

                                    new Button
                                    {
                                        MarginTop=8,
                                        MarginLeft=140,
                                        Classes="l4-small blue",
                                        Width=99,
                                        Height=34,
                                        Content="导出数据表",
                                        Visibility=ControlExtensions.ToVisibility(AppServices.IgnoreFriendship),
                                        Commands={{"Click","CTWYy54iVyD"}}
                                    },

                                     new PlaceholderTextBox
                                     {
                                        Name="pq5Yy7iN7f2",
                                        TopOffset=3,
                                        PresenterFor=this,
                                        CornerRadius="3",
                                        Classes="w4",
                                        AcceptsReturn=false,
                                        BorderThickness=new Thickness(1),
                                        BorderType=BorderType.BorderStroke,
                                        Width=140,
                                        Height=28,
                                        FontSize=13,
                                        MarginRight=20,
                                        Placeholder="请输入群组名称/正则表达式查询",
                                        Commands={{"TextChanged",SearchBoxTextChanged}},
                                     },
                               }
                           },
                              new WrapPanel
                              {
                                  Height=676,
                                  Width=StringDecryptor.GetStringAt(3154),
                                  MarginBottom=0,
                                  Background=Color.White,
                                  Children=
                                  {
                                        new DataGrid
                                        {
                                            Name="wCMYyJgK6d1",
                                            PresenterFor=this,
                                            BorderThickness=new Thickness(1),
                                            BorderType=BorderType.BorderStroke,
                                            Width=StringDecryptor.GetStringAt(3154),
                                            Height=440,
                                            Background="#ede9f3",
                                            Columns={
                                                new DataGridTemplateColumn
                                                {
                                                    Tag="Group",
                                                Binding=new DataGridBinding("头像")
                                                            {
                                                                BindingMode=BindingMode.OneWay
                                                            },
                                                    Width=100,
                                                    HeaderTemplate=typeof(SelectAllHeaderTemplate),
                                                    CellTemplate=typeof(SelectionCellTemplate),
                                                } ,
                                                 new DataGridTemplateColumn
                                                {
                                                    Header="群名",
                                                Binding=new DataGridBinding("群名") {
                                                            BindingMode=BindingMode.OneWay
                                                        },
                                                    Width=100,
                                                    HeaderTemplate=typeof(HeaderColumnTemplate),
                                                    CellTemplate=typeof(StatusCellTemplate),
                                                } ,

                                                 new DataGridTemplateColumn
                                                {
                                                    Header="公告",
                                                Binding=new DataGridBinding("公告") {
                                                            BindingMode=BindingMode.OneWay
                                                        },
                                                    Width=100,
                                                    HeaderTemplate=typeof(HeaderColumnTemplate),
                                                    CellTemplate=typeof(StatusCellTemplate),
                                                } ,

                                                  new DataGridTemplateColumn
                                                {
                                                    Header="状态",
                                                Binding=new DataGridBinding("状态"),
                                                    Width=100,
                                                    HeaderTemplate=typeof(HeaderColumnTemplate),
                                                    CellTemplate=typeof(StatusCellTemplate),
                                                } ,
                                                  new DataGridTemplateColumn
                                                {
                                                    Header="群主",
                                                Binding=new DataGridBinding("群主") ,
                                                    Width=160,
                                                    HeaderTemplate=typeof(HeaderColumnTemplate),
                                                    CellTemplate=typeof(StatusCellTemplate),
                                                },
                                                 new DataGridTemplateColumn
                                                {
                                                    Header="创建时间",
                                                Binding=new DataGridBinding("创建时间") ,
                                                    Width=146,
                                                    HeaderTemplate=typeof(HeaderColumnTemplate),
                                                    CellTemplate=typeof(ActionCellTemplate),
                                                 },
                                            },
                                            Bindings={{"ItemsSource","GroupData",this,BindingMode.TwoWay}}
                                        },
                                         new WrapPanel
                                         {
                                                Width=   StringDecryptor.GetStringAt(3154),
                                                Height=   StringDecryptor.GetStringAt(3154),
                                                MarginTop=30,
                                                MarginLeft=80,
                                                Children=
                                                {

                                                    new Button
                                                    {
                                                        Name ="up",
                                                        Classes="inlineblock transparentbg",
                                                        Width=22,
                                                        Height=22,
                                                        MarginLeft=365,
                                                        ToolTip="首页",
                                                        Content=new Picture
                                                        {
                                                            Stretch=Stretch.Fill,
                                                            Source="res://EvteMex.Flat.Linux/toleft.png"
                                                        },
                                                       Commands={{"MouseLeftButtonUp",FirstPageButtonUp}},
                                                    },
                                                      new Button
                                                    {
                                                        Name="down",
                                                        Classes="inlineblock transparentbg",
                                                        Width=22,
                                                        Height=22,
                                                        MarginLeft=30,
                                                        ToolTip="末页",
                                                        Content=new Picture
                                                        {
                                                            Stretch=Stretch.Fill,
                                                            Source="res://EvteMex.Flat.Linux/toright.png"
                                                        },
                                                       Commands={{"MouseLeftButtonUp",JfCYyeL0rpn}},
                                                    },
                                                     new TextBlock
                                                    {
                                                        Name="HrAYyPGKgj8",
                                                        PresenterFor=this,
                                                        Text="总计"+(currentPage+1)+"页",
                                                        FontSize=14,
                                                        MarginLeft=30,
                                                        Foreground=Color.FromRgb(179,166,196),
                                                    },
                                                      new Button
                                                    {
                                                        Name="previous_page",
                                                        Classes="inlineblock transparentbg",
                                                        Width=22,
                                                        Height=22,
                                                        MarginLeft=30,
                                                        ToolTip="上一页",
                                                        Content=new Picture
                                                        {
                                                            Stretch=Stretch.Fill,
                                                            Source="res://EvteMex.Flat.Linux/left_arrow_basic_app_icon_124368.png"
                                                        },
                                                        Commands={{"MouseLeftButtonUp",PreviousPageButtonUp}},
                                                    },

                                                      new Button
                                                    {
                                                        Name="next_page",
                                                        Classes="inlineblock transparentbg",
                                                        Width=22,
                                                        Height=22,
                                                        MarginLeft=30,
                                                        ToolTip="下一页",
                                                        Content=new Picture
                                                        {
                                                            Stretch=Stretch.Fill,
                                                            Source="res://EvteMex.Flat.Linux/right_arrow_basic_app_icon_124372.png"
                                                        },
                                                        Commands={{"MouseLeftButtonUp",CTWYy54iVyD}},
                                                    },
                                                },
                                                Attacheds={{ Grid.RowIndex,1}},
                                         }
                                  }
                              }
                       }
            });
            groupGrid = FindPresenterByName<DataGrid>("wCMYyJgK6d1");
            pageLabel = FindPresenterByName<TextBlock>("HrAYyPGKgj8");
            searchBox = FindPresenterByName<PlaceholderTextBox>("pq5Yy7iN7f2");
        }

        /// <summary>
        /// 公共刷新数据绑定
        /// </summary>
        /// <param name="e"></param>
        internal void LoadGroups(List<CydebexGroup> e)
        {
            // A fresh list each call, so ReplaceGroups and paging never edit a list the session
            // returned.
            allGroups = new List<CydebexGroup>();
            if (e == null)
            {
                // Null means no filter: take all groups from the session.
                allGroups = Login.LoginWindow.mainWin.GetSession().GetAllGroups();
            }
            else
            {
                // A given list, such as a search result, is reloaded group by group through its
                // ID.
                foreach (var method in e)
                {
                    allGroups.Add(Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(method.ID, false));
                }
            }
            selectedRowIndexes = new List<int>();
            // lastPage is a 0-based index. For example, 25 groups give 25/10 = 2, and 30 groups
            // give 3, then 2 after the decrement below. Both 0 and 10 groups give 0.
            lastPage = allGroups.Count / 10;
            if (allGroups.Count % 10 == 0 && allGroups.Count >= 10)
                lastPage--;
            // A shorter list than before keeps the page within it.
            if (currentPage > lastPage)
                currentPage = lastPage;
            // With more than 10 groups, the page gets min(10, count − currentPage×10) rows; e.g.
            // 25 groups on page 2 give 5 rows. With 10 or fewer, pageGroups is allGroups itself.
            int rowCount = 0;
            if (allGroups.Count > 10)
            {
                if ((allGroups.Count - currentPage * 10) < 10)
                {
                    rowCount = allGroups.Count - currentPage * 10;
                }
                else
                    rowCount = 10;
                pageGroups = new List<CydebexGroup>();
                for (int i = currentPage * 10; i < currentPage * 10 + rowCount; i++)
                {
                    pageGroups.Add(allGroups[i]);
                }
            }
            else
            {
                rowCount = allGroups.Count;
                pageGroups = allGroups;
            }

            DataTable table = BuildPageTable(rowCount);
            GroupData = table.ToItems();
            // Clears the grid's selection, then sets its items directly as well as through the
            // GroupData binding.
            groupGrid.SelectedIndex = -1;
            groupGrid.Items = GroupData;
        }


        #region 点击事件
        /// <summary>
        /// 页数箭头点击激活
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPageButtonClick(object sender, MouseEventArgs e)
        {
            // The pager buttons are told apart by Name: "up" is the first page, "down" the last,
            // and "previous_page" and "next_page" step by one. Any other name does nothing.
            var item = (Button)sender;
            switch (item.Name)
            {
                case "up":
                    // At a bound, only a message is shown and ChangePage is not called, so checks
                    // on the current page are not collected.
                    if (currentPage == 0)
                    {
                        UiResources.ShowMessage("当前页码已经是首页", "提示");
                        return;
                    }
                    currentPage = 0;
                    ChangePage();
                    break;
                case "previous_page":
                    if (currentPage == 0)
                    {
                        UiResources.ShowMessage("当前页码已经是首页", "提示");
                        return;
                    }
                    if (currentPage > 0)
                    {
                        currentPage--;
                        ChangePage();
                    }
                    break;
                case "next_page":
                    if (currentPage == lastPage)
                    {
                        UiResources.ShowMessage("当前页码已经是末页", "提示");
                        return;
                    }
                    if (currentPage < lastPage)
                    {
                        currentPage++;
                        ChangePage();
                    }
                    break;
                case "down":
                    if (currentPage == lastPage)
                    {
                        UiResources.ShowMessage("当前页码已经是末页", "提示");
                        return;
                    }
                    currentPage = lastPage;
                    ChangePage();
                    break;
            }
        }

        /// <summary>
        /// 换页
        /// </summary>
        private void ChangePage()
        {
            Login.LoginWindow.mainWin.GetCurrentUserProfile().autoSaveCheck.IsChecked = false;//取消全选
            // SelectedGroups keeps the groups chosen on other pages and takes the grid's selected
            // rows. This runs while pageGroups still holds the old page, so those indexes are
            // resolved against the rows the user was looking at.
            selectedRowIndexes = new List<int>();
            RefreshPageLabel();
            // groupGrid.SelectedIndexs still refers to rows of the old page here, which is why
            // pageGroups is replaced only further down.
            for (int i = 0; i < groupGrid.SelectedIndexs.Count; i++)
            {
                var group = pageGroups[groupGrid.SelectedIndexs[i]];
                if (!SelectedGroups.Contains(group))
                {
                    SelectedGroups.Add(group);
                }
            }
            int rowCount = 0;
            List<CydebexGroup> pageList = new List<CydebexGroup>();
            // Same slicing as in LoadGroups, but into a new list, so the pageGroups read above is
            // untouched until the assignment.
            if (allGroups.Count > 10)
            {
                if ((allGroups.Count - currentPage * 10) < 10)
                {
                    rowCount = allGroups.Count - currentPage * 10;
                }
                else
                    rowCount = 10;
                for (int i = currentPage * 10; i < currentPage * 10 + rowCount; i++)
                {
                    pageList.Add(allGroups[i]);
                }
            }
            else
            {
                rowCount = allGroups.Count;
                pageList = allGroups;
            }
            pageGroups = pageList;
            DataTable table = BuildPageTable(rowCount);
            GroupData = table.ToItems();
            GroupListView.suppressSelectionEvents = true;
            // Rows 0–9 cover every row a page can have, so this empties the grid's selection.
            for (int i = 0; i <= 9; i++)
            {
                groupGrid.SelectedIndexs.Remove(i);
            }
            GroupListView.suppressSelectionEvents = false;
            // selectedRowIndexes was filled by BuildPageTable while the new page was built; these
            // rows are checked again.
            if (selectedRowIndexes.Count > 0)
            {
                foreach (var i in selectedRowIndexes)
                {
                    groupGrid.SelectedIndexs.Add(i);
                }
            }
        }

        /// <summary>
        /// 添加群组
        /// </summary>
        private void AddGroup()
        {
            // The create-group window is made once and kept on the main window; later calls show
            // the same instance.
            if (Login.LoginWindow.mainWin.GetGroupCreator() == null)
            {
                var f = new EvteMex.Flat.Linux.Views.CreateGroup();
                f.initialMemberId = Client2.AppServices.GetRapidPassiveEngine().CurrentUserID;
                f.createdCallback = this;
                f.IsSelectAll = true;
                f.ShowCreatedNotice = true;
                Login.LoginWindow.mainWin.SetGroupCreator(f);
            }
            Login.LoginWindow.mainWin.GetGroupCreator().ShowDialog();
            // Reloads everything from the session after the dialog closes, whether or not a group
            // was created.
            LoadGroups(null);
        }

        /// <summary>
        /// 批量删除群组
        /// </summary>
        /// <returns></returns>
        private async Task DelGroupsAsync()
        {
            try
            {
                Cursor = Cursors.Wait;
                var a = groupGrid.SelectedIndexs;
                // Checks on the current page are added first, so the batch covers those and the
                // ones kept from other pages.
                foreach (var item in a)
                {
                    if (!SelectedGroups.Contains(pageGroups[item]))
                    {
                        SelectedGroups.Add(pageGroups[item]);
                    }
                }
                // Returning here still runs the finally block, which resets the cursor.
                if (SelectedGroups.Count <= 0)
                {
                    UiResources.ShowMessage("请至少勾选一个消除项", "提示");
                    return;
                }
                // Each delete runs on a worker and is awaited before i advances, so the lambda
                // always reads the current i; deletes happen one at a time, in list order.
                for (int i = 0; i < SelectedGroups.Count; i++)
                {
                    await Task.Run(() =>
                    {
                        Client2.AppServices.GetChatContext().Session().DeleteGroup(SelectedGroups[i].ID);
                        // The success message is shown once, with the last delete. If any delete
                        // throws, the catch logs it and SelectedGroups is kept.
                        if (i == SelectedGroups.Count - 1)
                        {
                            UiResources.ShowMessage("成功消除了所有选中的群组", "提示");
                        }
                    }).ConfigureAwait(true);
                }
                // The list is reloaded from the session after all deletes are done, with nothing
                // selected.
                SelectedGroups = new List<CydebexGroup>();
                LoadGroups(null);
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "批量删除群组", ESBasic.Loggers.ErrorLevel.High);
                Notifier.ShowMessage("删除失败！");
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }


        /// <summary>
        /// 删除群组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal async Task LeaveGroupAsync(object sender, MouseEventArgs e)
        {
            try
            {
                Cursor = Cursors.Wait;
                var c = (Button)sender;
                // The row's button carries the group ID in Tag; the group is loaded to get its
                // name for the prompts.
                string id = c.Tag.ToString();
                var group = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(id, false);
                var value = await Notifier.ConfirmAsync(hostWindow, string.Format("此操作不可逆，确认删除群组{0}吗?", group.Name));
                // Any answer other than Yes leaves the group and the list as they are.
                if (value == ConfirmResult.Yes)
                {
                    AppServices.GetChatContext().Session().DeleteGroup(group.ID);
                    LoadGroups(null);
                    UiResources.ShowMessage(string.Format("成功删除群组{0}！", group.Name), "提示");
                }

            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "删除群组", ESBasic.Loggers.ErrorLevel.High);
                Notifier.ShowMessage("删除失败！");
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }


        /// <summary>
        /// 查看群组详情
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void OpenGroupDetail(object sender, MouseEventArgs e)
        {
            //群组ID
            var btn = (Button)sender;
            // Tag holds the group ID, as with the other row buttons.
            var id = btn.Tag.ToString();
            var group = Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(id, false);
            detailWindow = new GroupInfo.GroupInfoWindow(group);
            detailWindow.ShowDialog();
        }
        /// <summary>
        /// Holds the last detail window opened; it is replaced on each call.
        /// </summary>
        internal GroupInfo.GroupInfoWindow detailWindow;
        /// <summary>
        /// 打开群组编辑窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal async void OpenGroupDialog(object sender, MouseEventArgs e)
        {
            var btn = (Button)sender;
            var id = btn.Tag.ToString();
            // The edit dialog gets the group ID and this view.
            var w = new GroupDialogs.GroupEditDialog(id, this);
            w.ShowDialog();
        }

        /// <summary>
        /// Adapts the CPF command signature to OnPageButtonClick, which dispatches on the sender's
        /// Name.
        /// </summary>
        private void FirstPageButtonUp(CpfObject sender, object e)
        {
            OnPageButtonClick(sender, (MouseEventArgs)e);
        }

        /// <summary>
        /// Bound to the last-page button; it dispatches on the sender's Name like the other pager
        /// handlers.
        /// </summary>
        private void JfCYyeL0rpn(CpfObject sender, object e)
        {
            OnPageButtonClick(sender, (MouseEventArgs)e);
        }

        /// <summary>
        /// Reloads the groups from the server, staying on the page shown.
        /// </summary>
        private void RefreshListButtonClick(CpfObject sender, object e)
        {
            // LoadGroups keeps currentPage unless the list got shorter; the label is refreshed
            // here because LoadGroups does not update it.
            LoadGroups(null);
            RefreshPageLabel();
        }

        private void PreviousPageButtonUp(CpfObject sender, object e)
        {
            OnPageButtonClick(sender, (MouseEventArgs)e);
        }

        /// <summary>
        /// Bound to the next-page button and to the export button, and forwards to
        /// OnPageButtonClick, which acts on the sender's Name.
        /// </summary>
        private void CTWYy54iVyD(CpfObject sender, object e)
        {
            OnPageButtonClick(sender, (MouseEventArgs)e);
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 公共刷新页数
        /// </summary>
        /// <param name="e"></param>
        private void RefreshPageLabel(bool e = false)
        {
            // Passing true also sends the view back to the first page; a search uses this.
            if (e)
                currentPage = 0;
            // Shows the 1-based current page; e.g. currentPage 2 gives "总计3页".
            pageLabel.Text = "总计" + (currentPage + 1) + "页";
            pageLabel.Invalidate();
        }


        /// <summary>
        /// 获取组件
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        private DataTable BuildPageTable(int count)
        {
            // Six columns named "01" to "06", matching the six grid columns.
            DataTable table = new DataTable();
            for (int c = 0; c < 6; c++)
            {
                table.Columns.Add("0" + (c + 1));
            }
            // i is a position in allGroups; count rows starting at currentPage×10 make up the
            // page.
            for (var i = currentPage * 10; i < currentPage * 10 + count; i++)
            {
                var a = allGroups[i];
                if (SelectedGroups.Contains(a))
                {
                    // Both branches store the row's place within the page. On page 0 that is i
                    // itself; on page 2, i = 23 gives 3.
                    if (i < 10)
                        selectedRowIndexes.Add(i * 10 / 10);
                    else selectedRowIndexes.Add(i - currentPage * 10);
                }
                DataRow dataRow = table.NewRow();
                for (int col = 0; col < 6; col++)
                {
                    if (col == 1)
                    {
                        //群聊名称
                        dataRow["02"] = a.Name;
                    }
                    else if (col == 2)
                    {
                        //公告
                        if (a.Announce != null && a.Announce != "")
                        {
                            dataRow["03"] = a.Announce;
                        }
                        else
                            dataRow["03"] = "暂无";
                    }
                    else if (col == 3)
                    {
                        //群主
                        var user = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(a.CreatorID);

                        // The owner is looked up by CreatorID on each row build.
                        dataRow["04"] = user.Name;
                    }
                    else if (col == 4)
                    {
                        //创建时间
                        dataRow["05"] = a.CreateTime.ToString("yyyy-MM-dd HH:mm");
                    }
                    else
                    {
                        // Columns 0 and 5 ("01" and "06") both get the group ID.
                        dataRow[col] = a.ID;
                    }
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }

        /// <summary>
        /// 刷新修改后的群组信息
        /// </summary>
        /// <param name="e"></param>
        internal void ReplaceGroups(List<string> e, bool c = true)
        {

            try
            {
                foreach (var method in e)
                {
                    CydebexGroup group = null;
                    if (c)
                    {
                        // With c true, an entry is matched as a creator ID, otherwise as a group
                        // ID; only the first match in allGroups is used.
                        group = allGroups.Find(r => r.CreatorID == method);
                    }
                    else
                        group = allGroups.Find(r => r.ID == method);
                    if (group != null && allGroups.Count > 0)
                    {
                        var n = Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(group.ID, false);
                        // The reloaded group goes back to the same index, so row order and paging
                        // are unchanged.
                        var index = allGroups.IndexOf(group);
                        allGroups.RemoveAt(index);
                        allGroups.Insert(index, n);

                    }
                }
                // Rebuilds the current page from the updated list, keeping checks as paging does.
                ChangePage();
            }
            catch (Exception ex)
            {
                UiResources.ShowMessage(ex.Message, "提示");
            }
        }
        #endregion
        #region 搜索群组名称

        /// <summary>
        /// 群组查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSearchTextChanged(object sender, CPFPropertyChangedEventArgs e)
        {
            try
            {
                //群组名
                if (IsInitialized)
                {
                    // The page goes back to 0 on any property change after initialization, not
                    // only on a Text change.
                    RefreshPageLabel(true);
                }
                if (IsInitialized && e.PropertyName == nameof(PlaceholderTextBox.Text))
                {
                    string s = searchBox.Text.Trim();
                    // A non-empty, trimmed query becomes a session search; its result is reloaded
                    // by ID in LoadGroups.
                    if (!string.IsNullOrEmpty(s))
                    {
                        var a = Login.LoginWindow.mainWin.GetSession().SearchGroups(s);
                        LoadGroups(a);
                    }
                    else
                    {
                        // An empty box lists all groups again. A box of only spaces, such as "  ",
                        // instead loads an empty list, so the grid shows no rows.
                        if (searchBox.Text.Length < 1)
                        {
                            LoadGroups(null);
                        }
                        else
                        {
                            LoadGroups(new List<CydebexGroup>());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Assets.AvatarCache.GetLogger().Log(ex, "搜索报错", ESBasic.Loggers.ErrorLevel.High);
                UiResources.ShowMessage(ex.Message, "提示");
            }

        }

        private void SearchBoxTextChanged(CpfObject sender, object e)
        {
            // Forwards the CPF command to OnSearchTextChanged with its property-changed arguments.
            OnSearchTextChanged(sender, (CPFPropertyChangedEventArgs)e);
        }

        PlaceholderTextBox searchBox;


        System.Collections.IList GroupData
        {
            // Stored as a CPF property named "GroupData", which the grid's ItemsSource is bound to
            // two-way.
            get { return this.GetValue<System.Collections.IList>("GroupData"); }
            set { this.SetValue(value, "GroupData"); }
        }
        #endregion

        DataGrid groupGrid;
        /// <summary>
        /// 0-based index of the page shown, between 0 and lastPage after each load.
        /// </summary>
        int currentPage { get; set; }//当前页码
        int lastPage;//末页索引
        TextBlock pageLabel;

        public GroupListView()
        {
            // Set before InitializeComponent builds the page label, whose first text reads from
            // it.
            currentPage = 0;
        }
    }
}
