/*
 * Shows the stored history of one private or group chat in a CPF window with three tabs: all
 * messages, pictures grouped by the second they were sent, and files. The constructor loads the
 * first message page into itemGroups. InitializeComponent makes itemGroups the DataContext and
 * calls ResolveNamedElements, which caches the named controls and hooks the scroll handlers. A
 * wheel turn at the top of a tab loads more: messages and files by a page index derived from how
 * many rows are held, pictures one timestamp group at a time. Searches query the persister
 * directly and leave the held lists unchanged, and currentScrollName, the visible grid's name,
 * steers every per-tab handler.
 */
#pragma warning disable 4014
#pragma warning disable 219

#region 引用命名空间

using System;
using System.Collections.Generic;
using CPF.Drawing;
using CPF.Controls;
using CPF;
using CPF.Input;
using App.Core;
using App.Profiles;
using App.Toggles;
using ESBasic.Helpers;

using EvteMex;
using TalkBase;
using CPF.Documents;
using Utilities;
using AppResources;
using ChatItems;
using FileItems;
using ChatMessageItems;
using Assets;
using Dialogs3;
using Client2;
using System.IO;
#endregion

namespace ChatHistoryWindows
{
    /// <summary>
    /// 聊天记录窗口
    /// </summary>
    class ChatHistoryWindow:Window
    {
        /// <summary>
        /// 搜索框显示与否的界面元素
        /// </summary>
        CPF.Controls.Border searchBorder;
        /// <summary>
        /// 搜索文本框
        /// </summary>
        Controls.PlaceholderTextBox searchTextBox;
        /// <summary>
        /// 搜索框关闭按钮
        /// </summary>
        CPF.Controls.Button clearSearchButton;
        /// <summary>
        /// 关闭按钮图标
        /// </summary>
        CPF.Controls.Picture closeImage;
        /// <summary>
        /// 搜索按钮图标
        /// </summary>
        CPF.Controls.Picture searchImage;
        /// <summary>
        /// 当前界面文字名称
        /// </summary>
        string currentTabTextName;
        /// <summary>
        /// 当前界面名称
        /// </summary>
        string currentScrollName;
        /// <summary>
        /// 每页加载消息数
        /// </summary>
        int pageSize;
        /// <summary>
        /// 首次加载的页码
        /// </summary>
        int firstPageIndex;
        /// <summary>
        /// 界面组件布局
        /// </summary>
        CPF.Controls.Grid allScrollGrid;
        /// <summary>
        /// 界面组件布局
        /// </summary>
        CPF.Controls.Grid fileScrollGrid;
        /// <summary>
        /// 界面组件布局
        /// </summary>
        CPF.Controls.Grid pictureScrollGrid;
        /// <summary>
        /// 加载数据时使用的最新GUID
        /// </summary>
        string lastLoadedGuid;
        /// <summary>
        /// Set when both the persister page and the fallback load return nothing. From then on the
        /// wheel handler stops paging the message tab, and an upward wheel at the top only shows a
        /// notice.
        /// </summary>
        bool noMoreMessages;
        /// <summary>
        /// 滚动界面组件
        /// </summary>
        CPF.Controls.WrapPanel picturePanel;
        /// <summary>
        /// 是否是私聊
        /// </summary>
        bool isPrivateChat;
        /// <summary>
        /// 用来加载数据库的ID
        /// </summary>
        string chatId;
        /// <summary>
        /// 聊天记录数据模型
        /// </summary>
        FileLists.FileItemGroups itemGroups;
        /// <summary>
        /// 全部消息界面
        /// </summary>
        CPF.Controls.ScrollViewer allScrollViewer;
        /// <summary>
        /// 图片
        /// </summary>
        CPF.Controls.ScrollViewer pictureScrollViewer;
        /// <summary>
        /// 文档
        /// </summary>
        CPF.Controls.ScrollViewer fileScrollViewer;
        /// <summary>
        /// 全部滚动条
        /// </summary>
        CPF.Controls.ScrollBar allScrollBar;
        /// <summary>
        /// 图片滚动条
        /// </summary>
        CPF.Controls.ScrollBar pictureScrollBar;
        /// <summary>
        /// 文档滚动条
        /// </summary>
        CPF.Controls.ScrollBar fileScrollBar;
        /// <summary>
        /// 是否是消息已加载过一次
        /// </summary>
        bool messagesLoaded;
        /// <summary>
        /// 是否是图片已加载过一次
        /// </summary>
        bool picturesLoaded;
        /// <summary>
        /// 是否文件已加载过一次
        /// </summary>
        bool filesLoaded;
        /// <summary>
        /// 全部显示
        /// </summary>
        CPF.Controls.ListBox allListBox;
        /// <summary>
        /// 文档显示
        /// </summary>
        CPF.Controls.ListBox fileListBox;
        /// <summary>
        /// 加载前的内容高度
        /// </summary>
        int previousExtentHeight;
        /// <summary>
        /// 当前登录的用户ID
        /// </summary>
        string currentUserId;
        /// <summary>
        /// 聊天记录总数
        /// </summary>
        int totalRecordCount;
        /// <summary>
        /// Display name of the user or group, read in the constructor and used as the title text
        /// when InitializeComponent builds the top bar.
        /// </summary>
        string chatName;
        /// <summary>
        /// 加载图片的最早时间索引
        /// </summary>
        DateTime pictureTime;
        /// <summary>
        /// 加载图片个数
        /// </summary>
        int loadedPictureCount;
        /// <summary>
        /// 从数据库读取出的总图片数
        /// </summary>
        int totalPictureCount;
        /// <summary>
        /// 加载图片的次数
        /// </summary>
        int pictureLoadPage;
        /// <summary>
        /// 每次加载图片前获取的时间精确到秒
        /// </summary>
        string pictureTimeText;
        /// <summary>
        /// 对应加载的时间个数
        /// </summary>
        int pictureTimeCount;

        /// <summary>
        /// 查找聊天记录的对象
        /// </summary>
        TalkBase.ISqliteChatRecordPersister GetChatRecordPersister() { return AppServices.GetChatContext().ChatRecordPersister(); }

        /// <summary>
        /// 搜索框中的文本
        /// </summary>
        string GetSearchText() { return searchTextBox.Text.Trim(); }

        /// <summary>
        /// 初始化变量
        /// </summary>
        private ChatHistoryWindow()
        {
            // Sets the same defaults as the public constructor, but chatId, isPrivateChat and the
            // item lists stay unset and nothing is loaded.
            currentTabTextName = "AllTextBlock";
            currentScrollName = "AllScroll";
            pageSize = 10;
            lastLoadedGuid = "";
            noMoreMessages = false;
            itemGroups = new FileLists.FileItemGroups();
            messagesLoaded = false;
            picturesLoaded = false;
            filesLoaded = false;
            totalRecordCount = -1;
            pictureTimeText = string.Empty;
        }

