/*
 * A modal picker window built with CPF controls that lets the user open files, choose a save path
 * or choose a folder, and hands back the chosen paths through tasks. A public Select method sets
 * the mode and then shows the dialog. When not in design mode, InitializeComponent finds the named
 * controls, wires the button handlers, applies the mode and lists the Documents folder. OpenFolder
 * refills a shared item collection bound to the list and keeps currentPath ending in a separator,
 * so other methods build full paths by plain concatenation. Confirming stores selectedPaths and
 * closes the window, and the Closed handler then completes both result tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.Helpers;

#region

using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Platform;
using AppResources;
using Resources;
using Assets;
using Dialogs3;
using FileBrowser;
using MemberListUi;
using Tagging;
using WrapListBoxes;

#endregion

namespace FilePicker;

internal class FilePickerWindow : Window
{
    private WrapListBox fileListBox;
    private TextBlock pathLabel;

    private TextBox pathTextBox;
    private TextBox fileNameTextBox;

    private WrapPanel listWrapPanel;
    private ScrollViewer listScrollViewer;

    private Button upButton;

    private Button homeButton;

    private Button refreshButton;
    private Button extraButton;
    private Button confirmButton;
    private Button cancelButton;

    private Panel fileNamePanel;

    private Picture closePicture;
    public bool isMultiSelect = false;
    /// <summary>
    /// When null, every file is listed; otherwise each entry is matched against the text after a
    /// file name's last dot.
    /// </summary>
    public ICollection<string> allowedExtensions = null;

    /// <summary>
    /// Set by the Select methods before ShowDialog, so ApplyMode and OpenFolder see it when the
    /// window builds.
    /// </summary>
    private PickerMode mode = PickerMode.OpenFile;
    private string defaultFileName = string.Empty;

    private SelectionMode selectionMode = SelectionMode.Single;

    /// <summary>
    /// Stays null until Confirm runs, so closing without confirming yields null results.
    /// </summary>
    private string[] selectedPaths = null;

    /// <summary>
    /// Both sources are completed in OnClosed; filesResult receives the whole array and pathResult
    /// only its first entry.
    /// </summary>
    private TaskCompletionSource<string[]> filesResult = new TaskCompletionSource<string[]>();
    private TaskCompletionSource<string> pathResult = new TaskCompletionSource<string>();
    /// <summary>
    /// After a successful OpenFolder this always ends with the path separator.
    /// </summary>
    private string currentPath;

    /// <summary>
    /// Becomes the DataContext and is cleared and refilled on every folder change, so the bound
    /// list always shows one folder.
    /// </summary>
    private TagHolder folderContent = new TagHolder() {TagList = new Collection<FileItem>()};

    public FilePickerWindow(string title = "选择文件")
    {
        Title = title;

        Closed += OnClosed;

        AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(9432));
    }

    protected override void InitializeComponent()
    {
        CanResize = true;

        Width = 800;
        Height = 450;

        MinWidth = 800;
        MinHeight = 450;

        CommandContext = this;

        Background = null;
        Children.Add(new Panel
        {
            BorderFill = Color.FromRgb(212, 212, 212),
            BorderThickness = new Thickness(2f, 2f, 2f, 2f),
            BorderType = BorderType.BorderThickness,
            ClipToBounds = true,
            Background = StringDecryptor.GetStringAt(3522),
            MarginRight = 0f,
            Width = StringDecryptor.GetStringAt(3154),
            Height = StringDecryptor.GetStringAt(3154),
            Children =
            {
                new Grid()
                {
                    Size = SizeField.Fill,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition()
                    },
                    RowDefinitions =
                    {
                        new RowDefinition() {Height = 30f},
                        new RowDefinition(),
                        new RowDefinition() {Height = 30f}
                    },
                    Children =
                    {
                        new Panel
                        {
                            Height = 30, Width = StringDecryptor.GetStringAt(3154),
                            Background = StringDecryptor.GetStringAt(3166), MarginTop = 0,
                            Children =
                            {
                                new TextBlock()
                                    {MarginLeft = 6, Text = Title, Foreground = Color.White},
                                new Button
                                {
                                    MarginTop = 0, Name = StringDecryptor.GetStringAt(3184), PresenterFor = this,
                                    MarginRight = 0, Classes = StringDecryptor.GetStringAt(3204),
                                    Width = 28, Height = 28,
                                    ToolTip = StringDecryptor.GetStringAt(3224),
                                    Commands =
                                    {
                                        {StringDecryptor.GetStringAt(3232), StringDecryptor.GetStringAt(3256)},
                                        {StringDecryptor.GetStringAt(3288), StringDecryptor.GetStringAt(3312)},
                                        {
                                            StringDecryptor.GetStringAt(3772), new Action<CpfObject, object>(OnCloseCommand)
                                        }
                                    },
                                    Content = new Picture
                                    {
                                        Name = StringDecryptor.GetStringAt(3400), PresenterFor = this,
                                        Width = 20, Height = 20,
                                        Source = StringDecryptor.GetStringAt(3428)
                                    }
                                }
                            },
                            Commands =
                            {
                                {StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>(OnDragMove)},
                            },
                            Attacheds =
                            {
                                {Grid.ColumnIndex, 0},
                                {Grid.RowIndex, 0}
                            }
                        },
                        new Panel
                        {
                            ClipToBounds = true,
                            Background = StringDecryptor.GetStringAt(3522),
                            MarginRight = 0f,
                            Width = StringDecryptor.GetStringAt(3154), Height = StringDecryptor.GetStringAt(3154),
                            Children =
                            {
                                new Grid()
                                {
                                    Size = SizeField.Fill, MarginBottom = 0,
                                    Background = StringDecryptor.GetStringAt(3522),
                                    ColumnDefinitions =
                                    {
                                        new ColumnDefinition()
                                    },
                                    RowDefinitions =
                                    {
                                        new RowDefinition() {Height = 30f},
                                        new RowDefinition(),
                                        new RowDefinition() {Height = 30f}
                                    },
                                    Children =
                                    {
                                        new WrapPanel
                                        {
                                            Width = StringDecryptor.GetStringAt(3154),
                                            Children =
                                            {
                                                new TextBlock()
                                                    {Name = StringDecryptor.GetStringAt(9486), PresenterFor = this, MarginTop = 7, Text = StringDecryptor.GetStringAt(9528), MarginLeft = 10},
                                                new TextBox()
                                                {
                                                    Name = StringDecryptor.GetStringAt(9536), PresenterFor = this, MarginLeft = 2, MarginTop = 2,
                                                    IsReadOnly = true, Classes = StringDecryptor.GetStringAt(9556),
                                                    Width = 400, Height = 23, VScrollBarVisibility = ScrollBarVisibility.Auto,
                                                },
                                                new Button
                                                {
                                                    Name = StringDecryptor.GetStringAt(9588),
                                                    PresenterFor = this,
                                                    Classes = StringDecryptor.GetStringAt(9636),
                                                    MarginLeft = 10, MarginTop = 5,
                                                    Cursor = Cursors.Hand,
                                                    ToolTip = StringDecryptor.GetStringAt(9666),
                                                    Width = 20, Height = 20,
                                                    Content = new Picture
                                                    {
                                                        Stretch = Stretch.Fill, Size = SizeField.Fill,
                                                        Source = StringDecryptor.GetStringAt(9678)
                                                    }
                                                },
                                                new Button
                                                {
                                                    Name = StringDecryptor.GetStringAt(9778),
                                                    PresenterFor = this,
                                                    Classes = StringDecryptor.GetStringAt(9636),
                                                    MarginLeft = 10, MarginTop = 5,
                                                    Cursor = Cursors.Hand,
                                                    ToolTip = StringDecryptor.GetStringAt(9822),
                                                    Width = 20, Height = 20,
                                                    Content = new Picture
                                                    {
                                                        Size = SizeField.Fill, Source = StringDecryptor.GetStringAt(9832)
                                                    }
                                                },
                                                new Button
                                                {
                                                    Name = StringDecryptor.GetStringAt(9932),
                                                    PresenterFor = this,
                                                    Classes = StringDecryptor.GetStringAt(9636),
                                                    MarginLeft = 10, MarginTop = 5,
                                                    Cursor = Cursors.Hand,
                                                    ToolTip = StringDecryptor.GetStringAt(9982),
                                                    Width = 20, Height = 20,
                                                    Content = new Picture
                                                    {
                                                        Stretch = Stretch.Fill, Size = SizeField.Fill,
                                                        Source = StringDecryptor.GetStringAt(9994)
                                                    }
                                                }
                                            },
                                            Size = SizeField.Fill,
                                            Attacheds =
                                            {
                                                {Grid.ColumnIndex, 0},
                                                {Grid.RowIndex, 0}
                                            }
                                        },
                                        new ScrollViewer
                                        {
                                            Name = StringDecryptor.GetStringAt(10092), PresenterFor = this,
                                            BorderFill = StringDecryptor.GetStringAt(10120),
                                            BorderThickness = new Thickness(1f, 1f, 1f, 1f),
                                            BorderType = BorderType.BorderThickness,
                                            Width = StringDecryptor.GetStringAt(10146),
                                            Height = StringDecryptor.GetStringAt(10146), CommandContext = this,
                                            Content = new WrapPanel
                                            {
                                                Name = StringDecryptor.GetStringAt(10156), PresenterFor = this,
                                                Width = StringDecryptor.GetStringAt(3154),
                                                MarginTop = 0,
                                                Children =
                                                {
                                                    new WrapListBox
                                                    {
                                                        Name = StringDecryptor.GetStringAt(10178), PresenterFor = this, Size = SizeField.Fill,
                                                        ItemTemplate = typeof(AvatarTileItem),
                                                        Bindings =
                                                        {
                                                            {
                                                                StringDecryptor.GetStringAt(8232),
                                                                StringDecryptor.GetStringAt(10196), null,
                                                                BindingMode.OneWay
                                                            }
                                                        },
                                                    }
                                                }
                                            },
                                            Attacheds =
                                            {
                                                {Grid.ColumnIndex, 0},
                                                {Grid.RowIndex, 1}
                                            }
                                        },
                                        new Panel
                                        {
                                            Name = StringDecryptor.GetStringAt(10214), PresenterFor = this,
                                            Children =
                                            {
                                                new TextBlock()
                                                {
                                                    MarginLeft = 10, MarginTop = 7,
                                                    PresenterFor = this, Text = StringDecryptor.GetStringAt(10246)
                                                },
                                                new TextBox()
                                                {
                                                    Name = StringDecryptor.GetStringAt(10256), PresenterFor = this, MarginLeft = 56,
                                                    Width = 728, Height = 25, WordWarp = false,
                                                }
                                            },
                                            Size = SizeField.Fill,
                                            Attacheds =
                                            {
                                                {Grid.ColumnIndex, 0},
                                                {Grid.RowIndex, 2}
                                            }
                                        }
                                    },
                                    Attacheds =
                                    {
                                        {Grid.ColumnIndex, 0},
                                        {Grid.RowIndex, 1}
                                    }
                                }
                            },
                            Attacheds =
                            {
                                {Grid.ColumnIndex, 0},
                                {Grid.RowIndex, 1}
                            }
                        },
                        new Panel()
                        {
                            Background = StringDecryptor.GetStringAt(7364),
                            Size = SizeField.Fill,
                            Children =
                            {
                                new Button
                                {
                                    Name = StringDecryptor.GetStringAt(4618),
                                    PresenterFor = this,
                                    Classes = StringDecryptor.GetStringAt(3744),
                                    MarginTop = 2,
                                    MarginRight = 90,
                                    Width = 64, Height = 26,
                                    BorderFill = StringDecryptor.GetStringAt(4230),
                                    BorderThickness = new Thickness(1f, 1f, 1f, 1f),
                                    BorderType = BorderType.BorderThickness,
                                    Content = StringDecryptor.GetStringAt(10284),
                                    Background = StringDecryptor.GetStringAt(3522),
                                },
                                new Button
                                {
                                    Name = StringDecryptor.GetStringAt(6076),
                                    PresenterFor = this,
                                    Classes = StringDecryptor.GetStringAt(3744),
                                    MarginTop = 2,
                                    MarginRight = 12,
                                    Width = 64, Height = 26,
                                    BorderFill = StringDecryptor.GetStringAt(4230),
                                    BorderThickness = new Thickness(1f, 1f, 1f, 1f),
                                    BorderType = BorderType.BorderThickness,
                                    Content = StringDecryptor.GetStringAt(1718),
                                    Background = StringDecryptor.GetStringAt(3522),
                                }
                            },
                            Attacheds =
                            {
                                {Grid.ColumnIndex, 0},
                                {Grid.RowIndex, 2}
                            }
                        }
                    }
                }
            }
        });


        LoadStyleFile(string.Format(StringDecryptor.GetStringAt(3794), StringDecryptor.GetStringAt(3834)), false);
        if (!DesignMode)
        {
            {
                fileNameTextBox = FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(10256));
                fileNameTextBox.Text = defaultFileName;


            }

            {
                listScrollViewer = FindPresenterByName<ScrollViewer>(StringDecryptor.GetStringAt(10092));
                listWrapPanel = FindPresenterByName<WrapPanel>(StringDecryptor.GetStringAt(10156));
                fileListBox = FindPresenterByName<WrapListBox>(StringDecryptor.GetStringAt(10178));
                fileListBox.SelectionChanged += OnSelectionChanged;
                fileListBox.SelectionMode = selectionMode;
                pathLabel = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(9486));
                pathTextBox = FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(9536));
                closePicture = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(3400));
                upButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(9588));
                upButton.Click += OnUpClick;
                homeButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(9778));
                homeButton.Click += OnHomeClick;
                refreshButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(9932));
                refreshButton.Click += OnRefreshClick;
                confirmButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(4618));
                confirmButton.Click += OnConfirmClick;
                cancelButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(6076));
                cancelButton.Click += OnCancelClick;
                fileNamePanel = FindPresenterByName<Panel>(StringDecryptor.GetStringAt(10214));
                ApplyMode();
                OpenHomeFolder();
                Icon = AvatarCache.GetStatusIconSheet();
            }
        }
    }

    /// <summary>
    /// Only files are copied into the name box; selecting a folder leaves the last file name in
    /// place.
    /// </summary>
    private void OnSelectionChanged(object sender, EventArgs args)
    {
        var t = fileListBox.SelectedValue as FileItem;

        if (t == null)
            return;

        if (!t.IsFile)
        {
            return;
        }

        fileNameTextBox.Text = t.Name;
    }

    private void OnCancelClick(object sender, RoutedEventArgs args)
    {
        Close();
    }

    private void OnConfirmClick(object sender, RoutedEventArgs args)
    {
        try
        {
            var files = new List<string>();

            if (mode == PickerMode.OpenFile)
            {
                foreach (var i in fileListBox.SelectedItems)
                {
                    var tag = i as FileItem;
                    if (tag == null)
                        continue;

                    // A lone selected folder is opened instead of returned; with several items
                    // selected, folders are returned as paths like files.
                    if (fileListBox.SelectedItems.Count() == 1 && !tag.IsFile)
                    {
                        FileBoxItem_DoubleClicked(tag);
                        return;
                    }

                    tag.FullName = currentPath + tag.Name;

                    files.Add(tag.FullName);
                }
            }
            else if (mode == PickerMode.SelectFolder)
            {
                // No selection or a selected file returns the current folder, e.g. "C:\Data\"; a
                // selected folder "Logs" returns "C:\Data\Logs" without a trailing separator.
                var item = fileListBox.SelectedValue as FileItem;
                if (item == null || item.IsFile)
                {
                    files.Add(currentPath);
                }

                else
                {
                    files.Add(currentPath + item.Name);
                }
            }
            else if (mode == PickerMode.SaveFile)
            {
                // An empty name keeps the window open rather than returning the bare folder.
                if (string.IsNullOrEmpty(fileNameTextBox.Text))
                {
                    return;
                }

                var fileFullName = currentPath + fileNameTextBox.Text.Trim();
                files.Add(fileFullName);
            }

            Confirm(files);
        }
        catch (Exception ex)
        {
            // Errors are logged and the window stays open.
            AvatarCache.LogCaller(ex);
        }
    }


    /// <summary>
    /// Save and folder modes force single selection. Where the name panel is hidden, the list spans
    /// two rows to take its space.
    /// </summary>
    private void ApplyMode()
    {
        if (mode == PickerMode.OpenFile)
        {
            fileNamePanel.Visibility = Visibility.Collapsed;
            Grid.RowSpan(listScrollViewer, 2);
        }
        else if (mode == PickerMode.SaveFile)
        {
            confirmButton.Content = StringDecryptor.GetStringAt(10292);
            fileListBox.SelectionMode = SelectionMode.Single;
        }
        else if (mode == PickerMode.SelectFolder)
        {
            confirmButton.Content = StringDecryptor.GetStringAt(10284);
            fileListBox.SelectionMode = SelectionMode.Single;
            fileNamePanel.Visibility = Visibility.Collapsed;
            Grid.RowSpan(listScrollViewer, 2);
        }
    }

    private void OnRefreshClick(object sender, RoutedEventArgs args)
    {
        OpenFolder(currentPath);
    }

    private void OnHomeClick(object sender, RoutedEventArgs args)
    {
        OpenHomeFolder();
    }

    private void OnUpClick(object sender, RoutedEventArgs args)
    {
        GoUp();
    }

    /// <summary>
    /// Works the same in every mode: a folder is entered and a file is confirmed at once.
    /// </summary>
    public void FileBoxItem_DoubleClicked(FileItem tag)
    {
        if (tag == null)
            return;
        if (!tag.IsFile)
        {
            var path = currentPath + tag.Name;

            OpenFolder(path);

            return;
        }

        tag.FullName = currentPath + tag.Name;
        Confirm(new List<string>() {tag.FullName});
    }

    private void Confirm(List<string> paths)
    {
        if (paths == null || paths.Count == 0)
            return;

        selectedPaths = paths.ToArray();

        // Deferred so the window closes only after the current click handler has returned.
        this.BeginInvoke(Close);
    }

    public Task<string[]> SelectFilesAsync(Window owner, bool multiSelect = false)
    {
        mode = PickerMode.OpenFile;
        // Stored before ShowDialog because InitializeComponent copies it onto the list box.
        selectionMode = multiSelect ? SelectionMode.Multiple : SelectionMode.Single;

        AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(10300));
        base.ShowDialog(owner);
        AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(10368));
        // Completes when the window closes, with null if nothing was confirmed.
        return filesResult.Task;
    }

    public Task<string> SelectSavePathAsync(Window owner, string fileName)
    {
        mode = PickerMode.SaveFile;
        // Stored before ShowDialog so InitializeComponent can copy it into the name box.
        defaultFileName = fileName;

        base.ShowDialog(owner);

        return pathResult.Task;
    }

    public Task<string> SelectFolderAsync(Window owner)
    {
        mode = PickerMode.SelectFolder;

        base.ShowDialog(owner);
        return pathResult.Task;
    }

    private void OpenHomeFolder()
    {
        // The starting folder in every mode is the user's Documents folder.
        currentPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        OpenFolder(currentPath);
    }

    private void GoUp()
    {
        try
        {
            if (string.IsNullOrEmpty(currentPath))
            {
                return;
            }

            var upDir = new DirectoryInfo(currentPath);
            // At a drive root there is no parent, so the view stays put; any exception is
            // swallowed.
            if (upDir.Parent == null)
            {
                return;
            }

            OpenFolder(upDir.Parent.FullName);
        }
        catch (Exception)
        {
        }
    }

    private void OpenFolder(string path)
    {
        try
        {
            folderContent.TagList.Clear();

            // CreateDirectory returns the folder's info and creates it first if it does not exist.
            var upDir = Directory.CreateDirectory(path);
            if (upDir == null)
            {
                Notifier.ShowMessage(StringDecryptor.GetStringAt(10436) + path);
            }
            else
            {
                var dirs = upDir.GetDirectories().ToList();
                // Folders are listed first, sorted by name, followed by files sorted the same way.
                dirs.Sort((p, q) => p.Name.CompareTo(q.Name));
                foreach (var i in dirs)
                {
                    var tag = new FileItem(i.Name, 0, i.CreationTime, false);
                    AddToItems(tag);
                }

                // Save and folder modes list folders only.
                if (mode == PickerMode.OpenFile)
                {
                    var files = upDir.GetFiles().ToList();
                    files.Sort((p, q) => p.Name.CompareTo(q.Name));
                    foreach (var i in files)
                    {
                        var tag = new FileItem(i.Name, i.Length, i.CreationTime, true);
                        if (IsAcceptFile(tag.Name))
                        {
                            tag.ToolTip = string.Format(StringDecryptor.GetStringAt(10452), PublicHelper.GetSizeString((ulong) i.Length), i.CreationTime);
                            AddToItems(tag);
                        }
                    }
                }
            }

            // For example, "C:\Data" becomes "C:\Data\" here, which keeps the concatenation
            // elsewhere valid.
            currentPath = path;
            if (currentPath != null && !currentPath.EndsWith(ResourceDialogs.PathSeparator))
                currentPath += ResourceDialogs.PathSeparator.ToString();
            pathTextBox.Text = currentPath;
            DataContext = folderContent;
        }
        catch (Exception ex)
        {
            // On failure the list has already been cleared but currentPath keeps its previous
            // value.
            Notifier.ShowMessage(ex.Message);
        }
    }

    /// <summary>
    /// Swaps the close button image while the pointer is over it; TopButtonLeave restores it.
    /// </summary>
    public void TopButtonEnter()
    {
        closePicture.Source = StringDecryptor.GetStringAt(3886);
    }

    public void TopButtonLeave()
    {
        closePicture.Source = StringDecryptor.GetStringAt(3428);
    }

    private void AddToItems(FileItem item)
    {
        folderContent.TagList.Add(item);
    }

    private bool IsAcceptFile(string fileName)
    {
        if (allowedExtensions == null)
            return true;
        // "archive.tar.gz" yields "gz"; a name without a dot yields the whole name.
        var sp = fileName.Split('.');
        if (sp == null || sp.Length == 0)
            return false;

        return allowedExtensions.Contains(sp[sp.Length - 1]);
    }

    private void OnClosed(object sender, EventArgs args)
    {
        // Both tasks are completed whichever Select method was used; TrySetResult ignores any
        // later attempt.
        filesResult.TrySetResult(selectedPaths);
        if (selectedPaths == null || selectedPaths.Length == 0)
            pathResult.TrySetResult(null);
        else
            pathResult.TrySetResult(selectedPaths[0]);
    }

    private void OnCloseCommand(CpfObject sender, object args)
    {
        Close();
    }

    /// <summary>
    /// Bound to the title bar panel so the window can be dragged by it.
    /// </summary>
    private void OnDragMove(CpfObject sender, object args) => DragMove();
}
