/*
 * Shows an organization tree beside a ten-row paged grid of users, and lets the user add, rename
 * and delete organizations and open, activate or deactivate user accounts. LoadOrganizations
 * queries the organization list through the passive engine, groups it by level, sorts each level
 * and builds a ContactModel tree that is published through MainWindow2.ViewModel; picking a tree
 * node runs SelectOrganization, which filters users by that organization and the ones collected
 * under it. The user lists are shared state: oraUserList holds every user in scope, OraUserList0
 * the rows of the current page, and CurrentPageIndex1 with PageCount1 the zero-based page and the
 * last page. Changes to the list go through RefreshPage, or, in SelectOrganization and
 * LoadUserPage, a matching slice, and rows are rendered by GenerateFootDataTable into OrgData,
 * which the grid binds to. Row buttons carry an "icon;ID" Tag that the per-user handlers split to
 * find the account and the state to switch to.
 */
namespace EvteMex.Organization
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading.Tasks;
    using App.Grid.Accent;
    using App.Grid.Header;
    using App.Grid.Status;
    using AppShell;
    using Assets;
    using CPF;
    using CPF.Controls;
    using CPF.Design;
    using CPF.Drawing;
    using CPF.Input;
    using DataGridStyles;
    using ESBasic.Loggers;
    using ESBasic.ObjectManagement.Managers;
    using ESPlus.Serialization;
    using GroupMemberDialogs;
    using Invocation;
    using Login;
    using OrganizationDialogs;
    using OrganizationRename;
    using OrganizationTreeTemplates;
    using EvteMex.Flat.Linux.Controls.Templates;
    using Resources;
    using TalkBase;
    using App.OrganizationModels;
    using Ui.GridCells.Actions;
    using Ui.GridCells.Selection;
    using UserProfileDialogs;
    using Utilities;


    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet3.css")]
    internal class OrganizationView : Control
    {
        /// <summary>
        /// Owner window, set through SetContext; ToggleUserStateAsync and EnableSelectedUsersAsync
        /// use it as the confirmation owner and to reach the guest presenter, so it must be set
        /// before those run.
        /// </summary>
        internal MainWindow2 Context;

        private DataGrid dataGridView;

        private TreeView treeView;

        /// <summary>
        /// Maps an organization level to the organizations at that level, each list sorted by
        /// ParseOrgIndex; LoadOrganizations rebuilds it and SelectOrganization reads it by keys 0
        /// to Count-1, so levels are expected to run from zero without gaps.
        /// </summary>
        private Dictionary<int, List<IOrgItem>> OrgDic;

        /// <summary>
        /// Static, so it is shared by every instance; RefreshPage and SelectOrganization replace
        /// it, while the batch handlers add the grid's current selection to whatever it already
        /// holds, skipping users already in it.
        /// </summary>
        public static List<CydebexUser> SelectedUsers;
        /// <summary>
        /// 用于显示的用户列表
        /// </summary>
        private List<CydebexUser> OraUserList0;
        /// <summary>
        /// 存储用户列表
        /// </summary>
        private List<CydebexUser> oraUserList;

        private TextBlock pageLablel;
        /// <summary>
        /// 被选中的索引列表
        /// </summary>
        private List<int> SelectedIndexList1;
        /// <summary>
        /// 当前页索引
        /// </summary>
        private int CurrentPageIndex1;
        /// <summary>
        /// 总页数
        /// </summary>
        private int PageCount1;
        /// <summary>
        /// 全局标记
        /// </summary>
        public static bool suppressSelection;

        /// <summary>
        /// ID of the first organization returned by the last LoadOrganizations call; an empty
        /// result leaves the previous value.
        /// </summary>
        internal string rootOrgId;

        private ContextMenu orgContext;
        /// <summary>
        /// Serializes RemoveOrganization's edits to a parent's children and to the two object
        /// managers.
        /// </summary>
        private System.Object LockObj3;
        private TextBlock curOrgNameBlock;

        /// <summary>
        /// Keyed by parent ID; RemoveOrganization drops nodes whose unit type is unset from the
        /// list stored under their parent.
        /// </summary>
        private ObjectManager<string, List<ContactModel>> OrgListManager;
        /// <summary>
        /// Keyed by organization ID; FindOrganization looks parents up here and RemoveOrganization
        /// drops nodes with a set unit type from it.
        /// </summary>
        private ObjectManager<string, ContactModel> OrgManager;

        internal void SetContext(MainWindow2 e)
        {
            this.Context = e;
        }

        /// <summary>
        /// Creates the shared selection and page lists before anything reads them, then loads the
        /// tree and a first page of all users; LoadUserPage pages with CurrentPageIndex1, which the
        /// constructor set to 0.
        /// </summary>
        protected
        override
        void 
        OnInitialized()
        {
            base.
            OnInitialized();
            SelectedUsers = new List<CydebexUser>();
            this.OraUserList0 = new List<CydebexUser>();
            LoadOrganizations();
            LoadUserPage();
        }

        /// <summary>
        /// Builds the layout in code: a toolbar row, a 250-wide left column with the organization
        /// tree and a status text, and a right column with the user grid above a 150-high pager
        /// row. The tree's right click opens orgContext and its SelectionChanged writes the node
        /// name and calls SelectOrganization. Controls are created with PresenterFor = this and
        /// looked up again by name at the end, so the names given here and in FindPresenterByName
        /// must match or the fields stay null.
        /// </summary>
        protected
        override
        void 
        InitializeComponent()
        {
            this.CommandContext = 
            this;

            this.
            Size = 
            SizeField.
            Fill;

            this.orgContext = new ContextMenu
            {
                Items = new UIElement[]
                {
                    new MenuItem
                    {
                        Header = "新增机构",
                        Commands = { { "Click", (s, g) => this.showAddDepartMent() } }
                    },
                    new MenuItem
                    {
                        Header = "编辑机构",
                        Commands = { { "Click", (s, g) => this.EditOrganizationAsync(s) } }
                    },
                    new MenuItem
                    {
                        Header = "删除机构",
                        Commands = { { "Click", (s, g) => this.DeleteOrganizationAsync(s) } }
                    }
                }
            };

            FlatContextMenuA orgMenu = new FlatContextMenuA
            {
                UseWideLayout = true,
                FontFamily = StringDecryptor.GetStringAt(1692),
                FontStyle = FontStyles.Regular,
                Items = new UIElement[]
                {
                    new FlatMenuItemA
                    {
                        CompactMode = true,
                        Header = StringDecryptor.GetStringAt(49970),
                        Commands = { { "Click", (s, g) => this.ShowEditOrganization() } }
                    },
                    new FlatMenuItemA
                    {
                        CompactMode = true,
                        Header = StringDecryptor.GetStringAt(49986),
                        Commands = { { "Click", (s, g) => this.DeleteOrganization() } }
                    }
                }
            };

            FlatContextMenuA userMenu = new FlatContextMenuA
            {
                UseWideLayout = true,
                FontFamily = StringDecryptor.GetStringAt(1692),
                FontStyle = FontStyles.Regular,
                Items = new UIElement[]
                {
                    new FlatMenuItemA
                    {
                        CompactMode = true,
                        Header = "激活用户",
                        Commands = { { "Click", (s, g) => this.ShowBatchUserDialog() } }
                    },
                    new FlatMenuItemA
                    {
                        CompactMode = true,
                        Header = StringDecryptor.GetStringAt(49998),
                        Commands = { { "Click", (s, g) => this.EnableSelectedUsersAsync() } }
                    }
                }
            };

            this.Children.Add(new Grid
            {
                Size = SizeField.Fill,
                Background = Color.White,
                Children =
                {
                    new WrapPanel
                    {
                        Width = StringDecryptor.GetStringAt(3154),
                        Height = 50,
                        MarginTop = 0,
                        Background = Color.White,
                        Children =
                        {
                            new Button
                            {
                                MarginTop = 8, MarginLeft = 20, Classes = "FlatFootBtn", Width = 82, Height = 34,
                                Content = "新增机构",
                                Commands = { { StringDecryptor.GetStringAt(3772), StringDecryptor.GetStringAt(50010), null } }
                            },
                            new Button
                            {
                                MarginTop = 8, MarginLeft = 20, Classes = "FlatFootBtn", Width = 82, Height = 34,
                                Content = "用 户",
                                Commands =
                                {
                                    {
                                        StringDecryptor.GetStringAt(5248), (s, g) =>
                                        {
                                            orgMenu.PlacementTarget = (UIElement)s;
                                            orgMenu.IsOpen = true;
                                        }
                                    }
                                },
                                ContextMenu = orgMenu
                            },
                            new Button
                            {
                                MarginTop = 8, MarginLeft = 20, Classes = "FlatFootBtn", Width = 82, Height = 34,
                                Content = "系统设置",
                                Commands =
                                {
                                    {
                                        StringDecryptor.GetStringAt(5248), (s, g) =>
                                        {
                                            userMenu.PlacementTarget = (UIElement)s;
                                            userMenu.IsOpen = true;
                                        }
                                    }
                                }
                            }
                        }
                    },
                    new Grid
                    {
                        Height = 676,
                        Width = StringDecryptor.GetStringAt(3154),
                        MarginBottom = 0,
                        Background = Color.White,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = 250 },
                            new ColumnDefinition()
                        },
                        Children =
                        {
                            new Grid
                            {
                                MarginTop = 0,
                                Width = StringDecryptor.GetStringAt(46476),
                                Height = StringDecryptor.GetStringAt(50076),
                                Background = Color.White,
                                Attacheds = { { Grid.ColumnIndex, 0 } },
                                BorderThickness = StringDecryptor.GetStringAt(45224),
                                BorderType = BorderType.BorderThickness,
                                BorderFill = Color.FromRgb(204, 204, 204),
                                Children =
                                {
                                    new TreeView
                                    {
                                        Name = "treeView",
                                        PresenterFor = this,
                                        MarginLeft = 6,
                                        Classes = "TreeView",
                                        Size = SizeField.Fill,
                                        ItemsMemberPath = "OrgModelList",
                                        HeaderTemplate = new OrganizationTreeItemTemplate(),
                                        ItemTemplate = typeof(ContactListItems.ContactTreeItem),
                                        Bindings = { { StringDecryptor.GetStringAt(8232), StringDecryptor.GetStringAt(26108), null, BindingMode.OneWay } },
                                        Commands =
                                        {
                                            {
                                                "SelectionChanged", (s, g) =>
                                                {
                                                    ContactModel org = this.treeView.SelectedValue as ContactModel;

                                                    if (org != null)
                                                    {
                                                        this.curOrgNameBlock.Text = org.Name;
                                                        this.SelectOrganization(org);
                                                    }
                                                }
                                            },
                                            {
                                                StringDecryptor.GetStringAt(5248), (s, g) =>
                                                {
                                                    MouseButtonEventArgs args = g as MouseButtonEventArgs;

                                                    if (args.MouseButton == MouseButton.Right)
                                                    {
                                                        this.orgContext.PlacementTarget = (UIElement)s;
                                                        this.orgContext.IsOpen = true;
                                                    }
                                                }
                                            }
                                        }
                                    },
                                    new TextBlock
                                    {
                                        MarginLeft = 4,
                                        MarginBottom = 4,
                                        Name = StringDecryptor.GetStringAt(50138),
                                        PresenterFor = this,
                                        Foreground = Color.SkyBlue
                                    }
                                }
                            },
                            new Grid
                            {
                                Size = SizeField.Fill,
                                Background = Color.White,
                                Attacheds = { { Grid.ColumnIndex, 1 } },
                                RowDefinitions =
                                {
                                    new RowDefinition(),
                                    new RowDefinition { Height = 150 }
                                },
                                Children =
                                {
                                    new DataGrid
                                    {
                                        SelectionMode = DataGridSelectionMode.Extended,
                                        Name = "dataGridView",
                                        PresenterFor = this,
                                        BorderThickness = StringDecryptor.GetStringAt(9420),
                                        BorderType = BorderType.BorderThickness,
                                        Size = SizeField.Fill,
                                        Background = "#EBE8EE",
                                        Columns =
                                        {
                                            new DataGridTemplateColumn
                                            {
                                                Tag = StringDecryptor.GetStringAt(9420),
                                                Binding = new DataGridBinding("CheckBoxValue") { BindingMode = BindingMode.TwoWay },
                                                Width = StringDecryptor.GetStringAt(48278),
                                                HeaderTemplate = typeof(SelectAllHeaderTemplate),
                                                CellTemplate = typeof(SelectionCellTemplate)
                                            },
                                            new DataGridTemplateColumn
                                            {
                                                Header = "姓名",
                                                Binding = new DataGridBinding("Name", BindingMode.TwoWay),
                                                Width = StringDecryptor.GetStringAt(50168),
                                                HeaderTemplate = typeof(ResizableColumnTemplate),
                                                CellTemplate = typeof(AccentCellTemplate)
                                            },
                                            new DataGridTemplateColumn
                                            {
                                                Header = "用户名",
                                                Binding = new DataGridBinding("Account") { BindingMode = BindingMode.TwoWay },
                                                Width = StringDecryptor.GetStringAt(50168),
                                                HeaderTemplate = typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate = typeof(StatusCellTemplate)
                                            },
                                            new DataGridTemplateColumn
                                            {
                                                Header = "电话",
                                                Binding = new DataGridBinding("Phone") { BindingMode = BindingMode.TwoWay },
                                                Width = StringDecryptor.GetStringAt(50184),
                                                HeaderTemplate = typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate = typeof(StatusCellTemplate)
                                            },
                                            new DataGridTemplateColumn
                                            {
                                                Header = "职位",
                                                Binding = new DataGridBinding("Position") { BindingMode = BindingMode.TwoWay },
                                                Width = StringDecryptor.GetStringAt(50194),
                                                HeaderTemplate = typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate = typeof(StatusCellTemplate)
                                            },
                                            new DataGridTemplateColumn
                                            {
                                                Header = "Mac",
                                                Binding = new DataGridBinding("Mac") { BindingMode = BindingMode.TwoWay },
                                                Width = StringDecryptor.GetStringAt(2830),
                                                HeaderTemplate = typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate = typeof(StatusCellTemplate)
                                            },
                                            new DataGridTemplateColumn
                                            {
                                                Header = "账号状态",
                                                Binding = new DataGridBinding("UserStateString"),
                                                Width = StringDecryptor.GetStringAt(48278),
                                                HeaderTemplate = typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate = typeof(StatusCellTemplate)
                                            },
                                            new DataGridTemplateColumn
                                            {
                                                Header = StringDecryptor.GetStringAt(48358),
                                                Binding = new DataGridBinding(StringDecryptor.GetStringAt(50212)),
                                                Width = 126,
                                                HeaderTemplate = typeof(HeaderColumnTemplates.HeaderColumnTemplate),
                                                CellTemplate = typeof(ActionCellTemplate)
                                            }
                                        },
                                        Bindings = { { StringDecryptor.GetStringAt(8232), "OrgData", this, BindingMode.OneWay } },
                                        Attacheds = { { Grid.RowIndex, 0 } }
                                    },
                                    new WrapPanel
                                    {
                                        Width = StringDecryptor.GetStringAt(3154),
                                        Height = StringDecryptor.GetStringAt(3154),
                                        MarginTop = 10,
                                        MarginLeft = 80,
                                        Children =
                                        {
                                            new Button
                                            {
                                                Name = "left",
                                                Classes = "FlatGotoFirst",
                                                Width = 22,
                                                Height = 22,
                                                MarginLeft = 240,
                                                ToolTip = "首页",
                                                Content = new Picture { Stretch = Stretch.Fill, Source = StringDecryptor.GetStringAt(48448) },
                                                Commands = { { "Click", (s, g) => this.GoToPage(s, (MouseEventArgs)g) } }
                                            },
                                            new Button
                                            {
                                                Name = StringDecryptor.GetStringAt(48548),
                                                Classes = "FlatGotoFirst",
                                                Width = 22,
                                                Height = 22,
                                                MarginLeft = 30,
                                                ToolTip = "上一页",
                                                Content = new Picture { Stretch = Stretch.Fill, Source = StringDecryptor.GetStringAt(48580) },
                                                Commands = { { "Click", (s, g) => this.GoToPage(s, (MouseEventArgs)g) } }
                                            },
                                            new TextBlock
                                            {
                                                Name = "pageLablel",
                                                PresenterFor = this,
                                                Text = "第" + (this.CurrentPageIndex1 + 1).ToString() + "页",
                                                FontSize = 14,
                                                MarginLeft = 30,
                                                Foreground = Color.FromRgb(179, 166, 196)
                                            },
                                            new Button
                                            {
                                                Name = "right",
                                                Classes = "FlatGotoFirst",
                                                Width = 22,
                                                Height = 22,
                                                MarginLeft = 30,
                                                ToolTip = "下一页",
                                                Content = new Picture { Stretch = Stretch.Fill, Source = StringDecryptor.GetStringAt(48762) },
                                                Commands = { { "Click", (s, g) => this.GoToPage(s, (MouseEventArgs)g) } }
                                            },
                                            new Button
                                            {
                                                Name = StringDecryptor.GetStringAt(48870),
                                                Classes = "FlatGotoFirst",
                                                Width = 22,
                                                Height = 22,
                                                MarginLeft = 30,
                                                ToolTip = "尾页",
                                                Content = new Picture { Stretch = Stretch.Fill, Source = StringDecryptor.GetStringAt(48898) },
                                                Commands = { { "Click", (s, g) => this.GoToPage(s, (MouseEventArgs)g) } }
                                            }
                                        },
                                        Attacheds = { { Grid.RowIndex, 1 } }
                                    }
                                }
                            }
                        }
                    }
                }
            });

            this.treeView = this.FindPresenterByName<TreeView>("treeView");
            this.dataGridView = this.FindPresenterByName<DataGrid>("dataGridView");
            this.pageLablel = this.FindPresenterByName<TextBlock>("pageLablel");
            this.curOrgNameBlock = this.FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(50138));
        }

        /// <summary>
        /// Dispatches on the clicked button's Name: the first branch jumps to page 0, the second
        /// steps back one page, the third steps forward one and the fourth jumps to PageCount1;
        /// each shows a message instead when already at that end. Since PageCount1 is the last
        /// zero-based index, reaching it means the last page. Example: 25 users give PageCount1 2,
        /// so from page 1 the third branch moves to page 2 and a further click only shows the
        /// message.
        /// </summary>
        private
        void 
        GoToPage(
        object 
        e, 
        MouseEventArgs 
        g)
        {
            Button btn = 
            (Button)e;
            string name = 
            btn.
            Name;

            if (name == "left")
            {
                if (this.CurrentPageIndex1 == 0)
                {
                    UiResources.ShowMessage("当前已经是第一页", "提示");
                    return;
                }

                this.CurrentPageIndex1 = 0;
                this.RefreshPage();
            }
            else if (name == StringDecryptor.GetStringAt(48548))
            {
                if (this.CurrentPageIndex1 == 0)
                {
                    UiResources.ShowMessage("当前已经是第一页", "提示");
                    return;
                }

                if (this.CurrentPageIndex1 > 0)
                {
                    this.CurrentPageIndex1 -= 1;
                    this.RefreshPage();
                }
            }
            else if (name == "right")
            {
                if (this.CurrentPageIndex1 == this.PageCount1)
                {
                    UiResources.ShowMessage("当前已经是最后一页", "提示");
                    return;
                }

                if (this.CurrentPageIndex1 < this.PageCount1)
                {
                    this.CurrentPageIndex1 += 1;
                    this.RefreshPage();
                }
            }
            else if (name == StringDecryptor.GetStringAt(48870))
            {
                if (this.CurrentPageIndex1 == this.PageCount1)
                {
                    UiResources.ShowMessage("当前已经是最后一页", "提示");
                    return;
                }

                this.CurrentPageIndex1 = this.PageCount1;
                this.RefreshPage();
            }
        }

        /// <summary>
        /// Re-renders the current page after oraUserList or CurrentPageIndex1 changed: it resets
        /// the selection lists, recomputes the last page, clamps the index, rebuilds OraUserList0
        /// and OrgData and clears the grid's row selection. Callers change the list or index first
        /// and call this afterwards.
        /// </summary>
        private
        void 
        RefreshPage()
        {
            // Every refresh clears the enableLoggingCheck box on the main window's current user
            // profile.
            LoginWindow.mainWin.GetCurrentUserProfile().enableLoggingCheck.IsChecked = false;

            SelectedUsers = 
            new List
            <CydebexUser>();

            SelectedIndexList1 = 
            new List
            <int>();

            // Users may have been added or removed since the last count, so the last page is
            // computed again, and the page shown stays within the list.
            this.PageCount1 = this.oraUserList.Count / 10;

            // PageCount1 is the index of the last page, not a count: 25 users give 25/10 = 2,
            // pages 0 to 2; 20 users give 2, which this correction lowers to 1; 0 to 9 users give
            // 0, and the Count >= 10 test keeps an empty list from reaching -1.
            if ((this.oraUserList.Count % 10 == 0) && (this.oraUserList.Count >= 10))
            {
                this.PageCount1 -= 1;
            }

            if (this.CurrentPageIndex1 > this.PageCount1)
            {
                this.CurrentPageIndex1 = this.PageCount1;
            }

            this.
            pageLablel.Text = 
            "第" + (this.CurrentPageIndex1 + 1).ToString() + "页";

            this.
            pageLablel.Invalidate();

            var selectIndexs = 
            this.
            dataGridView.SelectedIndexs;

            // The grid's selected row numbers are read against OraUserList0 before it is replaced
            // below, so SelectedUsers, just emptied, ends up holding the users selected on the
            // page being left.
            for (int index = 0; index < selectIndexs.Count; index++)
            {
                var temp = 
                this.OraUserList0[selectIndexs[index]];

                if (!SelectedUsers.Contains(temp))
                {
                    SelectedUsers.Add(temp);
                }
            }

            int dataCount = 
            0;

            List
            <CydebexUser> tempUserList = 
            new List
            <CydebexUser>();

            // Lists of more than ten are sliced: dataCount is the rows left from
            // CurrentPageIndex1*10, capped at 10. Example: 25 users on page 2 give 25-20 = 5 rows,
            // indexes 20 to 24. Lists of ten or fewer are used whole, OraUserList0 then becomes
            // the same list object as oraUserList, and the clamp above keeps the index at 0.
            if (this.oraUserList.Count > 10)
            {
                if ((this.oraUserList.Count - this.CurrentPageIndex1 * 10) < 10)
                {
                    dataCount = 
                                this.oraUserList.Count - 
                                        this.CurrentPageIndex1 * 10;
                }
                else
                {
                    dataCount = 
                    10;
                }

                for (int index = this.CurrentPageIndex1 * 10; index < this.CurrentPageIndex1 * 10 + dataCount; index++)
                {
                    tempUserList.Add(this.oraUserList[index]);
                }
            }
            else
            {
                dataCount = 
                this.oraUserList.Count;

                tempUserList = 
                this.oraUserList;
            }

            this.
            OraUserList0 = 
            tempUserList;

            // GenerateFootDataTable reads oraUserList from CurrentPageIndex1*10 by itself, so
            // dataCount must be computed for the same page index, as it is just above.
            var dataTable = 
            this.
            GenerateFootDataTable(dataCount);

            this.
            OrgData = 
            dataTable.ToItems();

            // suppressSelection is true only while row indexes 0 to 9, the most one page shows,
            // are removed from the grid's selection, and it is lowered before any index is added
            // back.
            suppressSelection = true;

            for (int index = 0; index < 10; index++)
            {
                this.dataGridView.SelectedIndexs.Remove(index);
            }

            suppressSelection = false;

            if (this.SelectedIndexList1.Count > 0)
            {
                foreach (int index in this.SelectedIndexList1)
                {
                    this.dataGridView.SelectedIndexs.Add(index);
                }
            }
        }

        /// <summary>
        /// Opens CreateOrganizationWindow with the selected tree node as the parent. Without a
        /// selected node, or when the organization manager gives no full name for its ID, it shows
        /// a message and opens nothing; any exception is shown as a message and not rethrown.
        /// </summary>
        private
        void 
        showAddDepartMent()
        {
            try
            {
                ContactModel p = 
                new ContactModel();

                var model = 
                this.treeView.SelectedItem;

                if (model != 
                null)
                {
                    ContactModel selectedOrg = 
                    (ContactModel)model.DataContext;

                    p = 
                    selectedOrg;

                    string fullName = 
                    Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetOrgFullName(selectedOrg.ID);

                    if (String.IsNullOrEmpty(fullName))
                    {
                        UiResources.ShowMessage("请选择新增单位的父节点!", "提示");
                        return;
                    }
                }
                else
                {
                    UiResources.ShowMessage("请选择新增单位的父节点!", "提示");
                    return;
                }

                CreateOrganizationWindow dlg = 
                new CreateOrganizationWindow(this, p);

                dlg.ShowDialog();
            }
            catch (Exception eee)
            {
                UiResources.ShowMessage(eee.Message, "提示");
            }
        }

        /// <summary>
        /// Opens the rename dialog for the selected item's DataContext, showing a message when
        /// nothing is selected; unlike EditOrganizationAsync it reads SelectedItem rather than
        /// SelectedValue and leaves the cursor alone.
        /// </summary>
        private
        void 
        ShowEditOrganization()
        {
            ContactModel p = 
            new ContactModel();

            var model = 
            this.
            treeView.SelectedItem;

            if (model != null)
            {
                ContactModel selectedOrg = 
                (ContactModel)model.DataContext;

                p = 
                selectedOrg;
            }
            else
            {
                UiResources.ShowMessage(StringDecryptor.GetStringAt(50256), "提示");
                return;
            }

            OrganizationRenameWindow dlg = 
            new OrganizationRenameWindow(p);

            dlg.ShowDialog();
        }

        /// <summary>
        /// Hands the click to ShowUserDialog through DelegateRunner.RunAction2 with the sender and
        /// arguments unchanged.
        /// </summary>
        internal
        void    
        DispatchButtonClick(object e, MouseEventArgs g)
        {
            DelegateRunner.RunAction2<object, MouseEventArgs>(ShowUserDialog, e, g);
        }

        /// <summary>
        /// Looks the account from the button Tag up in the talk directory and opens
        /// UserProfileWindow for it, passing this view to the dialog.
        /// </summary>
        internal
        void    
        ShowUserDialog(
        object 
        e, 
        MouseEventArgs 
        g)
        {
            Button btn = 
            (Button)e;

            string[] strUserIDandState = 
            UiResources.SplitLines(btn.Tag.ToString());

            // Element 1 of the Tag is the account. This relies on the "icon;ID" layout written
            // into cell 7.
            string userAccount = 
            strUserIDandState[1];

            CydebexUser oraUser = 
            Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(userAccount);

            UserProfileWindow dlg = 
            new UserProfileWindow(oraUser, this);

            dlg.ShowDialog();
        }

        /// <summary>
        /// Deletes the selected organization without a confirmation step. It refuses when the node
        /// has child nodes or the directory reports users in it; otherwise it deletes through the
        /// session, then reloads and expands the whole tree rather than removing the node in place.
        /// The cursor goes to Wait and back to Hand in finally, which also runs on the early
        /// returns inside try.
        /// </summary>
        private
        void 
        DeleteOrganization()
        {
            var model = 
            this.
            treeView.SelectedItem;

            ContactModel selectedOrg = 
            new ContactModel();

            if (model != null)
            {
                ContactModel temp = 
                (ContactModel)model.DataContext;

                selectedOrg = temp;
            }
            else
            {
                UiResources.ShowMessage(StringDecryptor.GetStringAt(50256), "提示");
                return;
            }

            try
            {
                this.
                Cursor = 
                Cursors.
                Wait;

                if (selectedOrg.OrgModelList.Count > 0)
                {
                    UiResources.ShowMessage("请先删除所有子节点!", "提示");
                    return;
                }

                bool hasUsers = 
                Client2.AppServices.GetChatContext().GetTalkDirectory().HasUserInOrganization(selectedOrg.ID);

                if (hasUsers)
                {
                    UiResources.ShowMessage("该单位下有人员记录不可删除，请先删除该单位下所有人员!", "提示");
                    return;
                }
                else
                {
                    Client2.AppServices.GetChatContext().Session().DeleteOrgItem2(selectedOrg.ID);
                    UiResources.ShowMessage("单位" + selectedOrg.Name + "被成功删除!", "提示");
                    LoadOrganizations();
                    ExpandAllOrgItems();
                }
            }
            catch (Exception eee)
            {
                AvatarCache.GetLogger().Log(eee, "删除机构异常", ErrorLevel.Standard);
                UiResources.ShowMessage(eee.Message, "提示");
            }
            finally
            {
                this
                .
                Cursor = 
                Cursors.
                Hand;
            }
        }

        /// <summary>
        /// Activates or deactivates one user after a confirmation. Element 0 of the Tag, written by
        /// GenerateFootDataTable, picks the direction: "FloatMenuIcon" sets UserState.Activated and
        /// any other name sets UserState.Inactive. Example: a Tag of "FloatMenuIcon;u1" asks to
        /// activate u1. Afterwards ReplaceUsers swaps in that user's fresh record and the guest
        /// presenter reloads the same ID. An exception from the service call surfaces through the
        /// awaited task and is logged and shown.
        /// </summary>
        internal async Task ToggleUserStateAsync(object sender, MouseEventArgs e)
        {
            try
            {
                this.
                Cursor = 
                Cursors.
                Wait;

                Button btn = 
                (Button)sender;

                string[] strUserIDandState = 
                UiResources.SplitLines(btn.Tag.ToString());

                string userId = 
                strUserIDandState[1];

                if (strUserIDandState[0] == "FloatMenuIcon")
                {
                    var result = 
                    await Dialogs3.Notifier.ConfirmAsync(this.Context, StringDecryptor.GetStringAt(53368) + userId + StringDecryptor.GetStringAt(53386)).ConfigureAwait(true);

                    if (result == DialogResults.ConfirmResult.Yes)
                    {
                        // The service call runs inside Task.Run; the message, the list
                        // replacement and the guest presenter update are posted to the UI
                        // thread. ConfigureAwait(true) brings the continuation back to the
                        // captured context before the finally block resets the cursor.
                        await Task.Run(() =>
                        {
                            Client2.AppServices.GetChatContext().Session().ChangeUserState(userId, UserState.Activated);
                            DelegateRunner.RunAction(() =>
                            {
                                UiResources.ShowMessage(userId + StringDecryptor.GetStringAt(53108), "提示");

                                List<string> idList = new List<string>();
                                idList.Add(userId);
                                this.ReplaceUsers(idList);
                                this.Context.GetGuestPresenter().ReloadUsersByIds(idList);
                            });
                        }).ConfigureAwait(true);
                    }
                }
                else
                {
                    var result = 
                    await Dialogs3.Notifier.ConfirmAsync(this.Context, StringDecryptor.GetStringAt(53396) + userId + StringDecryptor.GetStringAt(53386)).ConfigureAwait(true);

                    if (result == DialogResults.ConfirmResult.Yes)
                    {
                        await Task.Run(() =>
                        {
                            Client2.AppServices.GetChatContext().Session().ChangeUserState(userId, UserState.Inactive);
                            DelegateRunner.RunAction(() =>
                            {
                                UiResources.ShowMessage(userId + StringDecryptor.GetStringAt(53124), "提示");

                                List<string> idList = new List<string>();
                                idList.Add(userId);
                                this.ReplaceUsers(idList);
                                this.Context.GetGuestPresenter().ReloadUsersByIds(idList);
                            });
                        }).ConfigureAwait(true);
                    }
                }
            }
            catch (Exception e2)
            {
                AvatarCache.GetLogger().Log(e2, StringDecryptor.GetStringAt(53414), ErrorLevel.Standard);

                UiResources.ShowMessage(e2.Message, "提示");
            }
            finally
            {
                this.
                Cursor = 
                Cursors.
                Arrow;
            }
        }

        /// <summary>
        /// Activates the selected users one after another. Users already activated get a message
        /// and are skipped without a service call; with no selection at all it shows a message and
        /// stops.
        /// </summary>
        private async void EnableSelectedUsersAsync()
        {
            try
            {
                this.
                Cursor = 
                Cursors.
                Wait;

                var selectIndexs = 
                this.
                dataGridView.SelectedIndexs;

                // The row numbers index OraUserList0, the current page, and are added to
                // SelectedUsers, which may still hold users RefreshPage collected from the page
                // left before.
                for (int index = 0; index < selectIndexs.Count; index++)
                {
                    var temp = 
                    this.OraUserList0[selectIndexs[index]];

                    if (!SelectedUsers.Contains(temp))
                    {
                        SelectedUsers.Add(temp);
                    }
                }

                if (!(SelectedUsers.Count > 0))
                {
                    UiResources.ShowMessage(StringDecryptor.GetStringAt(53154), "提示");
                    return;
                }

                List<string> userIds = 
                new List<string>();

                for (int index = 0; index < SelectedUsers.Count; index++)
                {
                    if (SelectedUsers[index].UserState == UserState.Activated)
                    {
                        UiResources.ShowMessage(StringDecryptor.GetStringAt(53176) + SelectedUsers[index].ID + StringDecryptor.GetStringAt(53192), "提示");

                        // A skipped user at the final index still triggers the list and guest
                        // reloads, with the IDs activated before it, because no later iteration
                        // would.
                        if (index == SelectedUsers.Count - 1)
                        {
                            this.ReplaceUsers(userIds);
                            this.Context.GetGuestPresenter().ReloadUsersByIds(userIds);
                        }

                        continue;
                    }

                    // Each task is awaited before the loop moves on, so the captured index cannot
                    // change while the lambda runs; the views are updated on the UI thread, with
                    // this user's own ID and place. ReplaceUsers and the guest presenter update
                    // run once, on the final index, with every ID activated up to that point.
                    await Task.Run(() =>
                    {
                        string id = SelectedUsers[index].ID;
                        bool last = index == SelectedUsers.Count - 1;
                        Client2.AppServices.GetChatContext().Session().ChangeUserState(id, UserState.Activated);
                        userIds.Add(id);
                        DelegateRunner.RunAction(() =>
                        {
                            UiResources.ShowMessage(id + StringDecryptor.GetStringAt(53138), "提示");

                            if (last)
                            {
                                this.ReplaceUsers(userIds);
                                this.Context.GetGuestPresenter().ReloadUsersByIds(userIds);
                            }
                        });
                    }).ConfigureAwait(true);
                }
            }
            catch (Exception e2)
            {
                AvatarCache.GetLogger().Log(e2, StringDecryptor.GetStringAt(53204), ErrorLevel.Standard);

                UiResources.ShowMessage(e2.Message, "提示");
            }
            finally
            {
                this.
                Cursor = 
                Cursors.
                Arrow;
            }
        }

        /// <summary>
        /// Gathers the selection the same way as EnableSelectedUsersAsync and passes the static
        /// SelectedUsers list itself to BatchUserConfirmWindow; with nothing selected it shows a
        /// message instead.
        /// </summary>
        private
        void    
        ShowBatchUserDialog()
        {
            var selectIndexs = 
            this.
            dataGridView.SelectedIndexs;

            for (int index = 0; index < selectIndexs.Count; index++)
            {
                var temp = 
                this.OraUserList0[selectIndexs[index]];

                if (!SelectedUsers.Contains(temp))
                {
                    SelectedUsers.Add(temp);
                }
            }

            if (!(SelectedUsers.Count > 0))
            {
                UiResources.ShowMessage("未选择任何用户!", "提示");
                return;
            }

            BatchUserConfirmWindow dlg = 
            new BatchUserConfirmWindow(SelectedUsers);

            dlg.ShowDialog();
        }

        #region 初始化树控件和界面表格

        /// <summary>
        /// 初始化机构列表
        /// </summary>
        public
        void    
        LoadOrganizations()
        {
            // Any failure in the query, deserialization, sorting or tree building is logged; a
            // failure before the new list is assigned to the view model leaves the tree showing
            // the previous list.
            try
            {
                // The request body is the four bytes of -1 from BitConverter.GetBytes; the reply
                // is the serialized OrganizationBag read below.
                byte[] orgByte = 
                Client2.AppServices.
                GetRapidPassiveEngine().
                CustomizeOutter.
                Query(Client2.AppServices.GetChatContext().GetInfoType().GetOrganization, 
                BitConverter.
                GetBytes(-1));

                if (orgByte == 
                null) 
                UiResources.ShowMessage("查询失败!", "提示");

                OrganizationBag<CydebexOrganization> orgBag = 
                CompactPropertySerializer.Default.Deserialize<OrganizationBag<CydebexOrganization>>(orgByte, 0);

                // The manager built from the bag's items and version replaces the directory's
                // manager, and the list is read back from it, so showAddDepartMent and
                // ContainsChildName later see the same data.
                OrganizationManager
                        <CydebexOrganization> orgMrg = 
                        new OrganizationManager
                        <CydebexOrganization>
                        (orgBag.ItemList, orgBag.Version);

                Client2.AppServices.GetChatContext().GetTalkDirectory().SetOrganizationManager(orgMrg);

                List
                <CydebexOrganization> orglist = 
                Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetItems();

                // The first organization supplies the root ID and the heading text; an empty list
                // leaves both unchanged.
                if ((orglist != 
                     null) && (orglist.Count > 0))
                {
                    this.rootOrgId = 
                    orglist[0].ID;

                    this.
                    curOrgNameBlock.Text = 

                    orglist[0].Name;
                }

                List
                <IOrgItem> orgItemList = 
                new List
                <IOrgItem>();

                foreach (CydebexOrganization orgModel in orglist)
                {
                    orgItemList.Add(orgModel);
                }

                Dictionary
                <int, List<IOrgItem>> allOrgDic = 
                new Dictionary<int, List<IOrgItem>>();

                // The tree starts at the organization FunctionHelper.GetStartOrgInView picks from
                // the current user and the full list, not at rootOrgId.
                IOrgItem 
                rootOrg = 
                FunctionHelper.GetStartOrgInView(Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf(), orgItemList);

                // Organizations are grouped by OrgLevel. OrgDic receives the same dictionary and
                // list objects, so the sort below also orders OrgDic.
                foreach (var org in 
                         orglist)
                {
                    if (!allOrgDic.ContainsKey(org.OrgLevel))
                    {
                        allOrgDic.Add(org.OrgLevel, 
                        new List
                        <IOrgItem>());
                    }

                    allOrgDic[org.OrgLevel].Add(org);
                }

                OrgDic = 
                allOrgDic;

                // The start item is cast to CydebexOrganization, so it has to be one of the listed
                // organizations.
                ContactModel rootModel = 
                new ContactModel((CydebexOrganization)rootOrg);

                string keyRoot = StringDecryptor.GetStringAt(730);

                // Each level is bubble-sorted in place by ParseOrgIndex, ascending;
                // AddChildOrganizations adds children in list order, so this sets sibling order in
                // the tree. Example: IDs whose numeric parts are 3, 1, 2 end as 1, 2, 3. Levels
                // are read as keys 0 to Count-1, so a missing level throws KeyNotFoundException
                // and lands in the catch below.
                for (int index = 0; index < allOrgDic.Count; index++)
                {
                    List<IOrgItem> subOrgList = 
                    allOrgDic[index];

                    for (int innerIndex = 0; innerIndex < subOrgList.Count; innerIndex++)
                    {
                        for (int dex = 0; dex < subOrgList.Count - innerIndex - 1; dex++)
                        {
                            if (this.ParseOrgIndex(subOrgList[dex], keyRoot) > this.ParseOrgIndex(subOrgList[dex + 1], keyRoot))
                            {
                                var temp = subOrgList[dex];
                                subOrgList[dex] = subOrgList[dex + 1];
                                subOrgList[dex + 1] = temp;
                            }
                        }
                    }
                }

                // The whole tree is built depth-first under the start node before the new
                // collection is swapped in.
                this.AddChildOrganizations(rootModel, allOrgDic);

                // A new collection holding only the start node replaces the old one; the tree
                // reaches deeper nodes through each node's OrgModelList.
                MainWindow2.ViewModel.OrganizationList = 
                new CPF.Collection
                <ContactModel>();

                MainWindow2.ViewModel.OrganizationList.Add(rootModel);

                this.DataContext = 
                MainWindow2.ViewModel;

            }
            catch (Exception eee)
            {
                AvatarCache.GetLogger().Log(eee, "初始化单位列表失败", ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// Removes every occurrence of keyRoot from the ID and parses the rest as an int; anything
        /// that is not a whole number makes int.Parse throw FormatException, which
        /// LoadOrganizations catches and logs.
        /// </summary>
        private
        int 
        ParseOrgIndex(
        IOrgItem 
        item, 
        string 
        keyRoot)
        {
            string temp = 
            item.ID.Replace(keyRoot, "");

            return 
            int.Parse(temp);
        }

        /// <summary>
        /// Loads every user from the main window's session, with no organization filter, and shows
        /// page CurrentPageIndex1 of them. Unlike RefreshPage it neither resets nor clamps the page
        /// index, and it assigns the grid's Items directly after clearing its single selection.
        /// </summary>
        internal
        void    
        LoadUserPage()
        {
            this.SelectedIndexList1 = 
            new List
            <int>();

            //获取用户的总数量
            this.oraUserList = 
                LoginWindow.mainWin.GetSession().GetAllUsers();

            //计算总页数
            this.PageCount1 = this.oraUserList.Count / 10;

            if ((this.oraUserList.Count % 10 == 0) && (this.oraUserList.Count >= 10))
            {
                this.PageCount1 -= 1;
            }

            List
            <CydebexUser> tempUserList = 
            new List
            <CydebexUser>();

            int dataCount = 
            0;

            if (this.oraUserList.Count > 10)
            {
                if ((this.oraUserList.Count - this.CurrentPageIndex1 * 10) < 10)
                {
                    dataCount = 
                    this.oraUserList.Count - 
                                this.CurrentPageIndex1 * 10;
                }
                else
                {
                    dataCount = 
                    10;
                }

                for (int index = this.CurrentPageIndex1 * 10; index < this.CurrentPageIndex1 * 10 + dataCount; index++)
                {
                    tempUserList.Add(this.oraUserList[index]);
                }
            }
            else
            {
                dataCount = 
                this.oraUserList.Count;

                tempUserList = 
                this.oraUserList;
            }

            this.OraUserList0 = 
            tempUserList;

            var dataTable = 
            this.
            GenerateFootDataTable(dataCount);

            this.
            OrgData = 
            dataTable.ToItems();

            this.
            dataGridView.SelectedIndex = 
            -1;

            this.
            dataGridView.Items = 
            OrgData;
        }

        #endregion


        /// <summary>
        /// Swaps each listed user for a fresh record from the session's GetUserInfo at the same
        /// position, so rows keep their page and order, then refreshes. An ID missing from
        /// oraUserList gives IndexOf -1 and RemoveAt throws; the catch shows a message and
        /// RefreshPage is not reached. With oraUserList empty the swap is skipped.
        /// </summary>
        internal
        void    
        ReplaceUsers(List<string> idList)
        {
            try
            {
                foreach (var idItem in 
                         idList)
                {
                    CydebexUser oraUser = 

                    (CydebexUser)
                    Client2.AppServices.GetChatContext().Session().GetUserInfo(idItem);

                    var item = 
                    this.oraUserList.Find(e => e.ID == idItem);

                    if (this.oraUserList.Count > 0)
                    {
                        int index = 
                        this.oraUserList.IndexOf(item);

                        this.oraUserList.RemoveAt(index);
                        this.oraUserList.Insert(index, oraUser);
                    }
                }

                this.RefreshPage();
            }
            catch (Exception eee)
            {
                UiResources.ShowMessage("用户名修改成功，但异步刷新用户列表失败:" + eee.Message, "提示");
            }
        }

        /// <summary>
        /// Appends the directory's user to the end of oraUserList, so the new row lands on the last
        /// page; an unknown ID adds nothing, but the page is still refreshed.
        /// </summary>
        internal
        void    
        AddUserById(string OraUserID)
        {
            try
            {
                CydebexUser oraUser = 
                Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(OraUserID);

                if (oraUser != null)
                {
                    this.
                    oraUserList.Add(oraUser);
                }

                this.RefreshPage();
            }
            catch (Exception eee)
            {
                UiResources.ShowMessage("用户名修改成功，但异步刷新用户列表失败:" + eee.Message, "提示");
            }
        }

        /// <summary>
        /// Removes each listed user from oraUserList and refreshes; an ID not in the list makes
        /// Find return null, and removing that null leaves the listed users in place. RefreshPage
        /// pulls the page back when the list shrinks: 11 users on page 1, less one, give PageCount1
        /// 0 and page 0.
        /// </summary>
        internal
        void    
        RemoveUsersByIds(List<string> idList)
        {
            // A page list that is oraUserList itself is copied first, so RefreshPage still reads
            // the selection against the page being left.
            this.OraUserList0 = new List<CydebexUser>(this.OraUserList0);

            foreach (var id in 
                     idList)
            {
                var item = 
                this.oraUserList.Find(e => e.ID == id);

                this.oraUserList.Remove(item);
            }

            this.RefreshPage();
        }

        /// <summary>
        /// 选中组织
        /// </summary>
        /// <param name="orgItem"></param>
        private
        void 
        SelectOrganization(ContactModel orgItem)
        {
            // Selection, user list and page index are all reset before filtering, so switching
            // nodes always starts on page 0 with nothing selected.
            this.SelectedIndexList1 = 
            new List
            <int>();

            SelectedUsers = 
            new List
            <CydebexUser>();

            oraUserList = 
            new List
            <CydebexUser>();

            CurrentPageIndex1 = 0;

            this.
            pageLablel.Text = 
            "第" + (this.CurrentPageIndex1 + 1).ToString() + "页";

            this.
            pageLablel.Invalidate();

            List
            <CydebexUser> allUserList = 
            Client2.AppServices.GetChatContext().GetTalkDirectory().GetAllUsers();

            List
            <CydebexUser> tempUserList = 
            new List
            <CydebexUser>();

            string orgId = orgItem.ID;

            // The ID "_0" shows every user in the directory without filtering.
            if (orgId == "_0")
            {
                oraUserList = allUserList;
            }
            else
            {
                List
                <string> tempList = 
                new List
                <string>();

                // Each organization whose OrgFullPath, split on "/", has a segment equal to orgId
                // is collected. Example: paths "R/A", "R/A/B" and "R/C" with orgId "A" collect the
                // IDs of the first two.
                for (int index = 0; index < OrgDic.Count; index++)
                {
                    List<IOrgItem> tempDic = 
                    OrgDic[index];

                    for (int dex = 0; dex < tempDic.Count; dex++)
                    {
                        IOrgItem item = 
                        tempDic[dex];

                        string[] fullPath = 
                        item.OrgFullPath.Split("/", StringSplitOptions.None);

                        for (int i = 0; i < fullPath.Length; i++)
                        {
                            if (fullPath[i] == orgId)
                            {
                                tempList.Add(item.ID);
                            }
                        }
                    }
                }

                // With more than one match, users in the node or in any collected organization are
                // kept, each at most once because of the break; with one match or none, only users
                // whose OrgID equals orgId are kept.
                if (tempList.Count > 1)
                {
                    for (int udex = 0; udex < allUserList.Count; udex++)
                    {
                        if (allUserList[udex].OrgID == orgId)
                        {
                            oraUserList.Add(allUserList[udex]);
                        }
                        else
                        {
                            foreach (string str in tempList)
                            {
                                if (allUserList[udex].OrgID == str && str != orgId)
                                {
                                    this.oraUserList.Add(allUserList[udex]);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    for (int index = 0; index < allUserList.Count; index++)
                    {
                        if (allUserList[index].OrgID == orgId)
                        {
                            this.oraUserList.Add(allUserList[index]);
                        }
                    }
                }
            }

            //计算总页数
            this.PageCount1 = this.oraUserList.Count / 10;

            if ((this.oraUserList.Count % 10 == 0) && (this.oraUserList.Count >= 10))
            {
                this.PageCount1 -= 1;
            }

            int dataCount = 
            0;

            // Same slicing as RefreshPage, always at page 0 here, so at most the first ten users
            // are rendered.
            if (this.oraUserList.Count > 10)
            {
                if ((this.oraUserList.Count - this.CurrentPageIndex1 * 10) < 10)
                {
                    dataCount = 
                    this.oraUserList.Count - 
                                this.CurrentPageIndex1 * 10;
                }
                else
                {
                    dataCount = 
                    10;
                }

                for (int index = this.CurrentPageIndex1 * 10; index < this.CurrentPageIndex1 * 10 + dataCount; index++)
                {
                    tempUserList.Add(this.oraUserList[index]);
                }
            }
            else
            {
                dataCount = 
                this.oraUserList.Count;

                tempUserList = 
                this.oraUserList;
            }

            this.OraUserList0 = 
            tempUserList;

            var dataTable = 
            this.
            GenerateFootDataTable(dataCount);

            this.
            OrgData = null;

            this.
            OrgData = 
            dataTable.ToItems();
        }

        /// <summary>
        /// Copies the tree's items into a list first and then expands each non-null item with its
        /// whole subtree, so the loop walks a fixed snapshot while expansion runs.
        /// </summary>
        internal
        void    
        ExpandAllOrgItems()
        {
            var items = 
            this.
            treeView.AllItems();
            var list = new System.Collections.Generic.List<CPF.Controls.TreeViewItem>(items);

            for (int index = 0; index < list.Count; index++)
            {
                var item = list[index];

                if (item != null)
                {
                    item.ExpandSubtree(); //展开主结点
                }
            }
        }

        #region 生成表格数据

        /// <summary>
        /// 生成表格数据
        /// </summary>
        /// <param name="dataCount"></param>
        /// <returns></returns>
        private
        DataTable 
        GenerateFootDataTable(int dataCount)
        {
            // Builds one row per user for dataCount users of oraUserList starting at
            // CurrentPageIndex1*10, in eight string columns named "属性1" to "属性8"; a dataCount
            // reaching past the list end makes the indexing throw.
            DataTable dataTable = 
            new DataTable();

            for (int index = 0; index <8; index++)
            {
                dataTable.
                Columns.Add("属性" + (index + 1).ToString());
            }

            for (int index = this.CurrentPageIndex1 * 10; index < this.CurrentPageIndex1 * 10 + dataCount; index++)
            {
                Contacts.MemberItem stateWraper = 
                new Contacts.MemberItem(this.oraUserList[index]);

                string iconName = string.Empty;

                DataRow dataRow = 
                dataTable.NewRow();

                // The cell order is fixed. Cells 0 and 1 hold the ID, 2 the name, 4 the position,
                // 5 the phone, 6 the state icon, and 7 "icon;ID". Cell 6 must be filled before
                // cell 7 because it sets iconName, which cell 7 uses.
                for (int i = 0; i < 8; i++)
                {
                    if (i == 1)
                    {
                        dataRow[1] = stateWraper.ID;
                    }
                    else if (i == 2)
                    {
                        dataRow[2] = stateWraper.Name;
                    }
                    else if (i == 3)
                    {
                        dataRow[3] = stateWraper.FetchOrgFullName();
                    }
                    else if (i == 4)
                    {
                        dataRow[4] = stateWraper.Position;
                    }
                    else if (i == 5)
                    {
                        dataRow[5] = stateWraper.Phone;
                    }
                    else if (i == 6)
                    {
                        // When the state's text equals the compared value, cell 6 gets
                        // "ToActivateIcon" and the Tag's icon name becomes "FloatMenuIcon", which
                        // sends ToggleUserStateAsync down its activation path; any other state
                        // gets the opposite pair and the deactivation path.
                        if (stateWraper.UserState.ToString() == StringDecryptor.GetStringAt(50512))
                        {
                            dataRow[6] = "ToActivateIcon";
                            iconName = "FloatMenuIcon";
                        }
                        else
                        {
                            dataRow[6] = "FloatMenuIcon";
                            iconName = StringDecryptor.GetStringAt(50528);
                        }
                    }
                    else if (i == 7)
                    {
                        // This "icon;ID" string becomes the button Tag. ShowUserDialog and
                        // ToggleUserStateAsync split it and read element 0 as the icon name and
                        // element 1 as the ID.
                        dataRow[7] = (iconName + ";" + stateWraper.ID);
                    }
                    else
                    {
                        dataRow[i] = stateWraper.ID;
                    }
                }

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        #endregion 生成表格数据

        #region 组织加入和删除事件

        /// <summary>
        /// 递归加入下级组织
        /// </summary>
        /// <param name="organization"></param>
        /// <param name="dic"></param>
        private
        void 
        AddChildOrganizations(ContactModel organization, Dictionary<int, List<IOrgItem>> dic)
        {
            // Links children depth-first: from the next level it takes the items whose ParentID is
            // this node's ID, wraps each in a ContactModel, adds it to OrgModelList, created on
            // the first child, and recurses. Recursion stops at a level the dictionary lacks.
            var level = 
            organization.GetOrgLevel() + 1;

            if (dic.ContainsKey(level))
            {
                List
                <IOrgItem> items = 
                dic[level];

                foreach (var item in items)
                {
                    
                    if (item.ParentID != organization.ID)
                    {
                        continue;
                    }

                    ContactModel org = 
                    new ContactModel
                    ((CydebexOrganization)item);

                    if (organization.OrgModelList == null)
                    {
                        organization.OrgModelList = 
                        new CPF.Collection
                        <ContactModel>();
                    }

                    organization.OrgModelList.Add(org);
                    AddChildOrganizations(org, dic);
                }
            }
        }

        /// <summary>
        /// Context-menu delete that asks for confirmation first, then applies the same child and
        /// user checks as DeleteOrganization. On success it takes the node out of its parent and
        /// the managers, then rebuilds and expands the tree from the server before showing the
        /// success message. No selection or a declined confirmation returns early, and finally
        /// still resets the cursor.
        /// </summary>
        private async void DeleteOrganizationAsync(CpfObject sender)
        {
            try
            {
                this.
                Cursor = 
                Cursors.
                Wait;

                ContactModel selectedOrg = 
                this.treeView.SelectedValue as ContactModel;

                if (selectedOrg == null)
                {
                    return;
                }

                var result = 
                await Dialogs3.Notifier.ConfirmAsync(string.Format(StringDecryptor.GetStringAt(53254), selectedOrg.Name)).ConfigureAwait(true);

                if (result != DialogResults.ConfirmResult.Yes)
                {
                    return;
                }

                if (selectedOrg.OrgModelList.Count > 0)
                {
                    UiResources.ShowMessage(StringDecryptor.GetStringAt(41656), "提示");
                }
                else
                {
                    bool hasUsers = 
                    Client2.AppServices.GetChatContext().GetTalkDirectory().HasUserInOrganization(selectedOrg.ID);

                    if (hasUsers)
                    {
                        UiResources.ShowMessage("该单位下有人员记录不可删除，请先删除该单位下所有人员!", "提示");
                    }
                    else
                    {
                        Client2.AppServices.GetChatContext().Session().DeleteOrgItem2(selectedOrg.ID);
                        this.RemoveOrganization(selectedOrg);
                        this.LoadOrganizations();
                        this.ExpandAllOrgItems();
                        UiResources.ShowMessage(StringDecryptor.GetStringAt(53284), "提示");
                    }
                }
            }
            catch (Exception eee)
            {
                AvatarCache.GetLogger().Log(eee, StringDecryptor.GetStringAt(53298), ErrorLevel.Standard);
                UiResources.ShowMessage(eee.Message, "提示");
            }
            finally
            {
                this.
                Cursor = 
                Cursors.
                Arrow;
            }
        }

        /// <summary>
        /// 根据ID移除组织
        /// </summary>
        /// <param name="organizationModel"></param>
        private
        void 
        RemoveOrganization(ContactModel organizationModel)
        {
            // Under LockObj3 it finds the parent through OrgManager and removes the node from the
            // parent's children; a null node or unknown parent returns without changes. Nodes with
            // an unset unit type are also dropped from the parent's list in OrgListManager, others
            // from OrgManager by their own ID.
            lock (this.LockObj3)
            {
                if (organizationModel == null)
                {
                    return;
                }

                ContactModel parentNode = 
                this.FindOrganization(organizationModel.GetParentId());

                if (parentNode == 
                    null)
                {
                    return;
                }

                parentNode.OrgModelList.Remove(organizationModel);

                if (organizationModel.IsUnitTypeUnset())
                {
                    this.OrgListManager.Get(organizationModel.GetParentId())?.Remove(organizationModel);
                }
                else
                {
                    this.OrgManager.Remove(organizationModel.ID);
                }
            }
        }

        /// <summary>
        /// 根据ID在树中查找
        /// </summary>
        /// <param name="orgID"></param>
        /// <returns></returns>
        private ContactModel FindOrganization(string orgID)
        {
            // Looks only in OrgManager, not in the tree; a null ID returns null without a lookup.
            if (orgID == null)
            {
                return null;
            }

            return 
            this.OrgManager.Get(orgID);
        }

        /// <summary>
        /// Opens the rename dialog for the tree's SelectedValue; no selection returns quietly,
        /// errors are shown as messages, and finally resets the cursor.
        /// </summary>
        private async void EditOrganizationAsync(CpfObject sender)
        {
            try
            {
                this.
                Cursor = 
                Cursors.
                Wait;

                ContactModel selectedOrg = 
                this.treeView.SelectedValue as ContactModel;

                if (selectedOrg == null)
                {
                    return;
                }

                OrganizationRenameWindow dlg = 
                new OrganizationRenameWindow(selectedOrg);

                dlg.ShowDialog();
            }
            catch (Exception eee)
            {
                UiResources.ShowMessage(eee.Message, "提示");
            }
            finally
            {
                this.
                Cursor = 
                Cursors.
                Arrow;
            }
        }

        /// <summary>
        /// Reports whether any direct child of orgId in the directory's organization manager
        /// already has exactly orgName; the comparison is ordinal and case-sensitive, and an empty
        /// list gives false.
        /// </summary>
        private
        bool 
        ContainsChildName(string orgId, string orgName)
        {
            List
            <CydebexOrganization> orgs = 
            Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetItems();

            foreach (var org in orgs)
            {
                if (org.ParentID == orgId)
                {
                    if (orgName == org.Name)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Backed by the control's property store under "OrgData"; the grid binds to it one way
        /// with this control as source, so assigning a new list re-renders the rows.
        /// </summary>
        private IList 
        OrgData
        {
            get
            {
                return 
                GetValue<IList>("OrgData");
            }

            set
            {
                SetValue<IList>(value, "OrgData");
            }
        }

        /// <summary>
        /// Sets the page index to 0 and creates the lock and both object managers; the user lists
        /// are created later, in OnInitialized and the loaders.
        /// </summary>
        public
        OrganizationView() : base()
        {
            this.CurrentPageIndex1 = 
            0;
            LockObj3 = 
            new
            object
            ();

            OrgListManager =
            new 
            ObjectManager
            <string, 
             List
             <ContactModel>
             >
            ();

            OrgManager =
            new 
            ObjectManager
            <string, ContactModel
            >
            ();
        }
    }
}
