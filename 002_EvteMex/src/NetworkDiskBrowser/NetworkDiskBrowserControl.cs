/*
 * Shows a remote network disk, or a drive list, as tiles in a WrapListBox whose items come from a
 * TagHolder collection, with a toolbar, a side transfer panel and a status bar. The user ID, the
 * outters and the navigation settings come from Initialize, so it must run before any navigation
 * or file command. Root, parent, refresh and folder double-clicks all end in LoadDirectory, which
 * refills the shared tag list and moves currentDirectoryPath and the path box to the loaded
 * folder. Upload, download, delete, rename and new-folder go through the INDiskOutter and then
 * reload or patch the list. Transfer events from the embedded FileTransferPanel show or hide that
 * panel and write the status icon and text.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using ESBasic.Helpers;
using ESFramework.Boost.NetworkDisk;
using ESFramework.Boost.NetworkDisk.Passive;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.FileTransceiver;
using FileBrowser;
using FileEntries;
using FileTransferUi;
using MemberListUi;
using NameEditDialogs;
using DialogResults;
using System;
using System.Collections.Generic;
using System.IO;
using TagModels;
using WrapListBoxes;

namespace NetworkDiskBrowser
{
    /// <summary>
    /// 文件浏览器。
    /// </summary>
    internal class NetworkDiskBrowserControl : CPF.Controls.Control, INDiskBrowser
    {
        /// <summary>
        /// Items shown by the list box. LoadDirectory clears and refills TagList and then assigns
        /// this holder as the DataContext, so handlers that scan TagList see only the folder
        /// currently loaded.
        /// </summary>
        private TagHolder tagHolder = new TagHolder() { TagList = new CPF.Collection<FileItem>() };
        private WrapListBox fileListBox;
        private FileTransferPanel fileTransferPanel;
        private CPF.Controls.Picture statusPicture;
        private CPF.Controls.TextBlock statusTextBlock;
        private CPF.Controls.TextBlock pathLabel;
        private CPF.Controls.TextBox pathTextBox;

        //icons
        private List<CPF.Drawing.Bitmap> imgList = new List<CPF.Drawing.Bitmap>();

        private CPF.Controls.Panel mainGrid;
        private CPF.Controls.Panel transferPanelHost;
        private CPF.Controls.WrapPanel listWrapPanel;
        private CPF.Controls.ScrollViewer listScrollViewer;
        private CPF.Controls.Button parentButton;
        private CPF.Controls.Button rootButton;
        private CPF.Controls.Button refreshButton;
        private CPF.Controls.Button newFolderButton;
        private CPF.Controls.Button uploadButton;
        private CPF.Controls.Button downloadButton;
        private CPF.Controls.Button deleteButton;
        /// <summary>
        /// Only ever cleared here. DeleteSelected and RenameItem drop it when it matches the
        /// directory and item they are about to change.
        /// </summary>
        private FileEntry pendingEntry = null;
        private INDiskOutter ndiskOutter;
        private IFileOutter fileOutter;
        private string ownerUserID;
        private string downloadFolderPath;
        /// <summary>
        /// True when the root listing came back as a drive list (no DirectoryPath). Combined with a
        /// null currentDirectoryPath, it blocks parent, download and delete at that top level.
        /// </summary>
        private bool showingDriveList = false;
        /// <summary>
        /// Set on the first InitializeComponent call so that a second call cannot build the tree
        /// twice or wire the button handlers twice.
        /// </summary>
        private bool haveBeenAddedEventHandlers = false;
        public bool componentLoaded = false;
        /// <summary>
        /// Never null because the setter maps null to an empty string. A non-empty value makes
        /// GoToRootDirectory start from a null path.
        /// </summary>
        private string netDiskID = "";
        private bool allowUploadFolder = false;
        private bool lockRootDirectory = false;
        /// <summary>
        /// Null means the root listing. Otherwise LoadDirectory keeps it ending with PathSeparator,
        /// so item names can be appended directly to build remote paths.
        /// </summary>
        private string currentDirectoryPath;
        /// <summary>
        /// When false, Connected disables parent, root and refresh, and folder or file
        /// double-clicks are ignored.
        /// </summary>
        private bool connected = true;
        private bool initialized = false;
        private CPF.Controls.Window ownerWindow = null;

        /// <summary>
        /// Raised only when an upload finishes, with the transferred name, after the listing has
        /// been reloaded.
        /// </summary>
        public event Action<string> TransferCompleted;

        public NetworkDiskBrowserControl()
        {
            // The order of these two bitmaps matters. Index 0 is the status icon for started,
            // resumed and completed transfers, and index 1 is the icon for a disrupted transfer.
            imgList.Add(AppResources.ResourceDialogs.LoadResourceBitmap(Resources.StringDecryptor.GetStringAt(39436)));
            imgList.Add(AppResources.ResourceDialogs.LoadResourceBitmap(Resources.StringDecryptor.GetStringAt(39456)));
            InitializeComponent();
        }

        /// <summary>
        /// Builds a grid with three rows (30 px toolbar, list, 30 px status) and two columns (list,
        /// then a 210 px transfer panel). The toolbar spans both columns. Outside design mode it
        /// then looks up the named parts, wires the buttons and the transfer-panel events, and
        /// hides the transfer panel.
        /// </summary>
        protected override void InitializeComponent()
        {
            if (haveBeenAddedEventHandlers)
            {
                return;
            }

            haveBeenAddedEventHandlers = true;
            this.DataContext = null;
            this.Size = CPF.SizeField.Fill;
            {
                CPF.ViewFill BackgroundPrivate = (CPF.ViewFill)Resources.StringDecryptor.GetStringAt(3522);
                CPF.ViewFill BorderFillPrivate = (CPF.ViewFill)Resources.StringDecryptor.GetStringAt(4364);
                Background = (CPF.ViewFill)null;
                BorderFill = (CPF.ViewFill)Resources.StringDecryptor.GetStringAt(7364);
                float left = 2f;
                float top = 2f;
                float right = 2f;
                float bottom = 2f;
                BorderThickness = new CPF.Thickness(ref left, ref top, ref right, ref bottom);
                BorderType = CPF.Controls.BorderType.BorderThickness;
                CPF.UIElementCollection rootChildren = this.Children;
                {
                    #region Panel

                    CPF.Controls.Panel rootPanel = new CPF.Controls.Panel();
                    rootPanel.ClipToBounds = true;
                    rootPanel.Background = (CPF.ViewFill)Resources.StringDecryptor.GetStringAt(3522);
                    rootPanel.MarginRight = (CPF.FloatField)0f;
                    rootPanel.Width = (CPF.FloatField)Resources.StringDecryptor.GetStringAt(3154);
                    rootPanel.Height = (CPF.FloatField)Resources.StringDecryptor.GetStringAt(3154);
                    CPF.UIElementCollection rootPanelChildren = rootPanel.Children;
                    {
                        #region Grid

                        CPF.Controls.Grid layoutGrid = new CPF.Controls.Grid();
                        layoutGrid.Size = CPF.SizeField.Fill;
                        layoutGrid.MarginBottom = (CPF.FloatField)0;
                        layoutGrid.Background = (CPF.ViewFill)Resources.StringDecryptor.GetStringAt(3522);
                        layoutGrid.ColumnDefinitions.Add(new CPF.Controls.ColumnDefinition());
                        layoutGrid.ColumnDefinitions.Add(new CPF.Controls.ColumnDefinition() { Width = 210 });
                        layoutGrid.RowDefinitions.Add(new CPF.Controls.RowDefinition() { Height = 30 });
                        layoutGrid.RowDefinitions.Add(new CPF.Controls.RowDefinition());
                        layoutGrid.RowDefinitions.Add(new CPF.Controls.RowDefinition() { Height = 30 });
                        CPF.UIElementCollection gridChildren = layoutGrid.Children;
                        {
                            #region WrapPanel

                            CPF.Controls.WrapPanel toolbarPanel = new CPF.Controls.WrapPanel() { Width = (CPF.FloatField)Resources.StringDecryptor.GetStringAt(3154) };

                            toolbarPanel.Children.Add<CPF.Controls.TextBlock>(new CPF.Controls.TextBlock() { Name = Resources.StringDecryptor.GetStringAt(9486), PresenterFor = (CPF.UIElement)this, MarginTop = (CPF.FloatField)7, Text = Resources.StringDecryptor.GetStringAt(9528), MarginLeft = (CPF.FloatField)10 });
                            toolbarPanel.Children.Add<CPF.Controls.TextBox>(new CPF.Controls.TextBox() { Name = Resources.StringDecryptor.GetStringAt(9536), PresenterFor = (CPF.UIElement)this, MarginLeft = (CPF.FloatField)2, MarginTop = (CPF.FloatField)2, IsReadOnly = true, Classes = (CPF.Classes)Resources.StringDecryptor.GetStringAt(9556), Width = (CPF.FloatField)400, Height = (CPF.FloatField)23, VScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden });
                            CPF.UIElementCollection toolbarChildren = toolbarPanel.Children;
                            {
                                #region Button

                                CPF.Controls.Button parentDirButton = new CPF.Controls.Button();
                                parentDirButton.Name = Resources.StringDecryptor.GetStringAt(9588);
                                parentDirButton.PresenterFor = (CPF.UIElement)this;
                                parentDirButton.Classes = (CPF.Classes)Resources.StringDecryptor.GetStringAt(9636);
                                parentDirButton.MarginLeft = (CPF.FloatField)10;
                                parentDirButton.MarginTop = (CPF.FloatField)5;
                                parentDirButton.Cursor = (CPF.Cursor)CPF.Cursors.Hand;
                                parentDirButton.ToolTip = (object)Resources.StringDecryptor.GetStringAt(9666);
                                parentDirButton.Width = (CPF.FloatField)20;
                                parentDirButton.Height = (CPF.FloatField)20;
                                parentDirButton.Content = (object)new CPF.Controls.Picture() { Stretch = CPF.Controls.Stretch.Fill, Size = CPF.SizeField.Fill, Source = (object)Resources.StringDecryptor.GetStringAt(9678) };
                                toolbarChildren.Add<CPF.Controls.Button>(parentDirButton);

                                #endregion

                                #region Button

                                CPF.Controls.Button rootDirButton = new CPF.Controls.Button();
                                rootDirButton.Name = Resources.StringDecryptor.GetStringAt(9778);
                                rootDirButton.PresenterFor = (CPF.UIElement)this;
                                rootDirButton.Classes = (CPF.Classes)Resources.StringDecryptor.GetStringAt(9636);
                                rootDirButton.MarginLeft = (CPF.FloatField)10;
                                rootDirButton.MarginTop = (CPF.FloatField)5;
                                rootDirButton.Cursor = (CPF.Cursor)CPF.Cursors.Hand;
                                rootDirButton.ToolTip = (object)Resources.StringDecryptor.GetStringAt(9822);
                                rootDirButton.Width = (CPF.FloatField)20;
                                rootDirButton.Height = (CPF.FloatField)20;
                                rootDirButton.Content = (object)new CPF.Controls.Picture() { Size = CPF.SizeField.Fill, Source = (object)Resources.StringDecryptor.GetStringAt(9832) };
                                toolbarChildren.Add<CPF.Controls.Button>(rootDirButton);

                                #endregion

                                #region Button

                                CPF.Controls.Button refreshListButton = new CPF.Controls.Button();
                                refreshListButton.Name = Resources.StringDecryptor.GetStringAt(9932);
                                refreshListButton.PresenterFor = (CPF.UIElement)this;
                                refreshListButton.Classes = (CPF.Classes)Resources.StringDecryptor.GetStringAt(9636);
                                refreshListButton.MarginLeft = (CPF.FloatField)10;
                                refreshListButton.MarginTop = (CPF.FloatField)5;
                                refreshListButton.Cursor = (CPF.Cursor)CPF.Cursors.Hand;
                                refreshListButton.ToolTip = (object)Resources.StringDecryptor.GetStringAt(9982);
                                refreshListButton.Width = (CPF.FloatField)20;
                                refreshListButton.Height = (CPF.FloatField)20;
                                refreshListButton.Content = (object)new CPF.Controls.Picture() { Stretch = CPF.Controls.Stretch.Fill, Size = CPF.SizeField.Fill, Source = (object)Resources.StringDecryptor.GetStringAt(9994) };
                                toolbarChildren.Add<CPF.Controls.Button>(refreshListButton);

                                #endregion

                                #region Button

                                CPF.Controls.Button createFolderButton = new CPF.Controls.Button();
                                createFolderButton.Name = Resources.StringDecryptor.GetStringAt(39478);
                                createFolderButton.PresenterFor = (CPF.UIElement)this;
                                createFolderButton.Classes = (CPF.Classes)Resources.StringDecryptor.GetStringAt(9636);
                                createFolderButton.MarginLeft = (CPF.FloatField)10;
                                createFolderButton.MarginTop = (CPF.FloatField)5;
                                createFolderButton.Cursor = (CPF.Cursor)CPF.Cursors.Hand;
                                createFolderButton.ToolTip = (object)Resources.StringDecryptor.GetStringAt(39540);
                                createFolderButton.Width = (CPF.FloatField)20;
                                createFolderButton.Height = (CPF.FloatField)20;
                                createFolderButton.Content = (object)new CPF.Controls.Picture() { Stretch = CPF.Controls.Stretch.Fill, Size = CPF.SizeField.Fill, Source = (object)Resources.StringDecryptor.GetStringAt(39554) };
                                toolbarChildren.Add<CPF.Controls.Button>(createFolderButton);

                                #endregion

                                #region Button

                                CPF.Controls.Button uploadFileButton = new CPF.Controls.Button();
                                uploadFileButton.Name = Resources.StringDecryptor.GetStringAt(39660);
                                uploadFileButton.PresenterFor = (CPF.UIElement)this;
                                uploadFileButton.Classes = (CPF.Classes)Resources.StringDecryptor.GetStringAt(9636);
                                uploadFileButton.MarginLeft = (CPF.FloatField)10;
                                uploadFileButton.MarginTop = (CPF.FloatField)5;
                                uploadFileButton.Cursor = (CPF.Cursor)CPF.Cursors.Hand;
                                uploadFileButton.ToolTip = (object)Resources.StringDecryptor.GetStringAt(39716);
                                uploadFileButton.Width = (CPF.FloatField)20;
                                uploadFileButton.Height = (CPF.FloatField)20;
                                uploadFileButton.Content = (object)new CPF.Controls.Picture() { Stretch = CPF.Controls.Stretch.Fill, Size = CPF.SizeField.Fill, Source = (object)Resources.StringDecryptor.GetStringAt(39724) };
                                toolbarChildren.Add<CPF.Controls.Button>(uploadFileButton);

                                #endregion

                                #region Button

                                CPF.Controls.Button downloadFileButton = new CPF.Controls.Button();
                                downloadFileButton.Name = Resources.StringDecryptor.GetStringAt(39828);
                                downloadFileButton.PresenterFor = (CPF.UIElement)this;
                                downloadFileButton.Classes = (CPF.Classes)Resources.StringDecryptor.GetStringAt(9636);
                                downloadFileButton.MarginLeft = (CPF.FloatField)10;
                                downloadFileButton.MarginTop = (CPF.FloatField)5;
                                downloadFileButton.Cursor = (CPF.Cursor)CPF.Cursors.Hand;
                                downloadFileButton.ToolTip = (object)Resources.StringDecryptor.GetStringAt(39880);
                                downloadFileButton.Width = (CPF.FloatField)20;
                                downloadFileButton.Height = (CPF.FloatField)20;
                                downloadFileButton.Content = (object)new CPF.Controls.Picture() { Stretch = CPF.Controls.Stretch.Fill, Size = CPF.SizeField.Fill, Source = (object)Resources.StringDecryptor.GetStringAt(39888) };
                                toolbarChildren.Add<CPF.Controls.Button>(downloadFileButton);

                                #endregion

                                #region Button

                                CPF.Controls.Button deleteItemButton = new CPF.Controls.Button();
                                deleteItemButton.Name = Resources.StringDecryptor.GetStringAt(39996);
                                deleteItemButton.PresenterFor = (CPF.UIElement)this;
                                deleteItemButton.Classes = (CPF.Classes)Resources.StringDecryptor.GetStringAt(9636);
                                deleteItemButton.MarginLeft = (CPF.FloatField)10;
                                deleteItemButton.MarginTop = (CPF.FloatField)5;
                                deleteItemButton.Cursor = (CPF.Cursor)CPF.Cursors.Hand;
                                deleteItemButton.ToolTip = (object)Resources.StringDecryptor.GetStringAt(19438);
                                deleteItemButton.Width = (CPF.FloatField)20;
                                deleteItemButton.Height = (CPF.FloatField)20;
                                deleteItemButton.Content = (object)new CPF.Controls.Picture() { Stretch = CPF.Controls.Stretch.Fill, Size = CPF.SizeField.Fill, Source = (object)Resources.StringDecryptor.GetStringAt(40044) };
                                toolbarChildren.Add<CPF.Controls.Button>(deleteItemButton);

                                #endregion
                            }

                            toolbarPanel.Size = CPF.SizeField.Fill;
                            toolbarPanel.Attacheds.Add<int>(CPF.Controls.Grid.ColumnSpan, 2);
                            toolbarPanel.Attacheds.Add<int>(CPF.Controls.Grid.RowIndex, 0);
                            gridChildren.Add<CPF.Controls.WrapPanel>(toolbarPanel);

                            #endregion

                            #region ScrollViewer

                            CPF.Controls.ScrollViewer scrollViewer = new CPF.Controls.ScrollViewer();
                            scrollViewer.Name = Resources.StringDecryptor.GetStringAt(10092);
                            scrollViewer.PresenterFor = (CPF.UIElement)this;
                            scrollViewer.BorderFill = (CPF.ViewFill)Resources.StringDecryptor.GetStringAt(10120);
                            left = 1f;
                            top = 1f;
                            right = 1f;
                            bottom = 1f;
                            scrollViewer.BorderThickness = new CPF.Thickness(ref left, ref top, ref right, ref bottom);
                            scrollViewer.BorderType = CPF.Controls.BorderType.BorderThickness;
                            scrollViewer.Width = (CPF.FloatField)Resources.StringDecryptor.GetStringAt(10146);
                            scrollViewer.Height = (CPF.FloatField)Resources.StringDecryptor.GetStringAt(10146);
                            {
                                #region WrapPanel

                                CPF.Controls.WrapPanel itemsWrapPanel = new CPF.Controls.WrapPanel();
                                itemsWrapPanel.Name = Resources.StringDecryptor.GetStringAt(10156);
                                itemsWrapPanel.PresenterFor = (CPF.UIElement)this;
                                itemsWrapPanel.Width = (CPF.FloatField)Resources.StringDecryptor.GetStringAt(3154);
                                itemsWrapPanel.MarginTop = (CPF.FloatField)0;
                                {
                                    #region WrapListBox

                                    WrapListBox itemsListBox = new WrapListBox();
                                    itemsListBox.Name = Resources.StringDecryptor.GetStringAt(10178);
                                    itemsListBox.PresenterFor = (CPF.UIElement)this;
                                    itemsListBox.Size = CPF.SizeField.Fill;
                                    {
                                        #region AvatarTileItem

                                        AvatarTileItem itemTemplate = new AvatarTileItem();
                                        {
                                            #region DoubleClick

                                            itemTemplate.Commands.Add(Resources.StringDecryptor.GetStringAt(16128), new Action<CPF.CpfObject, object>(FileItem_DoubleClick));

                                            #endregion
                                        }

                                        ContextMenu itemContextMenu = new ContextMenu();
                                        {
                                            MenuItem renameMenuItem = new MenuItem() { Header = Resources.StringDecryptor.GetStringAt(40148) };
                                            renameMenuItem.Commands.Add(Resources.StringDecryptor.GetStringAt(3344), new Action<CPF.CpfObject, object>(RenameMenuItem_Click));

                                            MenuItem downloadMenuItem = new MenuItem() { Header = Resources.StringDecryptor.GetStringAt(39880) };
                                            downloadMenuItem.Commands.Add(Resources.StringDecryptor.GetStringAt(3344), new Action<CPF.CpfObject, object>(DownloadMenuItem_Click));

                                            MenuItem deleteMenuItem = new MenuItem() { Header = Resources.StringDecryptor.GetStringAt(19438) };
                                            deleteMenuItem.Commands.Add(Resources.StringDecryptor.GetStringAt(3344), new Action<CPF.CpfObject, object>(DeleteMenuItem_Click));

                                            itemContextMenu.Items = new CPF.UIElement[]
                                            {
                                                renameMenuItem,
                                                downloadMenuItem,
                                                deleteMenuItem,
                                            };
                                        }

                                        itemTemplate.ContextMenu = itemContextMenu;
                                        itemsListBox.ItemTemplate = (CPF.UIElementTemplate<CPF.Controls.ListBoxItem>)(CPF.Controls.ListBoxItem)itemTemplate;

                                        #endregion
                                    }

                                    itemsListBox.Bindings.Add(Resources.StringDecryptor.GetStringAt(8232), Resources.StringDecryptor.GetStringAt(10196), null, CPF.BindingMode.TwoWay);
                                    itemsWrapPanel.Children.Add<WrapListBox>(itemsListBox);

                                    #endregion
                                }

                                scrollViewer.Content = (object)itemsWrapPanel;

                                #endregion
                            }

                            scrollViewer.Attacheds.Add<int>(CPF.Controls.Grid.ColumnIndex, 0);
                            scrollViewer.Attacheds.Add<int>(CPF.Controls.Grid.RowIndex, 1);
                            gridChildren.Add<CPF.Controls.ScrollViewer>(scrollViewer);

                            #endregion

                            #region Panel

                            CPF.Controls.Panel transferHostPanel = new CPF.Controls.Panel() { Name = Resources.StringDecryptor.GetStringAt(40158), PresenterFor = (CPF.UIElement)this, Size = CPF.SizeField.Fill, Background = (CPF.ViewFill)Resources.StringDecryptor.GetStringAt(3522), Visibility = CPF.Visibility.Visible };
                            {
                                #region FileTransferPanel

                                transferHostPanel.Children.Add<FileTransferPanel>(new FileTransferPanel() { Name = Resources.StringDecryptor.GetStringAt(7952), PresenterFor = (CPF.UIElement)this, Size = CPF.SizeField.Fill });

                                #endregion
                            }

                            transferHostPanel.Attacheds.Add<int>(CPF.Controls.Grid.RowIndex, 1);
                            transferHostPanel.Attacheds.Add<int>(CPF.Controls.Grid.ColumnIndex, 1);
                            gridChildren.Add<CPF.Controls.Panel>(transferHostPanel);

                            #endregion

                            #region Panel

                            CPF.Controls.Panel statusPanel = new CPF.Controls.Panel();
                            {
                                #region Picture

                                statusPanel.Children.Add<CPF.Controls.Picture>(new CPF.Controls.Picture() { Name = Resources.StringDecryptor.GetStringAt(40204), PresenterFor = (CPF.UIElement)this, Width = (CPF.FloatField)20, Height = (CPF.FloatField)20, MarginLeft = (CPF.FloatField)10, Stretch = CPF.Controls.Stretch.Fill, Source = (object)Resources.StringDecryptor.GetStringAt(40250) });

                                #endregion

                                #region TextBlock

                                statusPanel.Children.Add<CPF.Controls.TextBlock>(new CPF.Controls.TextBlock() { Name = Resources.StringDecryptor.GetStringAt(40342), PresenterFor = (CPF.UIElement)this, MarginLeft = (CPF.FloatField)40, MarginTop = (CPF.FloatField)7, Text = Resources.StringDecryptor.GetStringAt(40382) });

                                #endregion
                            }

                            statusPanel.Size = CPF.SizeField.Fill;
                            statusPanel.Attacheds.Add<int>(CPF.Controls.Grid.ColumnIndex, 0);
                            statusPanel.Attacheds.Add<int>(CPF.Controls.Grid.RowIndex, 2);
                            gridChildren.Add<CPF.Controls.Panel>(statusPanel);

                            #endregion
                        }

                        layoutGrid.Attacheds.Add<int>(CPF.Controls.Grid.ColumnIndex, 0);
                        layoutGrid.Attacheds.Add<int>(CPF.Controls.Grid.RowIndex, 1);
                        rootPanelChildren.Add<CPF.Controls.Grid>(layoutGrid);

                        #endregion
                    }

                    rootChildren.Add<CPF.Controls.Panel>(rootPanel);

                    #endregion
                }

                if (!DesignMode)
                {
                    listScrollViewer = FindPresenterByName<CPF.Controls.ScrollViewer>(Resources.StringDecryptor.GetStringAt(10092));
                    listWrapPanel = FindPresenterByName<CPF.Controls.WrapPanel>(Resources.StringDecryptor.GetStringAt(10156));
                    fileListBox = FindPresenterByName<WrapListBox>(Resources.StringDecryptor.GetStringAt(10178));
                    pathLabel = FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(9486));
                    pathTextBox = FindPresenterByName<CPF.Controls.TextBox>(Resources.StringDecryptor.GetStringAt(9536));
                    statusPicture = FindPresenterByName<CPF.Controls.Picture>(Resources.StringDecryptor.GetStringAt(40204));
                    statusTextBlock = FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(40342));
                    mainGrid = FindPresenterByName<CPF.Controls.Grid>(Resources.StringDecryptor.GetStringAt(40390));
                    transferPanelHost = FindPresenterByName<CPF.Controls.Panel>(Resources.StringDecryptor.GetStringAt(40158));
                    parentButton = FindPresenterByName<CPF.Controls.Button>(Resources.StringDecryptor.GetStringAt(9588));
                    parentButton.Click += ParentButton_Click;
                    rootButton = FindPresenterByName<CPF.Controls.Button>(Resources.StringDecryptor.GetStringAt(9778));
                    rootButton.Click += RootButton_Click;
                    refreshButton = FindPresenterByName<CPF.Controls.Button>(Resources.StringDecryptor.GetStringAt(9932));
                    refreshButton.Click += RefreshButton_Click;
                    newFolderButton = FindPresenterByName<CPF.Controls.Button>(Resources.StringDecryptor.GetStringAt(39478));
                    newFolderButton.Click += NewFolderButton_Click;
                    uploadButton = FindPresenterByName<CPF.Controls.Button>(Resources.StringDecryptor.GetStringAt(39660));
                    uploadButton.Click += UploadButton_Click;
                    downloadButton = FindPresenterByName<CPF.Controls.Button>(Resources.StringDecryptor.GetStringAt(39828));
                    downloadButton.Click += DownloadButton_Click;
                    deleteButton = FindPresenterByName<CPF.Controls.Button>(Resources.StringDecryptor.GetStringAt(39996));
                    deleteButton.Click += DeleteButton_Click;
                    ShowTransferPanel(false);
                    fileTransferPanel = FindPresenterByName<FileTransferPanel>(Resources.StringDecryptor.GetStringAt(7952));
                    fileTransferPanel.FileTransStarted += OnTransferStarted;
                    fileTransferPanel.AllTaskFinished += OnAllTransfersFinished;
                    fileTransferPanel.FileResumedTransStarted += OnTransferUpdated;
                    fileTransferPanel.FileTransCompleted += OnTransferCompleted;
                    fileTransferPanel.FileTransDisruptted += OnTransferDisruptted;
                }

                componentLoaded = true;
            }
        }

        /// <summary>
        /// The list is always in column 0. With the panel hidden the list spans both columns and
        /// takes the full width; while a transfer runs it shrinks to column 0 so the panel can show
        /// in column 1.
        /// </summary>
        void ShowTransferPanel(bool isTransfering)
        {
            if (!isTransfering)
            {
                transferPanelHost.Visibility = CPF.Visibility.Hidden;
                CPF.Controls.Grid.ColumnSpan(listScrollViewer, 2);
            }
            else
            {
                transferPanelHost.Visibility = CPF.Visibility.Visible;
                CPF.Controls.Grid.ColumnSpan(listScrollViewer, 1);
            }
        }

        void DeleteButton_Click(object sender, CPF.RoutedEventArgs e)
        {
            DeleteSelected();
        }

        void DownloadButton_Click(object sender, CPF.RoutedEventArgs e)
        {
            // At the top level, where nothing is downloadable, or when no tile is selected, the
            // click does nothing.
            if (((showingDriveList || IsPersonalDisk) && (currentDirectoryPath == null)) || (fileListBox.SelectedValue == null)) return;

            FileItem tag = fileListBox.SelectedValue as FileItem;
            DownloadItem(tag.Name, tag.IsFile);
        }

        /// <summary>
        /// Takes only the first chosen file. Before sending, it checks for a name clash and, on a
        /// personal disk, for quota; any exception is shown as a message.
        /// </summary>
        async void UploadButton_Click(object sender, CPF.RoutedEventArgs e)
        {
            try
            {
                string[] fileList = await AppResources.ResourceDialogs.ShowOpenDialog(ownerWindow, Resources.StringDecryptor.GetStringAt(52620), false);
                if ((fileList == null) || (fileList.Length == 0))
                {
                    return;
                }

                string srcFile = fileList[0];
                string destFile = FileHelper.GetFileNameNoPath(srcFile);

                // The clash check ignores case and looks only at files in the loaded folder. It
                // asks for confirmation once for each matching tile, and any answer other than Yes
                // cancels the upload.
                foreach (FileItem tag in tagHolder.TagList)
                {
                    if (tag == null) continue;
                    if (tag.IsFile && (tag.Name.ToLower() == destFile.ToLower()))
                    {
                        string tips = string.Format(Resources.StringDecryptor.GetStringAt(52552), destFile);
                        if (await Dialogs3.Notifier.ConfirmAsync(tips) != ConfirmResult.Yes) return;
                    }
                }

                if (IsPersonalDisk)
                {
                    ulong selectedFileSize = FileHelper.GetFileSize(srcFile);
                    NetworkDiskState ndsParent = ndiskOutter.GetNetworkDiskState(netDiskID);
                    // Free space is TotalSize minus SizeUsed. For example, with 100 MB total and
                    // 90 MB used, 10 MB is free, so a 12 MB file is refused with both sizes shown.
                    ulong availSizeParent = ndsParent.TotalSize - ndsParent.SizeUsed;
                    if (availSizeParent < selectedFileSize)
                    {
                        Dialogs3.Notifier.ShowMessage(string.Format(Resources.StringDecryptor.GetStringAt(52642), PublicHelper.GetSizeString(availSizeParent), PublicHelper.GetSizeString(selectedFileSize)));
                        return;
                    }
                }

                // The remote target is the current path plus the bare file name. At the root,
                // where currentDirectoryPath is null, C# concatenation yields just the name.
                ndiskOutter.Upload(ownerUserID, netDiskID, srcFile, currentDirectoryPath + destFile);
            }
            catch (Exception ae)
            {
                Dialogs3.Notifier.ShowMessage(ae.Message);
            }
        }

        /// <summary>
        /// Creates a folder under a unique default name in the current directory and adds it to the
        /// list locally, without a reload.
        /// </summary>
        void NewFolderButton_Click(object sender, CPF.RoutedEventArgs e)
        {
            try
            {
                //Find a non-existing name.
                string testName = Resources.StringDecryptor.GetStringAt(39540);
                // Tries the base name, then the base name plus 1, plus 2, and so on, comparing
                // only against folders. With folders X and X1 present, it picks X2; a file named X
                // does not count as a clash.
                for (int i = 1; ; i++)
                {
                    bool found = false;
                    foreach (FileItem tag in tagHolder.TagList)
                    {
                        if (tag == null) continue;
                        if ((!tag.IsFile) && (testName == tag.Name)) found = true;
                    }

                    if (found)
                    {
                        testName = Resources.StringDecryptor.GetStringAt(39540) + i;
                        continue;
                    }
                    break;
                }

                // The finally block puts back the arrow cursor whether creation succeeds or
                // throws.
                this.Cursor = new CPF.Cursor(CPF.Cursors.Wait);

                ndiskOutter.CreateDirectory(ownerUserID, netDiskID, currentDirectoryPath, testName);

                // Size 0, the local time and IsFile false stand in for the server's values until
                // the next reload.
                FileItem newFolder = new FileItem(testName, 0, DateTime.Now, false);
                InsertTag(newFolder);
            }
            catch (Exception ae)
            {
                Dialogs3.Notifier.ShowMessage(ae.Message);
            }
            finally
            {
                this.Cursor = (CPF.Cursor)CPF.Cursors.Arrow;
            }
        }

        void RefreshButton_Click(object sender, CPF.RoutedEventArgs e)
        {
            LoadDirectory(currentDirectoryPath, true);
        }

        void RootButton_Click(object sender, CPF.RoutedEventArgs e)
        {
            GoToRootDirectory();
        }

        void ParentButton_Click(object sender, CPF.RoutedEventArgs e)
        {
            GoToParentDirectory();
        }

        /// <summary>
        /// Removes the trailing separator and cuts at the last separator that remains. Taking '/'
        /// as the separator, a/b/c/ becomes a/b/. When no separator is left, or DirectoryInfo
        /// reports no parent, it goes to the root instead.
        /// </summary>
        void GoToParentDirectory()
        {
            try
            {
                // At the top level there is nothing above. A null path that gets past this check
                // makes the DirectoryInfo constructor throw, and that exception only reaches the
                // catch below.
                if ((showingDriveList || IsPersonalDisk) && (currentDirectoryPath == null))
                {
                    return;
                }

                DirectoryInfo di = new DirectoryInfo(currentDirectoryPath);
                string path = currentDirectoryPath.Substring(0, currentDirectoryPath.Length - 1);
                if ((di.Parent == null) || (!path.Contains(AppResources.ResourceDialogs.PathSeparator)))
                {
                    GoToRootDirectory();
                    return;
                }

                int idx = path.LastIndexOf(AppResources.ResourceDialogs.PathSeparator);
                string parentPath = path.Substring(0, idx) + AppResources.ResourceDialogs.PathSeparator.ToString();
                LoadDirectory(parentPath, true);
            }
            catch (Exception ae)
            {
                // Failures here are only logged, not shown to the user.
                Assets.AvatarCache.LogCaller(ae);
            }
        }

        /// <summary>
        /// Asks for a local target in a save dialog, whose title depends on file or folder. If the
        /// target already exists it asks before overwriting, then requests the download of
        /// currentDirectoryPath plus the name.
        /// </summary>
        async void DownloadItem(string fileOrDirName, bool isFile)
        {
            string dir = Resources.StringDecryptor.GetStringAt(52494);
            if (!isFile)
            {
                dir = Resources.StringDecryptor.GetStringAt(52522);
            }
            // The rest of this method continues on the UI thread.
            string path = await AppResources.ResourceDialogs.ShowSaveFileDialog(ownerWindow, dir, fileOrDirName);
            if (string.IsNullOrEmpty(path)) return;

            if (System.IO.File.Exists(path) || System.IO.Directory.Exists(path))
            {
                string msg = string.Format(Resources.StringDecryptor.GetStringAt(52552), FileHelper.GetFileNameNoPath(path));
                if (await Dialogs3.Notifier.ConfirmAsync(msg) != ConfirmResult.Yes) return;
            }

            OperationResult or = ndiskOutter.Download(ownerUserID, netDiskID, currentDirectoryPath + fileOrDirName, path, isFile);
            // On failure it shows the error and reloads the folder, because the remote item may
            // have changed.
            if (!or.Succeed)
            {
                Dialogs3.Notifier.ShowMessage(or.ErrorMessage);
                LoadDirectory(currentDirectoryPath, true);
            }
        }

        /// <summary>
        /// Deletes only the selected tile after a confirmation whose wording depends on file or
        /// folder. It then reloads the folder whether or not the delete succeeded.
        /// </summary>
        async void DeleteSelected()
        {
            try
            {
                if (((showingDriveList || IsPersonalDisk) && (currentDirectoryPath == null)) || (fileListBox.SelectedValue == null)) return;

                FileItem tag = fileListBox.SelectedValue as FileItem;

                string tips = string.Format(Resources.StringDecryptor.GetStringAt(52448), tag.IsFile ? Resources.StringDecryptor.GetStringAt(8740) : Resources.StringDecryptor.GetStringAt(52484), tag.Name);
                if (await Dialogs3.Notifier.ConfirmAsync(tips) != ConfirmResult.Yes) return;

                if (pendingEntry != null && currentDirectoryPath == pendingEntry.GetName() && tag.Name == pendingEntry.GetPath())
                {
                    pendingEntry = null;
                }

                List<string> fileList = new List<string>();
                List<string> folderList = new List<string>();

                // The outter takes separate file and folder name lists, so the single item goes
                // into the list that matches its IsFile.
                if (tag.IsFile) fileList.Add(tag.Name);
                else folderList.Add(tag.Name);

                OperationResult or = ndiskOutter.Delete(ownerUserID, netDiskID, currentDirectoryPath, fileList, folderList);
                if (!or.Succeed)
                {
                    Dialogs3.Notifier.ShowMessage(or.ErrorMessage);
                }

                LoadDirectory(currentDirectoryPath, true);
            }
            catch (Exception ex)
            {
                Dialogs3.Notifier.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Builds a base message from the name and direction, then appends a suffix for the listed
        /// disruption types; any other type gets no suffix. It shows the icon at index 1.
        /// </summary>
        void OnTransferDisruptted(string name, bool isUpload, FileTransDisrupttedType disrupttedType, string cause)
        {
            string msg = string.Format(Resources.StringDecryptor.GetStringAt(40418), name, isUpload ? Resources.StringDecryptor.GetStringAt(39716) : Resources.StringDecryptor.GetStringAt(39880));
            if (disrupttedType == FileTransDisrupttedType.ActiveCancel)
            {
                msg += Resources.StringDecryptor.GetStringAt(40442);
            }
            else if (disrupttedType == FileTransDisrupttedType.DestCancel)
            {
                msg += Resources.StringDecryptor.GetStringAt(40470);
            }
            else if (disrupttedType == FileTransDisrupttedType.DestOffline)
            {
                msg += Resources.StringDecryptor.GetStringAt(40500);
            }
            else if (disrupttedType == FileTransDisrupttedType.SelfOffline)
            {
                msg += Resources.StringDecryptor.GetStringAt(40524);
            }
            else if (disrupttedType == FileTransDisrupttedType.RejectAccepting)
            {
                msg += Resources.StringDecryptor.GetStringAt(40546);
            }
            else if (disrupttedType == FileTransDisrupttedType.InnerError)
            {
                msg += Resources.StringDecryptor.GetStringAt(40570);
            }
            else if (disrupttedType == FileTransDisrupttedType.NetworkSpeedSlow)
            {
                msg += Resources.StringDecryptor.GetStringAt(40590);
            }

            statusPicture.Source = imgList[1];
            statusTextBlock.Text = string.Format(Resources.StringDecryptor.GetStringAt(76), System.DateTime.Now.ToString(), msg);
        }

        /// <summary>
        /// Downloads only update the status line. For uploads it waits 500 ms on the thread that
        /// raised the event, reloads the folder with errors suppressed, and then raises
        /// TransferCompleted.
        /// </summary>
        void OnTransferCompleted(string name, bool isUpload, string msg, bool isServerEnd)
        {
            statusPicture.Source = imgList[0];
            string dirOrFile = string.Format(Resources.StringDecryptor.GetStringAt(8076), name, isUpload ? Resources.StringDecryptor.GetStringAt(39716) : Resources.StringDecryptor.GetStringAt(39880));
            statusTextBlock.Text = string.Format(Resources.StringDecryptor.GetStringAt(76), System.DateTime.Now.ToString(), dirOrFile);
            if (isUpload)
            {
                System.Threading.Thread.Sleep(500);
                LoadDirectory(currentDirectoryPath, false);
                if (TransferCompleted != null)
                {
                    TransferCompleted(name);
                }
            }
        }

        /// <summary>
        /// Used for a resumed transfer. Unlike the other handlers, it puts the timestamp into the
        /// format string itself.
        /// </summary>
        void OnTransferUpdated(string name, bool isUpload)
        {
            statusPicture.Source = imgList[0];
            string dirOrFile = string.Format(Resources.StringDecryptor.GetStringAt(40622), System.DateTime.Now.ToString(), name, isUpload ? Resources.StringDecryptor.GetStringAt(39716) : Resources.StringDecryptor.GetStringAt(39880));
            statusTextBlock.Text = dirOrFile;
        }

        /// <summary>
        /// Fires when the panel has no tasks left, so the list regains the full width.
        /// </summary>
        void OnAllTransfersFinished()
        {
            ShowTransferPanel(false);
        }

        /// <summary>
        /// Shows the transfer panel first, so the list shrinks before the status text changes.
        /// </summary>
        void OnTransferStarted(string name, bool isUpload)
        {
            ShowTransferPanel(true);
            statusPicture.Source = imgList[0];
            string dirOrFile = string.Format(Resources.StringDecryptor.GetStringAt(40666), name, isUpload ? Resources.StringDecryptor.GetStringAt(39716) : Resources.StringDecryptor.GetStringAt(39880));
            statusTextBlock.Text = string.Format(Resources.StringDecryptor.GetStringAt(76), System.DateTime.Now.ToString(), dirOrFile);
        }

        /// <summary>
        /// 指示文件夹列表或文件列表发生了更新。
        /// </summary>
        void LoadDirectory(string dirPath, bool showErrorOnException)
        {
            // Does nothing before Initialize has set ownerUserID. The list is cleared first, so a
            // null or invalid result leaves an empty list with an error message.
            // currentDirectoryPath and the path box change only when the result is valid.
            if (ownerUserID == null)
            {
                return;
            }
            try
            {
                tagHolder.TagList.Clear();
                SharedDirectory sd = ndiskOutter.GetSharedDirectory(ownerUserID, netDiskID, dirPath);
                if (sd == null)
                {
                    Dialogs3.Notifier.ShowMessage(Resources.StringDecryptor.GetStringAt(40690));
                }
                else if (!sd.Valid)
                {
                    Dialogs3.Notifier.ShowMessage(sd.Exception);
                }
                else
                {
                    if (dirPath == null)
                    {
                        // The drive-list flag is recomputed only when the root is requested, so
                        // listings of subfolders never change it.
                        showingDriveList = (sd.DirectoryPath == null);
                    }

                    //驱动器列表
                    if (sd.DirectoryPath == null)
                    {
                        // Drives are sorted before insertion. A drive with no volume label shows
                        // its name in the tooltip instead.
                        sd.DriveList.Sort();
                        foreach (DiskDrive dd in sd.DriveList)
                        {
                            FileItem tag = new FileItem(dd.Name, 0, System.DateTime.Now, false);
                            string volumeName = dd.VolumeLabel;
                            if ((volumeName == null) || (volumeName.Length == 0))
                            {
                                volumeName = dd.Name;
                            }
                            tag.ToolTip = string.Format(Resources.StringDecryptor.GetStringAt(40710), volumeName, PublicHelper.GetSizeString(dd.AvailableFreeSpace), PublicHelper.GetSizeString(dd.TotalSize));
                            InsertTag(tag);
                        }
                    }
                    else
                    {
                        //文件夹列表
                        foreach (DirectoryDetail dir in sd.SubDirectorys)
                        {
                            FileItem tag = new FileItem(dir.Name, 0, dir.CreateTime, false);
                            InsertTag(tag);
                        }

                        //文件列表
                        foreach (FileDetail file in sd.FileList)
                        {
                            FileItem tag = new FileItem(file.Name, file.Size, file.CreateTime, true);
                            tag.ToolTip = string.Format(Resources.StringDecryptor.GetStringAt(10452), PublicHelper.GetSizeString((ulong)(uint)file.Size), file.CreateTime);
                            InsertTag(tag);
                        }
                    }

                    currentDirectoryPath = dirPath;
                    // Ensures the trailing separator that parent navigation, uploads, downloads
                    // and double-clicks rely on when they append names.
                    if ((currentDirectoryPath != null) && (!currentDirectoryPath.EndsWith(AppResources.ResourceDialogs.PathSeparator)))
                    {
                        currentDirectoryPath += AppResources.ResourceDialogs.PathSeparator.ToString();
                    }
                    string curDir = (IsPersonalDisk ? Resources.StringDecryptor.GetStringAt(40770) : Resources.StringDecryptor.GetStringAt(40758));
                    // The path box shows the disk label alone at the root or when the loaded path
                    // equals the server-reported DirectoryPath. Otherwise it shows the label, a
                    // separator and the path.
                    if ((currentDirectoryPath != null) && (currentDirectoryPath != sd.DirectoryPath))
                    {
                        curDir = curDir + AppResources.ResourceDialogs.PathSeparator.ToString() + currentDirectoryPath;
                    }

                    pathTextBox.Text = curDir;
                }

                // Assigned after the list is refilled. An exception skips this step and leaves the
                // DataContext as it was.
                this.DataContext = tagHolder;
            }
            catch (Exception ex)
            {
                if (showErrorOnException)
                {
                    Dialogs3.Notifier.ShowMessage(ex.Message);
                }
            }
        }

        private void InsertTag(FileItem tag)
        {
            tagHolder.TagList.Add(tag);
        }

        /// <summary>
        /// A folder opens by appending its name to the current path, or by using the name alone at
        /// the root, such as a drive name. A file starts a download instead.
        /// </summary>
        void FileBoxItem_DoubleClicked(FileItem tag)
        {
            if (!Connected) return;
            if (tag == null)
            {
                return;
            }

            if (!tag.IsFile)
            {
                string path = currentDirectoryPath;
                if (path == null)
                {
                    path = tag.Name;
                }
                else
                {
                    path += tag.Name;
                }

                LoadDirectory(path, true);
            }
            else DownloadItem(tag.Name, tag.IsFile);
        }

        /// <summary>
        /// The dialog is centred on the root window, and any result that does not convert to true
        /// cancels. The new name must not equal any listed name, file or folder, with case
        /// counting. On success only the tile's Name changes; there is no reload.
        /// </summary>
        async void RenameItem(FileItem tag)
        {
            try
            {
                //取得一个新文件名。
                string title = Resources.StringDecryptor.GetStringAt(29250);
                NameEditDialog dialog = new NameEditDialog(title, tag.Name);
                object result = await Imaging.ControlExtensions.ShowDialogCentered(dialog, (CPF.Controls.Window)(object)this.Root);
                if (!Convert.ToBoolean(result)) return;
                string fn = dialog.GetEnteredName();
                //重名
                foreach (FileItem t in tagHolder.TagList)
                {
                    if (fn == t.Name)
                    {
                        Dialogs3.Notifier.ShowMessage(string.Format(Resources.StringDecryptor.GetStringAt(52588), fn));
                        return;
                    }
                }

                if ((pendingEntry != null) && (currentDirectoryPath == pendingEntry.GetName()) && (tag.Name == pendingEntry.GetPath()))
                {
                    pendingEntry = null;
                }

                OperationResult or = ndiskOutter.Rename(ownerUserID, netDiskID, currentDirectoryPath, tag.IsFile, tag.Name, fn);

                if (!or.Succeed)
                {
                    Dialogs3.Notifier.ShowMessage(or.ErrorMessage);
                }
                else
                {
                    tag.Name = fn;
                }
            }
            catch (Exception ex)
            {
                Dialogs3.Notifier.ShowMessage(ex.Message);
            }
        }

        void DownloadTag(FileItem tag)
        {
            DownloadItem(tag.Name, tag.IsFile);
        }

        /// <summary>
        /// Ignores its argument and deletes the current selection, which is the tile whose context
        /// menu was used.
        /// </summary>
        void DeleteTag(FileItem tag)
        {
            DeleteSelected();
        }

        #region INDiskBrowser Members
        public string NetDiskID
        {
            get { return netDiskID; }
            set { netDiskID = value ?? ""; }
        }

        public bool AllowUploadFolder
        {
            get { return allowUploadFolder; }
            set { allowUploadFolder = value; }
        }

        public bool LockRootDirectory
        {
            get { return lockRootDirectory; }
            set { lockRootDirectory = value; }
        }

        /// <summary>
        /// 当前目录，只读
        /// </summary>
        public string CurrentDirectoryPath
        {
            get
            {
                return currentDirectoryPath;
            }
        }

        /// <summary>
        /// 与服务器的连接状态
        /// </summary>
        public bool Connected
        {
            get { return connected; }
            set
            {
                connected = value;
                // Only the three navigation buttons follow the connection state; upload, download,
                // delete and new-folder stay enabled.
                parentButton.IsEnabled = value;
                rootButton.IsEnabled = value;
                refreshButton.IsEnabled = value;
            }
        }

        public string GetUserId()
        {
            // The personal-disk marker stored by Initialize in place of a null userId is turned
            // back into null here.
            if (ownerUserID == Resources.StringDecryptor.GetStringAt(30754))
            {
                return null;
            }
            else return ownerUserID;
        }

        private bool IsPersonalDisk
        {
            // True when Initialize received a null user ID and stored the marker instead.
            get { return ownerUserID == Resources.StringDecryptor.GetStringAt(30754); }
        }

        public bool IsFileTransfering
        {
            get { return fileTransferPanel.IsFileTransfering; }
        }

        public bool IsServiceReady() => initialized;

        public CPF.Controls.Window GetOwnerWindow() => ownerWindow;

        public void SetOwnerWindow(CPF.Controls.Window window) => ownerWindow = window;

        /// <summary>
        /// Reads lockRootDirectory, netDiskID and ownerWindow, so those must be set before this
        /// call. It hands the transfer panel a filter bound to this browser, hides the path and
        /// navigation controls when the root is locked, and loads the first folder. The initialized
        /// flag is set last, after that load.
        /// </summary>
        public void Initialize(string userId, IFileOutter fileOutter, INDiskOutter ndiskOutter, string downloadFolderPath)
        {
            this.ownerUserID = userId ?? Resources.StringDecryptor.GetStringAt(30754);
            this.downloadFolderPath = downloadFolderPath;
            //Root directory is default one.
            currentDirectoryPath = null;
            pendingEntry = null;
            this.fileOutter = fileOutter;
            this.ndiskOutter = ndiskOutter;
            fileTransferPanel.Initialize(this.fileOutter, FilterTransferingProject, ownerWindow);

            CPF.Visibility v = (!lockRootDirectory) ? CPF.Visibility.Visible : CPF.Visibility.Collapsed;
            pathLabel.Visibility = v;
            pathTextBox.Visibility = v;
            parentButton.Visibility = v;
            rootButton.Visibility = v;
            newFolderButton.Visibility = v;

            if (lockRootDirectory)
            {
                // With a locked root, the disk ID itself is used as the directory path to load.
                LoadDirectory(netDiskID, true);
            }
            else
            {
                GoToRootDirectory();
            }

            initialized = true;
        }

        public void CancelAllTransfering()
        {
            // Cancels every transfer the file outter has for ownerUserID, not only those of this
            // disk.
            fileOutter.CancelTransferingAbout(ownerUserID);
        }

        public void RefreshCurrentDirectory()
        {
            LoadDirectory(currentDirectoryPath, false);
        }

        /// <summary>
        /// Keeps only transfers whose comment parses as network-disk parameters and whose
        /// destination user and disk ID match this browser. A comment that does not parse is
        /// excluded.
        /// </summary>
        bool FilterTransferingProject(ITransferingProject pj)
        {
            TransferingProject project = (TransferingProject)pj;
            NDiskParameters ndp = Comment4NDisk.Parse(project.Comment);
            if (ndp == null)
            {
                return false;
            }

            return (ownerUserID == project.DestUserID) && (ndp.NetDiskID == netDiskID);
        }

        void GoToRootDirectory()
        {
            // A personal disk starts at downloadFolderPath and any other owner at null. A
            // non-empty netDiskID then overrides both and starts at null.
            currentDirectoryPath = ownerUserID == Resources.StringDecryptor.GetStringAt(30754) ? downloadFolderPath : null;

            if (!string.IsNullOrEmpty(netDiskID))
            {
                currentDirectoryPath = null;
            }

            //更新显示
            LoadDirectory(currentDirectoryPath, true);
        }
        #endregion

        void FileItem_DoubleClick(CPF.CpfObject sender, object args)
        {
            // The tile's DataContext is the FileItem it displays.
            FileBoxItem_DoubleClicked((FileItem)sender.DataContext);
        }

        /// <summary>
        /// The context-menu actions use the list's selected value rather than the tile that was
        /// clicked. If nothing is selected they receive null.
        /// </summary>
        void RenameMenuItem_Click(CPF.CpfObject sender, object args) => RenameItem((FileItem)fileListBox.SelectedValue);

        void DownloadMenuItem_Click(CPF.CpfObject sender, object args) => DownloadTag((FileItem)fileListBox.SelectedValue);

        void DeleteMenuItem_Click(CPF.CpfObject sender, object args) => DeleteTag((FileItem)fileListBox.SelectedValue);
    }
}