        /// <summary>
        /// 使用ID进行初始化
        /// </summary>
        /// <param name="chatId">聊天对象ID</param>
        /// <param name="isPrivate">是否是私聊</param>
        internal ChatHistoryWindow(string chatId, bool isPrivate = true)
        {
            currentTabTextName = "AllTextBlock";
            currentScrollName = "AllScroll";
            pageSize = 10;
            lastLoadedGuid = "";
            noMoreMessages = false;
            itemGroups = new FileLists.FileItemGroups();
            messagesLoaded = false;
            picturesLoaded = false;
            filesLoaded = false;
            // -1 marks the total as unknown. LoadModelMessageByPage replaces it with the first
            // positive TotalCount it sees, and searches later use it as their page size.
            totalRecordCount = -1;
            pictureTimeText = string.Empty;
            this.chatId = chatId;
            isPrivateChat = isPrivate;

            // Both lists must exist before the load below, because ConvertAndAdd adds into
            // flatAllLists and the file list is filled in place later. flatPicLists is created by
            // the first picture load.
            itemGroups.flatAllLists = new List<FileItems.FileItem>();
            itemGroups.flatFileLists = new List<FileItems.FileItem>();
            // firstPageIndex is never assigned, so this loads page 0. messagesLoaded is still
            // false, so this load only fills flatAllLists and never touches allListBox, which is
            // only assigned in ResolveNamedElements.
            LoadModelMessageByPage(firstPageIndex, null);

            // LoadModelMessageByPage reads AccountId() rather than currentUserId, so the load
            // above can run before this is set. The picture loader, the file loader and the search
            // read currentUserId.
            currentUserId = AppServices.GetRapidPassiveEngine().CurrentUserID;

            // chatName has to be filled in the constructor because the title text block built in
            // InitializeComponent reads it.
            if (isPrivate)
            {
                CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(chatId);
                chatName = user.DisplayName;
            }
            else
            {
                CydebexGroup group = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(chatId, false);
                chatName = group.DisplayName;
            }
        }

        /// <summary>
        /// 加载聊天记录
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="content">搜索内容</param>
        void LoadModelMessageByPage(int pageIndex, string content)
        {
            // Private chats query by account and chat id, groups by group id. Both ask for
            // pageSize records at pageIndex with type code 100.
            TalkBase.ChatRecordPage page = null;
            if (isPrivateChat)
            {
                page = GetChatRecordPersister().GetChatRecordPage4Type(100, AppServices.GetChatContext().AccountId(), chatId, pageSize, pageIndex, "");
            }
            else
            {
                page = GetChatRecordPersister().GetGroupChatRecordPage4Type(100, chatId, pageSize, pageIndex, content);
            }

            // Only the first page that reports records sets the total, and later pages leave it
            // unchanged. Searches use it as their page size, so one search asks for every record
            // in a single page.
            if (totalRecordCount == -1 && page.TotalCount > 0)
            {
                totalRecordCount = page.TotalCount;
            }

            List<TalkBase.ChatMessageRecord> records = page.Content;

            if (records.Count > 0)
            {
                // lastLoadedGuid is read before ConvertAndAdd, which reverses the list in place
                // after the first load, so reading records[0] afterwards would give the other end
                // of the page. The GUID is where the fallback load below starts.
                lastLoadedGuid = records[0].GUID;
                ConvertAndAdd(records);
            }
            else
            {
                // Rebuilds itemGroups if it is null, because ConvertAndAdd below adds into
                // itemGroups.flatAllLists.
                if (itemGroups == null)
                {
                    itemGroups = new FileLists.FileItemGroups();
                    itemGroups.flatAllLists = new List<FileItems.FileItem>();
                }
                // The wait cursor stays up while the fallback load runs, and the arrow comes back
                // once it returns.
                base.Cursor = Cursors.Wait;

                // When the persister page is empty, records are pulled with a fallback load
                // starting from the last loaded GUID and passed on to OnChatRecordReceived before being
                // shown. An empty result marks the history as exhausted.
                List<TalkBase.ChatMessageRecord> dc = AppServices.GetChatContext().Session().GetChatRecordList4Load(chatId, lastLoadedGuid);

                if (dc.Count > 0)
                {
                    foreach (TalkBase.ChatMessageRecord record in dc)
                    {
                        AppServices.GetChatContext().Session().OnChatRecordReceived(record.SpeakerID, record);
                    }
                    // As with the persister page, the GUID is read before ConvertAndAdd reverses
                    // dc, so the next fallback load starts from the same end of this batch.
                    lastLoadedGuid = dc[0].GUID;
                    ConvertAndAdd(dc);
                }
                else
                {
                    noMoreMessages = true;
                }
                base.Cursor = Cursors.Arrow;
            }

            // The first call only marks messages as loaded. Later calls clear the selection and
            // point the ListBox at flatAllLists again, because List<T> raises no change
            // notifications for the rows just inserted.
            if (!messagesLoaded)
            {
                messagesLoaded = true;
            }
            else
            {
                allListBox.SelectedIndex = -1;
                allListBox.Items = itemGroups.flatAllLists;
            }
        }

        /// <summary>
        /// 加载聊天图片
        /// </summary>
        void LoadModelImageByTime()
        {
            // After the first load, a pictureLoadPage of -1 means every picture is loaded, so
            // nothing more is loaded.
            if (picturesLoaded && pictureLoadPage < 0)
                return;
            // e stays null, and LoadPicByTime replaces the page it is given with its own query.
            TalkBase.ChatRecordPage e = null;

            // The first call asks for a one-record page of type 1 to learn the starting timestamp
            // and the total picture count. Later calls reuse pictureTime, which holds the time at
            // which the previous group ended.
            if (!picturesLoaded)
            {
                TalkBase.ChatRecordPage t;

                if (isPrivateChat)
                {
                    t = GetChatRecordPersister().GetChatRecordPage4Type(1, currentUserId,
                       chatId, 1, 0, null);
                }
                else
                {
                    t = GetChatRecordPersister().GetGroupChatRecordPage4Type(1, chatId, 1, 0, null);
                }

                // pictureTime becomes the OccureTime of that single record. With no records it
                // keeps its default value.
                if (t.Content.Count > 0)
                {
                    ChatMessageRecord firstRecord = t.Content[0];
                    pictureTime = firstRecord.OccureTime;

                }

                if (t == null)
                {
                    Notifier.ShowMessage("没有聊天记录！");
                    return;
                }

                // flatPicLists is created here on the first load, and the wheel handler replaces
                // it before each further group.
                itemGroups.flatPicLists = new List<FileItems.FileItem>();
                totalPictureCount = t.TotalCount;

            }

            // Captures the group's timestamp text before LoadPicByTime runs. LoadPicByTime moves
            // pictureTime on to the next group's time and compares it with this text to decide
            // whether the group continues onto the next page.
            pictureTimeText = pictureTime.ToString("yyyy-MM-dd HH:mm:ss");

            LoadPicByTime(e);


            // Only a group that added at least one picture gets a time header and a list box in
            // the panel, and the count is reset so the next group starts from zero. If the first
            // record walked already has a different second, nothing is added and no header is
            // made; pictureTime then holds that record's time for the next call.
            if (pictureTimeCount != 0)
            {
                pictureTimeCount = 0;
                picturePanel.Children.Add(new CPF.Controls.TextBlock()
                {
                    FontSize = 13,
                    MarginLeft = 50,
                    MarginTop = 8,
                    Text = pictureTimeText
                });
                picturePanel.Children.Add(new WrapListBoxes.WrapListBox()
                {
                    MarginTop = 10,
                    Width = 552,
                    SelectionMode = CPF.Controls.SelectionMode.Extended,
                    ItemTemplate = typeof(ThumbnailItem),
                    Bindings = { { "flatPicLists", "CurrentTimePopImgSrc" } },

                });
            }

            // From here on, LoadModelImageByTime skips the first-call query and returns at once
            // when pictureLoadPage is -1.
            picturesLoaded = true;
        }

        /// <summary>
        /// 加载聊天文档
        /// </summary>
        void LoadModelFileByPage(int pageIndex)
        {
            // Page 0 is requested on every switch to the file tab, so after the first load it
            // returns here and the list is not filled twice. Later pages come from the wheel
            // handler with a nonzero index.
            if (filesLoaded && pageIndex == 0)
                return;
            TalkBase.ChatRecordPage page = null;

            // Uses the same paging as the message tab, with type code 2 and no filter.
            if (isPrivateChat)
                page = GetChatRecordPersister().GetChatRecordPage4Type(2, currentUserId, chatId, pageSize, pageIndex, null);
            else
                page = GetChatRecordPersister().GetGroupChatRecordPage4Type(2, chatId, pageSize, pageIndex, null);

            List<TalkBase.ChatMessageRecord> records = page.Content;

            ConverCofFileListAndAdd(records, itemGroups.flatFileLists);
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        protected override void InitializeComponent()
        {
            this.Title = "聊天记录";
            this.MinWidth = 552;
            this.Width = 552;
            this.Height = 682;
            this.DataContext = itemGroups;
            this.CommandContext = this;
            this.CanResize = true;
            this.BorderFill = Color.FromRgb(218, 218, 218);
            this.BorderThickness = new Thickness(1, 1, 1, 1);
            this.BorderType = BorderType.BorderThickness;
            this.Background = Color.FromRgb(245, 245, 245);
            
            //消息体
            this.Children.Add(new CPF.Controls.Grid()
            {
                Size = SizeField.Fill,
                RowDefinitions =
                {
                    new RowDefinition() { Height = 138 },
                    new RowDefinition(),
                },
                Children =
                {
                    new CPF.Controls.Grid()
                    {
                        BorderFill = Color.FromRgb(236, 236, 236),
                        BorderThickness = new Thickness(0, 0, 0, 1),
                        BorderType = CPF.Controls.BorderType.BorderThickness,
                        Size = SizeField.Fill,
                        Children =
                        {
                            new CPF.Controls.Grid()
                            {
                                Background = "#E8EBFF",
                                Width = 552,
                                Height = 30,
                                MarginTop = 0,
                                Children =
                                {
                                    new CPF.Controls.TextBlock()
                                    {
                                        Name="NameBlock",  
                                        PresenterFor = this,
                                        Text = chatName,
                                        Foreground = Color.White,
                                        MarginLeft = 6,
                                    },
                                    //搜索按钮
                                    new CPF.Controls.Button()
                                    {
                                        Visibility = CPF.Visibility.Collapsed,
                                        Name="Btn_search",
                                        PresenterFor = this,
                                        MarginRight = 34,
                                        MarginTop = 0,
                                        Classes = "HistoryTopImgBg",
                                        Width = 34,
                                        Height = 26,
                                        ToolTip ="查找",
                                        Commands =
                                        {
                                            {"PointerEnter", this.OnSearchButtonPointerEnter}, //用于修改鼠标指针流动时显示的图案
                                            {"PointerLeave", this.OnSearchButtonPointerLeave},  //用于修改鼠标指针离开时显示的图案
                                            {"Click", this.OnSearchButtonClick}
                                        },
                                        Content = new CPF.Controls.Picture()
                                        {
                                            Name="HisSearchImg",
                                            PresenterFor = this,
                                            Width = 20,
                                            Height = 20,
                                            Source = @"Images\Toolbar\HisSearchImg.png"
                                        }
                                    },
                                    new CPF.Controls.Button()
                                    {
                                        Name= "Btn_close",
                                        PresenterFor = this,
                                        MarginRight = 0,
                                        MarginTop = 0,
                                        Classes = "HistoryTopImgBg",
                                        Width = 28,
                                        Height = 28,
                                        ToolTip ="关闭",
                                        Commands =
                                        {
                                            {"PointerEnter", this.OnCloseButtonPointerEnter}, //用于修改鼠标指针流动时显示的图案
                                            {"PointerLeave", this.OnCloseButtonPointerLeave},  //用于修改鼠标指针离开时显示的图案
                                            {"Click", this.OnCloseButtonClick}
                                        },
                                        Content = new CPF.Controls.Picture()
                                        {
                                            Name="img_close",
                                            PresenterFor = this,
                                            Width = 20,
                                            Height = 20,
                                            Source = @"Images\Toolbar\iconClose.png"
                                        }
                                    },
                                },
                                Commands =
                                {
                                    {"Click", this.OnTitleBarClick}
                                }
                            },
                            new CPF.Controls.Border()
                            {
                                MarginTop = 50,
                                Name = "evaHHLtmQZG0",
                                PresenterFor = this,
                                Classes = "TopSearchBgBorder",
                                Width = 470,
                                Height = 26,
                                CornerRadius = "15",
                                Child = new CPF.Controls.Grid()
                                {
                                    Children =
                                    {
                                        new CPF.Controls.Picture()
                                        {
                                            MarginLeft = -18,
                                            Width = 16,
                                            Height = 16,
                                            Source = @"Images\Toolbar\HisSearchImg.png"
                                        },
                                        new Controls.PlaceholderTextBox()
                                        {
                                            Name="TbSearch",
                                            PresenterFor = this,
                                            Classes = "TopSearchBg",
                                            Placeholder = "搜索",
                                            TopOffset = 4,
                                            MarginLeft =0,
                                            MarginTop = 2,
                                            Width = 424,
                                            Height = 26,
                                            Background = Color.Transparent,
                                            Commands =
                                            {
                                                { "GotFocus", nameof(ElTextBoxGotFocus) },
                                                { "LostFocus", nameof(ElTextBoxLoseFocus) },
                                            }
                                        },
                                        new CPF.Controls.Button()
                                        {
                                            Visibility = CPF.Visibility.Collapsed,
                                            Name="Btn_clearSearch",
                                            PresenterFor = this,
                                            IsAntiAlias = true,
                                            Classes=" HistoryTopImgBg",
                                            CornerRadius = "9",
                                            MarginRight = -18,
                                            Height = 18,
                                            Width = 18,
                                            Foreground = "#8C8C8C",
                                            FontSize = 10,
                                            Content = "x",
                                            Commands = 
                                            {
                                                {"Click", nameof(ButtonCloseEL)},
                                            }
                                        },
                                    }
                                }
                            },
                            new CPF.Controls.WrapPanel()
                            {
                                MarginBottom = 15,
                                Children =
                                {
                                    new CPF.Controls.TextBlock()
                                    {
                                        Name = "AllTextBlock",
                                        PresenterFor = this,
                                        MarginLeft = 0,
                                        FontSize = 16,
                                        Cursor = Cursors.Hand,
                                        Foreground = Color.FromRgb(26, 173, 25),
                                        Text = "全部",
                                        Commands = 
                                        {
                                            {"Click", this.OnAllTextBlockClick}
                                        },
                                    },
                                    new CPF.Controls.TextBlock()
                                    {
                                        Name = "PictureTextBlock",
                                        PresenterFor = this,
                                        Classes = "HistoryTextBlockClass",
                                        Text = "图片",
                                        Commands =
                                        {
                                            {"Click", this.OnPictureTextBlockClick}
                                        }
                                    },
                                    new CPF.Controls.TextBlock()
                                    {
                                        Name = "FileTextBlock",
                                        PresenterFor = this,
                                        Classes = "HistoryTextBlockClass",
                                        Text = "文件",
                                        Commands =
                                        {
                                            {"Click", this.OnFileTextBlockClick}
                                        }
                                    }
                                }
                            }
                        },
                        Attacheds = { { CPF.Controls.Grid.RowIndex, 0 } }
                    },


                    new CPF.Controls.Grid()
                    {
                        Name = "AllScroll",
                        PresenterFor = this,
                        Size = SizeField.Fill,
                        Attacheds = { { CPF.Controls.Grid.RowIndex, 1 } },
                        Children =
                        {
                            new CPF.Controls.ScrollViewer()
                            {
                                Classes="bbb",
                                Name="SpAll",
                                PresenterFor = this,
                                Size = SizeField.Fill,
                                Content = new CPF.Controls.ListBox()
                                {
                                    MarginTop=0,
                                    Name="AllSbox",
                                    PresenterFor = this,
                                    Width=552,
                                    SelectionMode = CPF.Controls.SelectionMode.Extended,
                                    ItemTemplate = typeof(ChatListItem),

                                    IsAntiAlias = true,
                                    Bindings =
                                    {
                                        {nameof(CPF.Controls.ListBox.Items), "flatAllLists"},
                                    }
                                }
                            },
                        }
                    },

                    new CPF.Controls.Grid()
                    {
                        Name = "PictureScroll",
                        PresenterFor = this,
                        Size = SizeField.Fill,
                        Visibility = CPF.Visibility.Collapsed,
                        Attacheds = { { CPF.Controls.Grid.RowIndex, 1 } },
                        Children =
                        {
                            new CPF.Controls.ScrollViewer()
                            {
                                Classes="bbb",
                                Name="SpPic",
                                PresenterFor = this,
                                Size = SizeField.Fill,
                                Content = new CPF.Controls.WrapPanel() 
                                { 
                                    MarginTop = 0,
                                    Name = "spPicture",
                                    PresenterFor = this,
                                    Width = 552
                                }
                            }
                        }
                    },


                    new CPF.Controls.Grid()
                    {
                        Name = "FileScroll",
                        PresenterFor = this,
                        Size = SizeField.Fill,
                        Visibility = CPF.Visibility.Collapsed,
                        Attacheds = { { CPF.Controls.Grid.RowIndex, 1 } },
                        Children =
                        {
                            new CPF.Controls.ScrollViewer()
                            {
                                Classes="bbb",
                                Name="SpFile",
                                PresenterFor = this,
                                Size = SizeField.Fill,
                                Content = new CPF.Controls.ListBox()
                                {
                                    MarginTop = 0,
                                    Name = "FileSbox",
                                    PresenterFor = this,
                                    SelectionMode = CPF.Controls.SelectionMode.Extended,
                                    Width = 552,
                                    ItemTemplate = typeof(ChatMessageItem),
                                    Bindings =
                                    {
                                        {"flatFileLists","FlatFileListSrc"},
                                    }
                                }
                            }
                        }
                    },
                }
            });
            LoadStyleFile(string.Format(@"{0}/HistoryRecord.axaml", "Styles"), false);
            if (!DesignMode)
            {
                ResolveNamedElements();
                Icon = AvatarCache.GetStatusIconSheet();
            }
        }

        /// <summary>
        /// 将需要用到的界面模块转换为变量便以操作
        /// </summary>
        void ResolveNamedElements()
        {
            // Every control the handlers use is looked up by the Name it got in
            // InitializeComponent. Renaming a control there without changing the matching string
            // here leaves the field null.
            this.searchBorder = FindPresenterByName<CPF.Controls.Border>("evaHHLtmQZG0");
            this.searchTextBox = FindPresenterByName<Controls.PlaceholderTextBox>("TbSearch");
            this.clearSearchButton = FindPresenterByName<Button>("Btn_clearSearch");
            this.closeImage = FindPresenterByName<Picture>("img_close");
            this.searchImage = FindPresenterByName<Picture>("HisSearchImg");
            this.allScrollGrid = FindPresenterByName<CPF.Controls.Grid>("AllScroll");
            this.fileScrollGrid = FindPresenterByName<CPF.Controls.Grid>("FileScroll");
            this.pictureScrollGrid = FindPresenterByName<CPF.Controls.Grid>("PictureScroll");
            this.picturePanel = FindPresenterByName<CPF.Controls.WrapPanel>("spPicture");
            this.allListBox = FindPresenterByName<CPF.Controls.ListBox>("AllSbox");
            this.fileScrollViewer = FindPresenterByName<CPF.Controls.ScrollViewer>("SpFile");
            this.allScrollViewer = FindPresenterByName<CPF.Controls.ScrollViewer>("SpAll");
            this.fileListBox = FindPresenterByName<CPF.Controls.ListBox>("FileSbox");
            this.pictureScrollViewer = FindPresenterByName<CPF.Controls.ScrollViewer>("SpPic");
            // Only the All viewer is hooked here because it is the one visible first. The picture
            // and file viewers get the same four handlers the first time their tab opens, in
            // TabTextBlock_Click.
            this.allScrollViewer.MouseWheel += ScrollViewer_MouseWheel;
            this.allScrollViewer.PropertyChanged += ScrollViewer_PropertyChanged;
            this.allScrollViewer.MouseEnter += ScrollViewer_MouseEnter;
            this.allScrollViewer.MouseLeave += ScrollViewer_MouseLeave;
            this.searchTextBox.TextChanged += SearchTextBox_TextChanged;
            // GetScrollBar hides the viewer's own bar, so the bar only appears while the pointer
            // is over the viewer, through the enter and leave handlers.
            this.allScrollBar = GetScrollBar(allScrollViewer);
        }

        /// <summary>
        /// 将查询获得的消息记录转化为界面渲染对象
        /// </summary>
        /// <param name="records">消息记录</param>
        /// <param name="isReturn">是否是直接返回渲染对象</param>
        /// <returns>返回渲染对象</returns>
        List<FileItems.FileItem> ConvertAndAdd(List<TalkBase.ChatMessageRecord> records, bool isReturn = false)
        {
            // After the first load, records are reversed in place and each one is then inserted at
            // index 0, which puts the batch ahead of the held rows in its original order. Example:
            // with A,B held, X,Y,Z becomes Z,Y,X, and inserting each gives Z,A,B, then Y,Z,A,B,
            // then X,Y,Z,A,B. The reversal happens with isReturn too, so the caller's list is
            // changed and search results come back reversed.
            if (messagesLoaded)
            {
                records.Reverse();
            }

            List<FileItem> result = new List<FileItems.FileItem>();
            foreach (var item in records)
            {
                FileItem fileItem = new FileItems.FileItem();
                // Image rows show the speaker's avatar, name and time. A web source URL shows the
                // thumbnail URL, and any other source shows the local source path itself.
                if (item.ChatMessageType == (int)ChatContentType.Image)
                {
                    CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(item.SpeakerID);

                    fileItem.SortOrder = 1;
                    fileItem.Picture = AvatarCache.GetHeadImage(user);
                    fileItem.mainStr = user.DisplayName;
                    fileItem.dateStr = UiResources.FormatChatTime(item.OccureTime);

                    string imageUrl = UiResources.IsWebUrl(item.SourceFileUrl) ? item.ThumbnailUrl : item.SourceFileUrl;
                    fileItem.contentImg = imageUrl;

                    fileItem.SetPendingText(item.GUID);
                }
                else if (item.ChatMessageType == (int)ChatContentType.File)
                {
                    CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(item.SpeakerID);
                    string fileName = item.ContentString;

                    fileItem.SortOrder = 2;
                    fileItem.Picture = AvatarCache.GetHeadImage(user);
                    fileItem.mainStr = user.DisplayName;
                    fileItem.dateStr = UiResources.FormatChatTime(item.OccureTime);
                    fileItem.content = PublicHelper.GetSizeString((ulong)item.SourceFileSize);

                    // Content starts as the size text and is replaced when the source is not on
                    // disk: a web URL means the file was never downloaded, and any other path
                    // means the local copy was removed.
                    if (!File.Exists(item.SourceFileUrl))
                    {
                        if (UiResources.IsWebUrl(item.SourceFileUrl))
                            fileItem.content = "未下载";
                        else
                        {
                            fileItem.content = "";
                            fileItem.fileDelTip = "(文件已删除)";
                        }
                    }

                    // The icon is chosen from the file name stored in ContentString.
                    fileItem.FileImg = ResourceDialogs.LoadKindIcon(fileName);
                    fileItem.FileName = fileName;
                }
                else if (item.ChatMessageType == (int)ChatContentType.Text)
                {
                    // ChatBoxContent2 splits the stored content into plain text and a map from
                    // character positions to non-text items, and BuildTextBlocks turns that into
                    // lines of characters and emotion pictures.
                    ChatBoxContent2 boxContent = new ChatBoxContent2(item.ContentString, item.GetEmotionDic());
                    string text = boxContent.Text;

                    Dictionary<uint, uint> nonTextItems = boxContent.NonTextItemDictionary;
                    // Messages flagged IsSnapchat2 show only a fixed label, and the empty map
                    // means no emotion is placed into it.
                    if (item.IsSnapchat2)
                    {
                        text = "[阅后即焚]";
                        nonTextItems = new Dictionary<uint, uint>();
                    }

                    List<Block> blocks = BuildTextBlocks(text, nonTextItems);

                    CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(item.SpeakerID);
                    // Across both converters SortOrder is 0 for text, 1 for images and 2 for
                    // files.
                    fileItem.SortOrder = 0L;
                    fileItem.mainStr = user.DisplayName;
                    fileItem.Picture = AvatarCache.GetHeadImage(user);
                    fileItem.dateStr = UiResources.FormatChatTime(item.OccureTime);

                    fileItem.SetBlocks(blocks);
                }
                else
                {
                    // Records of any other content type produce no row at all, so they never
                    // appear in the All tab or in search results.
                    continue;
                }

                // With isReturn the rows go only into the returned list and flatAllLists is
                // untouched. Otherwise the returned list stays empty.
                if (!isReturn)
                {
                    if (messagesLoaded)
                    {
                        itemGroups.flatAllLists.Insert(0, fileItem);
                    }
                    else
                    {
                        itemGroups.flatAllLists.Add(fileItem);
                    }
                }
                else
                    result.Add(fileItem);
            }

            return result;
        }

        /// <summary>
        /// 将消息记录转化为文件渲染对象
        /// </summary>
        /// <param name="dataList">消息记录</param>
        /// <param name="flatFileLists">渲染对象</param>
        void ConverCofFileListAndAdd(List<TalkBase.ChatMessageRecord> dataList, List<FileItems.FileItem> flatFileLists)
        {
            // The page is reversed in place and then appended, so unlike ConvertAndAdd each new
            // batch goes to the end of the given list.
            dataList.Reverse();

            if (dataList.Count > 0)
            {
                foreach (var item in dataList)
                {
                    CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(item.SpeakerID);
                    string fileName = item.ContentString;
                    FileItem fileItem = new FileItems.FileItem();
                    fileItem.SortOrder = 2;
                    // File rows put the file name in the main text and the speaker's name on the
                    // right, and fileSavePath keeps the source URL or path.
                    fileItem.mainStr = fileName;
                    fileItem.dateStr = UiResources.FormatChatTime(item.OccureTime);
                    fileItem.content = PublicHelper.GetSizeString((ulong)item.SourceFileSize);
                    fileItem.fileSavePath = item.SourceFileUrl;

                    // Applies the same missing-file rule as ConvertAndAdd: a web URL reads as not
                    // downloaded, and any other path as deleted.
                    if (!File.Exists(item.SourceFileUrl))
                    {
                        if (UiResources.IsWebUrl(item.SourceFileUrl))
                            fileItem.content = "未下载";
                        else
                        {
                            fileItem.content = "";
                            fileItem.fileDelTip = "(文件已删除)";
                        }
                    }

                    fileItem.FileImg = ResourceDialogs.LoadKindIcon(fileName);
                    fileItem.rightNameF = user.DisplayName;
                    flatFileLists.Add(fileItem);
                }
            }

            // The ListBox is pointed at the given list even when the page was empty. Searches pass
            // a fresh list, so flatFileLists keeps the unfiltered rows for when the search is
            // cleared.
            fileListBox.SelectedIndex = -1;
            fileListBox.Items = flatFileLists;
            // This flag gates LoadModelFileByPage's early return and the first-load scroll check
            // in ScrollViewer_PropertyChanged.
            filesLoaded = true;
        }

        /// <summary>
        /// 获取指定时间前10条记录
        /// </summary>
        /// <param name="page">查询结果</param>
        void LoadPicByTime(TalkBase.ChatRecordPage page)
        {
            // The page argument is overwritten by a query for pageSize records at pictureLoadPage.
            if (isPrivateChat)
                page = GetChatRecordPersister().GetChatRecordPage4Type(1, currentUserId, chatId, pageSize, pictureLoadPage, null);
            else
                page = GetChatRecordPersister().GetGroupChatRecordPage4Type(1, chatId, pageSize, pictureLoadPage, null);

            List<ChatMessageRecord> records = page.Content;
            // After reversing, the first loadedPictureCount % 10 records were already shown by an
            // earlier call on the same page, so they are dropped. Example: with 4 pictures loaded,
            // pictureLoadPage is 0 and the walk resumes at the fifth record. The literal 10
            // matches pageSize as the constructors set it, and both the page index and this skip
            // count depend on that.
            records.Reverse();
            records.RemoveRange(0, loadedPictureCount % 10);

            // Records are walked in reverse page order, past the ones of this page already loaded
            // (removed above). The first record whose second differs from pictureTime ends the
            // group and becomes the next group's time; that record is not added.
            foreach (var item in records)
            {
                if (pictureTime.ToString("yyyy-MM-dd HH:mm:ss") != item.OccureTime.ToString("yyyy-MM-dd HH:mm:ss"))
                {
                    pictureTime = item.OccureTime;
                    break;
                }
                else
                {
                    // pictureTimeCount tells LoadModelImageByTime whether this group added any
                    // picture and therefore needs a header.
                    ++pictureTimeCount;
                }
                
                FileItem pictureItem = new FileItems.FileItem();

                pictureItem.SortOrder = 1;

                string imageUrl = UiResources.IsWebUrl(item.SourceFileUrl) ? item.ThumbnailUrl : item.SourceFileUrl;
                pictureItem.contentImg = imageUrl;

                itemGroups.flatPicLists.Add(pictureItem);
                ++loadedPictureCount;
            }

            //计算下次加载次数
            if (loadedPictureCount >= totalPictureCount)
                pictureLoadPage = -1;
            else
            {
                // Example: 14 of 25 loaded gives page 1, where the skip above drops the first 4
                // records. Once all 25 are loaded, pictureLoadPage becomes -1 and later loads
                // return at once.
                pictureLoadPage = loadedPictureCount / 10;
            }

            // Recurses when this call ended exactly on a page boundary with pictures left and
            // pictureTime still matching pictureTimeText. That means the whole page was walked
            // without reaching a different second, so the group may go on into the next page.
            // Example: all 10 records of page 0 share one second, so loadedPictureCount is 10,
            // pictureLoadPage is 1, and page 1 is walked with nothing skipped.
            if (loadedPictureCount % 10 == 0 && loadedPictureCount < totalPictureCount && pictureTimeText == pictureTime.ToString("yyyy-MM-dd HH:mm:ss"))
            {
                LoadPicByTime(page);
            }
        }

        /// <summary>
        /// 鼠标离开触发方法
        /// </summary>
        void ScrollViewer_MouseLeave(object sender, CPF.Input.MouseEventArgs e)
        {
            // Hides the current tab's bar when the pointer leaves. The picture and file bars exist
            // only after their tab has opened, which is also the only time currentScrollName names
            // those tabs.
            switch (currentScrollName)
            {
                case "AllScroll":
                    {
                        allScrollBar.Visibility = CPF.Visibility.Hidden;
                        break;
                    }
                case "PictureScroll":
                    {
                        pictureScrollBar.Visibility = CPF.Visibility.Hidden;
                        break;
                    }
                case "FileScroll":
                    {
                        fileScrollBar.Visibility = CPF.Visibility.Hidden;
                        break;
                    }
            }
        }

        /// <summary>
        /// 鼠标进入触发方法
        /// </summary>
        void ScrollViewer_MouseEnter(object sender, CPF.Input.MouseEventArgs e)
        {
            // Shows the current tab's bar while the pointer is over a viewer, paired with
            // ScrollViewer_MouseLeave.
            switch (currentScrollName)
            {
                case "AllScroll":
                    {
                        allScrollBar.Visibility = CPF.Visibility.Visible;
                        break;
                    }
                case "PictureScroll":
                    {
                        pictureScrollBar.Visibility = CPF.Visibility.Visible;
                        break;
                    }
                case "FileScroll":
                    {
                        fileScrollBar.Visibility = CPF.Visibility.Visible;
                        break;
                    }
            }
        }

        /// <summary>
        /// 改变页大小触发方法
        /// </summary>
        void ScrollViewer_PropertyChanged(object sender, CPF.CPFPropertyChangedEventArgs e)
        {
            // Notifications for ExtentHeight itself are ignored. The adjustments below run on
            // other property changes of any of the three viewers, since all three share this
            // handler.
            if (e.PropertyName == "ExtentHeight")
            {
                return;
            }
            else
            {
                // Before the picture or file tab has finished its first load, any extent means
                // content has arrived, so the current tab is scrolled to its end.
                if (!picturesLoaded && pictureScrollViewer.ExtentHeight > 0)
                {
                    ScrollToBottom();
                }

                if (!filesLoaded && fileScrollViewer.ExtentHeight > 0)
                {
                    ScrollToBottom();
                }

                // The wheel handler sets previousExtentHeight just before a load at the top, and
                // setting the offset to the growth in extent keeps the earlier rows where they
                // were. Example: at extent 1000 and offset 0, a load adds 400, so the new extent
                // is 1400 and the offset becomes 400. The value is reset to 0 so the shift happens
                // once per load.
                if (previousExtentHeight != 0)
                {
                    switch (currentScrollName)
                    {
                        case "AllScroll":
                            allScrollViewer.VerticalOffset = allScrollViewer.ExtentHeight - previousExtentHeight;
                            break;
                        case "PictureScroll":
                            pictureScrollViewer.VerticalOffset = pictureScrollViewer.ExtentHeight - previousExtentHeight;
                            break;
                        case "FileScroll":
                            fileScrollViewer.VerticalOffset = fileScrollViewer.ExtentHeight - previousExtentHeight;
                            break;
                    }

                    previousExtentHeight = 0;
                }
            }
        }

        /// <summary>
        /// 使用鼠标滚轮触发方法
        /// </summary>
        void ScrollViewer_MouseWheel(object sender, CPF.Input.MouseWheelEventArgs e)
        {
            // Any exception from a load is shown to the user and logged as fatal, so it does not
            // leave the wheel event.
            try
            {
                if (itemGroups == null) return;
                switch (currentScrollName)
                {
                    case "AllScroll":
                        {
                            // While a search is showing, the All tab holds the complete result in
                            // one page, so no paging happens.
                            if (!string.IsNullOrEmpty(GetSearchText()))
                                return;
                            // Delta.Y > 0 is an upward wheel turn. At the top with the history
                            // exhausted, it only shows a notice.
                            if (allScrollViewer.VerticalOffset == 0 && noMoreMessages && e.Delta.Y > 0)
                            {
                                UiResources.ShowMessage("无新消息");
                                return;
                            }
                            if (allScrollViewer.VerticalOffset == 0 && !noMoreMessages)
                            {
                                // A page index of 0 means the held count is not a full multiple of
                                // pageSize, so the last page came back short and nothing is
                                // loaded.
                                int pageindex = GetNextPageIndex(itemGroups.flatAllLists);
                                if (pageindex != 0)
                                {
                                    // The extent before the load is kept so that
                                    // ScrollViewer_PropertyChanged can shift the offset by the
                                    // added height.
                                    previousExtentHeight = (int)allScrollViewer.ExtentHeight;
                                    LoadModelMessageByPage(pageindex, GetSearchText());
                                }
                            }
                            break;
                        }
                    case "PictureScroll":
                        {
                            if (!string.IsNullOrEmpty(GetSearchText()))
                                return;
                            if (pictureScrollViewer.VerticalOffset == 0)
                            {
                                if (picturesLoaded && pictureLoadPage >= 0)
                                {
                                    previousExtentHeight = (int)pictureScrollViewer.ExtentHeight;

                                    // A fresh flatPicLists for each group keeps the new group's
                                    // pictures out of the list filled for the earlier group.
                                    itemGroups.flatPicLists = new List<FileItems.FileItem>();
                                    LoadModelImageByTime();
                                }
                            }
                            break;
                        }
                    case "FileScroll":
                        {
                            // The file tab pages without a search check and uses the same
                            // page-index rule as the All tab.
                            if (fileScrollViewer.VerticalOffset == 0)
                            {
                                int pageindex = GetNextPageIndex(itemGroups.flatFileLists);
                                if (pageindex != 0)
                                {
                                    previousExtentHeight = (int)fileScrollViewer.ExtentHeight;
                                    LoadModelFileByPage(pageindex);
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                UiResources.ShowMessage(ex.Message);
                AvatarCache.GetLogger().Log(ex, "聊天记录界面", ESBasic.Loggers.ErrorLevel.Fatal);
            }

        }

        /// <summary>
        /// 根据传进来的控件名称返回对应的滚动条
        /// </summary>
        ScrollBar GetScrollBar(ScrollViewer viewer)
        {
            // Hides the viewer's built-in bar, then takes the second child of the viewer's first
            // child grid as the ScrollBar and hides it too, so only the enter and leave handlers
            // ever show it. This relies on the ScrollViewer's visual child layout.
            viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            var viewerChildren = viewer.GetChildren();
            var grid = viewerChildren[0] as Grid;
            var gridChildren = grid.GetChildren();
            var scrollBar = gridChildren[1] as ScrollBar;
            scrollBar.Visibility = CPF.Visibility.Hidden;

            return scrollBar;
        }

        /// <summary>
        /// 重置界面到最底端
        /// </summary>
        internal void ScrollToBottom()
        {
            // An offset of extent minus viewport height puts the last row at the bottom edge.
            // Example: extent 1400 and viewport 544 give offset 856. Any name other than the first
            // two is treated as the file tab.
            switch (currentScrollName)
            {
                case "AllScroll":
                    allScrollViewer.VerticalOffset = allScrollViewer.ExtentHeight - allScrollViewer.ViewportHeight;
                    break;
                case "PictureScroll":
                    pictureScrollViewer.VerticalOffset = pictureScrollViewer.ExtentHeight - pictureScrollViewer.ViewportHeight;
                    break;
                default:
                    fileScrollViewer.VerticalOffset = fileScrollViewer.ExtentHeight - fileScrollViewer.ViewportHeight;
                    break;
            }
        }

        /// <summary>
        /// The base closing logic runs first. The window then disposes itself and removes this
        /// chat's entry, keyed by chatId, from the main window's SessionMap.
        /// </summary>
        protected override void OnClosing(ClosingEventArgs e)
        {
            base.OnClosing(e);
            Dispose();
            Login.LoginWindow.mainWin.SessionMap.Remove(chatId);
        }

        #region 界面模块内容响应事件

        /// <summary>
        /// Highlights the search border and shows the clear button while the box has focus.
        /// </summary>
        void ElTextBoxGotFocus()
        {
            searchBorder.Background = "#E7E7E9";
            searchBorder.BorderFill = Color.FromRgb(173, 173, 173);
            clearSearchButton.Visibility = CPF.Visibility.Visible;
        }

        /// <summary>
        /// Losing focus resets the look and empties the text. The TextChanged handler then takes
        /// its empty-text branch and restores the unfiltered list.
        /// </summary>
        void ElTextBoxLoseFocus()
        {
            searchBorder.Background = "#F3F3F3";
            searchBorder.BorderFill = null;
            clearSearchButton.Visibility = CPF.Visibility.Collapsed;
            searchTextBox.Text = "";
        }

        /// <summary>
        /// The clear button does the same reset as losing focus, including the restore through
        /// TextChanged.
        /// </summary>
        void ButtonCloseEL()
        {
            searchBorder.Background = "#F3F3F3";
            searchBorder.BorderFill = null;
            clearSearchButton.Visibility = CPF.Visibility.Collapsed;
            searchTextBox.Text = "";
        }

        /// <summary>
        /// Both top buttons share this handler. The sender's Name picks which icon is lit, and any
        /// name other than Btn_search is treated as the close button.
        /// </summary>
        void TopButtonEnter(object sender, CPF.Input.MouseEventArgs e)
        {
            Button b = (Button)sender;
            string buttonName = b.Name;

            switch (buttonName)
            {
                case "Btn_search":
                    {
                        searchImage.Source = "Images\\Toolbar\\HisSearchImgLighted.png";
                        break;
                    }
                default:
                    {
                        closeImage.Source = "Images\\Toolbar\\iconCloseLighted.png";
                        break;
                    }
            }

        }

        /// <summary>
        /// Restores the unlit icon, using the same name rule as TopButtonEnter.
        /// </summary>
        void TopButtonLeave(object sender, CPF.Input.MouseEventArgs e)
        {
            Button b = (Button)sender;
            string buttonName = b.Name;
            switch (buttonName)
            {
                case "Btn_search":
                    {
                        searchImage.Source = "Images\\Toolbar\\HisSearchImg.png";
                        break;
                    }
                default:
                    {
                        closeImage.Source = "Images\\Toolbar\\iconClose.png";
                        break;
                    }
            }
        }

        /// <summary>
        /// Wired to the search button's Click through OnSearchButtonClick.
        /// </summary>
        void Minimize_Click(object sender, CPF.Input.MouseEventArgs e)
        {
            base.WindowState = CPF.Controls.WindowState.Minimized;
        }

        /// <summary>
        /// Close goes through OnClosing, which disposes the window and removes its SessionMap
        /// entry.
        /// </summary>
        void Btn_close_Click(object sender, CPF.Input.MouseEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 修改界面显示内容以及顶部相关状态
        /// </summary>
        /// <param name="textBlockName">渲染内容名称</param>
        /// <param name="grid">界面对象</param>
        void SwitchTab(string textBlockName, CPF.Controls.Grid grid)
        {
            // currentScrollName and currentTabTextName must always name a grid and a label that
            // exist, because the lookup results are used without a null check. Selecting the tab
            // already shown returns with no change.
            CPF.Controls.Grid currentGrid = this.FindPresenterByName<CPF.Controls.Grid>(currentScrollName);
            if (currentGrid.Name == grid.Name)
                return;

            CPF.Controls.TextBlock currentTextBlock = this.FindPresenterByName<CPF.Controls.TextBlock>(currentTabTextName);
            // The old label goes back to black, and the new one gets the same green the All label
            // starts with.
            currentTextBlock.Foreground = Color.Black;
            currentGrid.Visibility = CPF.Visibility.Collapsed;

            CPF.Controls.TextBlock newTextBlock = this.FindPresenterByName<CPF.Controls.TextBlock>(textBlockName);
            newTextBlock.Foreground = Color.FromRgb(26, 173, 25);
            grid.Visibility = CPF.Visibility.Visible;
            // Both names are updated last, so every per-tab switch in the scroll, enter, leave and
            // search handlers follows the new tab from here on.
            currentTabTextName = textBlockName;
            currentScrollName = grid.Name;
        }

        /// <summary>
        /// 全部,图片，文档的文本点击后触发
        /// </summary>
        void TabTextBlock_Click(object sender, CPF.Input.MouseEventArgs e)
        {
            TextBlock tb = (TextBlock)sender;
            string textBlockName = tb.Name;
            switch (textBlockName)
            {
                case "AllTextBlock":
                    {
                        // Moving focus to the clear button takes it away from the search box, so
                        // if the box had focus, its LostFocus handler clears the search before the
                        // tab changes.
                        clearSearchButton.Focus();
                        if (tb.Name == currentTabTextName)
                            return;
                        SwitchTab("AllTextBlock", this.allScrollGrid);
                        break;
                    }
                case "PictureTextBlock":
                    {
                        clearSearchButton.Focus();
                        if (tb.Name == currentTabTextName)
                            return;
                        // The "PictureTextBlock" label opens the picture grid and loads pictures;
                        // the default case below opens the file grid.
                        SwitchTab("PictureTextBlock", this.pictureScrollGrid);
                        // The four viewer handlers and the scroll bar are attached only before the
                        // first picture load, so they are not hooked twice. LoadModelImageByTime
                        // then runs on each switch to this tab and continues from
                        // loadedPictureCount, or returns at once when everything is loaded.
                        if (!picturesLoaded)
                        {
                            pictureScrollViewer.MouseWheel += ScrollViewer_MouseWheel;
                            pictureScrollViewer.PropertyChanged += ScrollViewer_PropertyChanged;
                            pictureScrollViewer.MouseEnter += ScrollViewer_MouseEnter;
                            pictureScrollViewer.MouseLeave += ScrollViewer_MouseLeave;
                            pictureScrollBar = GetScrollBar(pictureScrollViewer);
                        }
                        if (itemGroups != null)
                            LoadModelImageByTime();
                        break;
                    }
                default:
                    {
                        clearSearchButton.Focus();
                        if (tb.Name == currentTabTextName)
                            return;
                        // This case is reached by the "FileTextBlock" label (and any other name)
                        // and shows the file grid.
                        SwitchTab("FileTextBlock", this.fileScrollGrid);
                        // As with pictures, the handlers are attached only once, and
                        // LoadModelFileByPage(0) loads only on the first visit.
                        if (!filesLoaded)
                        {
                            fileScrollViewer.MouseWheel += ScrollViewer_MouseWheel;
                            fileScrollViewer.PropertyChanged += ScrollViewer_PropertyChanged;
                            fileScrollViewer.MouseEnter += ScrollViewer_MouseEnter;
                            fileScrollViewer.MouseLeave += ScrollViewer_MouseLeave;
                            fileScrollBar = GetScrollBar(fileScrollViewer);
                        }
                        LoadModelFileByPage(0);
                        break;
                    }
            }
        }

        /// <summary>
        /// 搜索框中的文本发生改变后触发
        /// </summary>
        void SearchTextBox_TextChanged(object sender, System.EventArgs e)
        {
            string searchText = searchTextBox.Text.Trim();

            // The All and picture tabs both search messages, and only the file tab searches files.
            if (currentScrollName != "FileScroll")
            {
                // Empty text puts the held message list back into the ListBox.
                if (string.IsNullOrEmpty(searchText))
                {
                    allListBox.SelectedIndex = -1;
                    allListBox.Items = itemGroups.flatAllLists;
                    return;
                }
                else
                {

                    // The search asks for one page of totalRecordCount records at index 0 with
                    // type code 100, so all matches come back at once. ConvertAndAdd runs with
                    // isReturn and leaves flatAllLists intact.
                    TalkBase.ChatRecordPage page = null;
                    if (isPrivateChat)
                    {
                        page = GetChatRecordPersister().GetChatRecordPage4Type(
                            100, currentUserId, chatId, totalRecordCount, 0, searchText);
                    }
                    else
                    {
                        page = GetChatRecordPersister().GetGroupChatRecordPage4Type(
                            100, chatId, totalRecordCount, 0, searchText);
                    }

                    List<TalkBase.ChatMessageRecord> records = page.Content;
                    List<FileItems.FileItem> items = ConvertAndAdd(records, true);
                    allListBox.SelectedIndex = -1;
                    allListBox.Items = items;

                    // Searching from the picture tab switches to the All tab, where the results
                    // are shown.
                    SwitchTab("AllTextBlock", this.allScrollGrid);
                }

            }
            else
            {
                if (string.IsNullOrEmpty(searchText))
                {
                    fileListBox.SelectedIndex = -1;
                    fileListBox.Items = itemGroups.flatFileLists;
                    return;
                }
                else
                {
                    TalkBase.ChatRecordPage page = null;
                    if (isPrivateChat)
                    {
                        page = GetChatRecordPersister().GetChatRecordPage4Type(
                            2, currentUserId, chatId, totalRecordCount, 0, searchText);
                    }
                    else
                    {
                        page = GetChatRecordPersister().GetGroupChatRecordPage4Type(
                            2, chatId, totalRecordCount, 0, searchText);
                    }

                    List<TalkBase.ChatMessageRecord> records = page.Content;
                    // A fresh list keeps flatFileLists unfiltered, and ConverCofFileListAndAdd
                    // points fileListBox at the results.
                    ConverCofFileListAndAdd(records, new List<FileItem>());

                    SwitchTab("FileTextBlock", this.fileScrollGrid);
                }
            }

            // Reached only with non-empty text, because both empty branches return.
            ScrollToBottom();
        }

        /// <summary>
        /// 计算下一次加载的页码
        /// </summary>
        int GetNextPageIndex(List<FileItems.FileItem> items)
        {
            // Returns the next page's index only when the held count is a positive multiple of
            // pageSize, that is, when every page so far came back full. Example: 20 rows with
            // pageSize 10 give 2, while 23 rows or 0 rows give 0, which callers read as no further
            // page.
            if (items.Count >= pageSize && items.Count % pageSize == 0)
            {
                return items.Count / pageSize;
            }
            else
                return 0;
        }

        /// <summary>
        /// 拆分消息内容并渲染
        /// </summary>
        /// <param name="content">消息内容</param>
        /// <param name="dic">替换索引</param>
        /// <returns>渲染对象</returns>
        List<Block> BuildTextBlocks(string content, Dictionary<uint, uint> dic)
        {
            // Each line is an outer Block 552 wide that holds one inner word-wrapping Block at
            // most 415 wide, and characters and emotion pictures go into that inner Block.
            List<Block> result = new List<Block>();
            Block line = new Block()
            {
                TextAlignment = CPF.Drawing.TextAlignment.Left,
                Width = 552,
            };

            line.Add(
                      new Block()
                      {
                          WordWarp = true,
                          MaxWidth = 415,
                          Margin = new Thickness(0, 5, 0, 0)
                      }
                   );
            // The first pass turns each character position into a ProfileItem, marked inactive,
            // when the position is in dic, or into a ToggleItem, marked active, for a plain
            // character. The second pass relies on that active flag to know which type to cast to.
            List<IActivatable> items = new List<IActivatable>();
            var chars = content.ToCharArray();
            // index counts characters from 0 and is matched against dic's keys.
            uint index = 0;

            foreach (var item in chars)
            {
                string charText = item.ToString();
                // A position in dic carries an emotion (the input exports it as a placeholder
                // character). Every other character, a newline included, becomes a text item below.
                if (dic.ContainsKey(index))
                {
                    string emotionName = string.Empty;
                    // Values below 9 give a name made of "[em_" followed by the value plus one,
                    // and larger values give just the value plus one. Example: 3 gives "[em_4" and
                    // 12 gives "13". The picture path is ResourceRoot plus that name plus ".png".
                    if (dic[index] < 9)
                    {
                        emotionName = "[em_" + (dic[index] + 1).ToString();
                    }
                    else
                    {
                        int emotionIndex = (int)dic[index];
                        ++emotionIndex;
                        emotionName = emotionIndex.ToString();
                    }

                    ProfileItem emotion = new ProfileItem();
                    emotion.SetActive(false);
                    emotion.Description = emotionName;
                    emotion.Name = UiResources.ResourceRoot + emotion.Description + ".png";
                    items.Add(emotion);
                }
                else
                {
                    if (charText == "\n")
                    {
                        charText = "\n";
                    }
                    ToggleItem textItem = new ToggleItem();
                    textItem.SetActive(true);
                    textItem.Label = charText;
                    items.Add(textItem);
                }

                index++;
            }

            // In the second pass, a newline closes the current line into result and starts a fresh
            // one. Other characters are added as DocumentChar, and emotions as 24x24 pictures that
            // are only scaled down.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].IsActive())
                {
                    ToggleItem textItem = (ToggleItem)items[i];
                    if (textItem.Label == "\n")
                    {
                        result.Add(line);
                        line = new Block()
                        {
                            TextAlignment = CPF.Drawing.TextAlignment.Left,
                            Width = 552,
                        };

                        line.Add(
                                new Block()
                                {
                                    WordWarp = true,
                                    MaxWidth = 415,
                                    Margin = new Thickness(0, 5, 0, 0)
                                }
                            );
                    }
                    else
                    {
                        // Each ToggleItem holds a single character, so index 0 is the whole label.
                        char character = textItem.Label.ToCharArray()[0];
                        Block inner = (Block)line.Children[0];
                        inner.Children.Add(new DocumentChar(character));
                    }
                }
                else
                {
                    ProfileItem emotion = (ProfileItem)items[i];
                    Block inner = (Block)line.Children[0];
                    inner.Children.Add(new InlineUIContainer()
                    {
                        UIElement = new Picture()
                        {
                            Source = emotion.Name,
                            Width = 24,
                            Height = 24,
                            Stretch = Stretch.Uniform,
                            StretchDirection = StretchDirection.DownOnly,
                        }
                    });
                }
            }

            // The last line is always added, so result holds one line more than the number of
            // newlines. Example: "ab\nc" gives the two lines "ab" and "c", and empty content gives
            // one empty line.
            result.Add(line);

            return result;
        }
        #endregion
        #region xaml转换

        /// <summary>
        /// These adapt CPF command callbacks to the event-style handlers above by casting the
        /// second argument to MouseEventArgs.
        /// </summary>
        void OnSearchButtonPointerEnter(CPF.CpfObject e, object g) => TopButtonEnter(e, (CPF.Input.MouseEventArgs)g);
        void OnSearchButtonPointerLeave(CPF.CpfObject e, object g) => TopButtonLeave(e, (CPF.Input.MouseEventArgs)g);
        void OnSearchButtonClick(CPF.CpfObject e, object g) => Minimize_Click(e, (CPF.Input.MouseEventArgs)g);
        void OnCloseButtonPointerEnter(CPF.CpfObject e, object g) => TopButtonEnter(e, (CPF.Input.MouseEventArgs)g);
        void OnCloseButtonPointerLeave(CPF.CpfObject e, object g) => TopButtonLeave(e, (CPF.Input.MouseEventArgs)g);
        void OnCloseButtonClick(CPF.CpfObject e, object g) => Btn_close_Click(e, (CPF.Input.MouseEventArgs)g);
        /// <summary>
        /// Clicking the top bar starts a window drag, so the window can be moved by the bar built
        /// in InitializeComponent.
        /// </summary>
        void OnTitleBarClick(CPF.CpfObject e, object g) => DragMove();
        void OnAllTextBlockClick(CPF.CpfObject e, object g) => TabTextBlock_Click(e, (CPF.Input.MouseEventArgs)g);
        void OnPictureTextBlockClick(CPF.CpfObject e, object g) => TabTextBlock_Click(e, (CPF.Input.MouseEventArgs)g);
        void OnFileTextBlockClick(CPF.CpfObject e, object g) => TabTextBlock_Click(e, (CPF.Input.MouseEventArgs)g);

        #endregion
    }
}
