/*
 * Builds the main window's control tree in code, then loads its skin and, outside design mode,
 * sets the icon, binds named parts and starts the user session.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Shapes;
using Assets;
using ChatInfo.Views;
using ContactDisplay;
using FriendTree;
using GroupTree;
using OrgTree;
using RecentChats;
using Resources;
using UserListViews;

namespace EvteMex.Flat.Linux.Views {
    public partial class MainWindow : Window, 
        IContactDisplayProvider {
        /// <summary>
        /// Five panels share content row 2; only the first grid, holding the recent-chat list,
        /// starts visible, and the other four start collapsed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent() {
            Cursor = Cursors.Wait;
            CanResize = true;
            CommandContext = this;
            Title = "网络会议系统_网会课堂，专业的混合式教学系统解决方案";
            MinWidth = 900;
            MinHeight = 650;
            Width = 900;
            Height = 650;
            Background = Color.Transparent;
            Children.Add(new Panel() { ClipToBounds = true, Background = Color.Transparent,Size=SizeField.Fill,
                Children = {
                    new Grid() {Size=SizeField.Fill,
                        ColumnDefinitions = {
                            new ColumnDefinition() {Width = 76},
                            new ColumnDefinition(),
                            new ColumnDefinition() {Width = 250},
                        },
                        Children = { 

                            new Grid() { Size=SizeField.Fill, Background = "#1B1B1B",
                                RowDefinitions = {
                                    new RowDefinition() {Height = 74},
                                    new RowDefinition(),
                                },
                                Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 0 } },
                                Children = { 

                                    new CPF.Controls.Grid() { Name = "PART_AccoutGrid",PresenterFor = this,Size=SizeField.Fill,Attacheds = { { global::CPF.Controls.Grid.RowIndex, 0 } },
                                        Children = { 
                                        new Button(){Classes = "AccountButton", MarginTop = 40, Width = 48, Height = 48, Cursor = Cursors.Hand, Commands = { { StringDecryptor.GetStringAt(3344), ShowUserInfoMenu }, }, Content = new Picture{IsAntiAlias = true, Width = 48, Height = 48,Name="PART_PortraitPicture" ,PresenterFor = this,Stretch = Stretch.Uniform, } },
                                        new Picture(){IsAntiAlias = true, Name = "PART_CenterPicture", Source = "/Resources/HeadDefaultBg.png",
                                            ToolTip = "点击更换头像", PresenterFor = this, Cursor = Cursors.Hand, Stretch = Stretch.None, MarginTop = 72, MarginRight = 12, Visibility = Visibility.Hidden },
                                    },
                                },
                                    new WrapPanel () {Size=SizeField.Fill,Attacheds = { { global::CPF.Controls.Grid.RowIndex, 1 } },Children={
                                        new Button(){ MarginLeft = 21,MarginTop = 68, Name="PART_SettingButton", PresenterFor = this, Classes = "AccountButton", Width=22 ,Height=42, Commands = { { StringDecryptor.GetStringAt(3344), HandleTitleMouseDown }, { StringDecryptor.GetStringAt(15104), HandleTitleMouseUp }, { StringDecryptor.GetStringAt(3288), HandleBodyMouseDown } },Content= new Grid{MarginLeft=4,Size=SizeField.Fill,Children= { new Picture(){MarginTop = 0, Name = "volume",PresenterFor=this,Width=21,Height=21,Stretch=Stretch.Uniform,Source="/Resources/main/Volume.png"},
                                        new CPF.Controls.TextBlock(){MarginRight=-5, MarginBottom = -1,FontSize=12,Text="通用设置" }} }   } ,

                                        new Ellipse() { Name="PART_messageIndicator", PresenterFor = this, Width = 12, Height = 12, Fill = Color.Red, IsAntiAlias = true, MarginLeft = 0, MarginTop=80, Visibility=Visibility.Collapsed },

                                        new Button(){MarginLeft = 21,MarginTop = 18, Name="PART_ClassButton", Classes = "AccountButton", Width=22 ,Height=42, Commands = { { StringDecryptor.GetStringAt(3344), HandleLogoMouseDown }, { StringDecryptor.GetStringAt(15104), HandleLogoMouseUp }, { StringDecryptor.GetStringAt(3288), HandleIconMouseDown } },Content= new Grid{MarginLeft=4,Size=SizeField.Fill,Children={ new Picture(){MarginTop = 0, Name = "lessonsSession",PresenterFor=this,Width=21,Height=21,Stretch=Stretch.Uniform, Source="/Resources/main/Lesson.png"},
                                        new CPF.Controls.TextBlock(){MarginRight=-5, MarginBottom = -1,FontSize=12,Text="班级课程" }} } },
                                        new Button(){MarginLeft = 21,MarginTop = 18, Name="PART_PrvLesson", Classes = "AccountButton", Width=22 ,Height=42, Commands = { { StringDecryptor.GetStringAt(3344), HandleSearchMouseDown }, { StringDecryptor.GetStringAt(15104), HandleSearchMouseUp }, { StringDecryptor.GetStringAt(3288), HandleAvatarMouseDown } },Content= new Grid{MarginLeft=4,Size=SizeField.Fill,Children={ new Picture(){MarginTop = 0, Name = "preparingLesson",PresenterFor=this,Width=21,Height=21,Stretch=Stretch.Uniform, Source="/Resources/main/PreLesson.png"},
                                        new CPF.Controls.TextBlock(){MarginRight=-5, MarginBottom = -1,FontSize=12,Text="备课空间" }} } },
                                        new Button(){MarginLeft = 21,MarginTop = 18, Name="PART_HistoryButton", PresenterFor = this, Classes = "AccountButton", Width=22 ,Height=42, Commands = { { StringDecryptor.GetStringAt(3344), HandleStatusMouseDown }, { StringDecryptor.GetStringAt(15104), HandleStatusMouseUp }, { StringDecryptor.GetStringAt(3288), HandleStatusIconMouseDown } },Content= new Grid{MarginLeft=4,Size=SizeField.Fill,Children={ new Picture(){MarginTop = 0, Name = "historyPlayer",PresenterFor=this, Width=21,Height=21, Stretch=Stretch.Uniform, Source="/Resources/main/History.png"},
                                        new CPF.Controls.TextBlock(){MarginRight=-5, MarginBottom = -1,FontSize=12,Text="回放管理" }} } },
                                    }
                                    },
                                    new Button() {MarginLeft = 25, MarginBottom=18, Name="PART_ExitButton",PresenterFor = this, Classes = "AccountButton", Width=26, Height=26, Cursor = Cursors.Hand, Attacheds = { { global::CPF.Controls.Grid.RowIndex, 1 } }, Commands = { { StringDecryptor.GetStringAt(3772), ToggleFlatMenu }, },Content = new Picture{Name="PART_ExitIcon", PresenterFor = this, Width=26, Height=26,Stretch=Stretch.Fill,Source="/Resources/main/关闭.png" }},
                                    new Ellipse() { Name="PART_updateIndicator", PresenterFor = this, Visibility=Visibility.Collapsed,Width = 12, Height = 12, Fill=Color.Red, IsAntiAlias=true, MarginRight = 20, MarginBottom=18, Attacheds = { { global::CPF.Controls.Grid.RowIndex, 1 } }},
                                }
                            },




                            new CPF.Controls.Panel(){ Name = "PART_MainGrid", PresenterFor = this,BorderFill="#DBDBDB",BorderThickness = new Thickness(0,1,1,1), BorderType = BorderType.BorderThickness,Size=SizeField.Fill,
                                Children={
                                    new Grid(){Size=SizeField.Fill,
                                        RowDefinitions = {
                                             new RowDefinition() {Height = 26},
                                             new RowDefinition() {Height = 36},
                                             new RowDefinition(),
                                        },
                                        ColumnDefinitions = {
                                             new ColumnDefinition() {Width = 250},
                                             new ColumnDefinition(),
                                        },
                                        Children = {
                                            new Grid(){ Name = "PART_DraggingGrid", PresenterFor = this, Background=Color.FromRgb(245,245,245), Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.RowIndex, 0 },{ global::CPF.Controls.Grid.ColumnSpan, 2 } }, Commands={{StringDecryptor.GetStringAt(3344), DragWindow},{StringDecryptor.GetStringAt(16128), CloseWindow}},
                                                ColumnDefinitions={new ColumnDefinition(){Width=250}, new ColumnDefinition()},
                                                Children = {
                                                    new Grid(){ Size=SizeField.Fill, Background=Color.FromRgb(245,245,245), Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1 } },Children = {
                                                         new Button(){Name="PART_virtualClassButton",PresenterFor = this,MarginRight = 102,Classes = "flatTitleButton",Width=34 ,Height=26,ToolTip="云课堂", BorderThickness = new Thickness(1), BorderType = BorderType.BorderThickness, Commands = { { StringDecryptor.GetStringAt(3232), HandleTopButtonEnter },{ StringDecryptor.GetStringAt(3288), HandleTopButtonLeave },{ StringDecryptor.GetStringAt(5248), ToggleTopMost }},Content=
                                                         new Grid(){ Width = 20, Height = 20,
                                                             Children={new Border() { Name="PART_virtualIndicatorBorder" ,PresenterFor = this, Width = 20,Height = 20, CornerRadius = "10", Background = Color.FromRgb(233,233,233),BorderFill = Color.Transparent,Visibility=Visibility.Collapsed},
                                                            new Picture(){ Name="PART_virtualIndicatorIcon",PresenterFor = this, Width = 20,Height = 20 ,Source = "/Resources/main/Microphone.png"}}},   },
                                                         new Button(){Name="PART_menuButton",PresenterFor = this,MarginRight = 68,Classes = "flatTitleButton",Width=34 ,Height=26,ToolTip="菜单", BorderThickness = new Thickness(1), BorderType = BorderType.BorderThickness, Commands = { { StringDecryptor.GetStringAt(3232), HandleMenuButtonEnter },{ StringDecryptor.GetStringAt(3288), HandleMenuButtonLeave },{ StringDecryptor.GetStringAt(3344), HandleListMouseDown }, },Content=new Picture(){Name="menuPicture",PresenterFor=this,Width=20,Height=20,Source="/Resources/main/fMenu.png"}},
                                                         new Button(){Name=StringDecryptor.GetStringAt(16366),PresenterFor = this,Visibility = Visibility.Collapsed,MarginRight = 34,Classes = "flatTitleButton",Width=34 ,Height=26,ToolTip=StringDecryptor.GetStringAt(7710), BorderThickness = new Thickness(1), BorderType = BorderType.BorderThickness, Commands = { { StringDecryptor.GetStringAt(3232), HandleHelpButtonEnter },{ StringDecryptor.GetStringAt(3288), HandleHelpButtonLeave },{ StringDecryptor.GetStringAt(3344), HandleMoreMouseDown }, },Content=new Picture(){Name=StringDecryptor.GetStringAt(16390),PresenterFor=this,Width=20,Height=20,Source=StringDecryptor.GetStringAt(16422)}},
                                                         new Button(){Name=StringDecryptor.GetStringAt(16544),PresenterFor = this,MarginRight = 34,Classes = "flatTitleButton",Width=34 ,Height=26,ToolTip=StringDecryptor.GetStringAt(7640), BorderThickness = new Thickness(1), BorderType = BorderType.BorderThickness, Commands = { { StringDecryptor.GetStringAt(3232), HandleSettingsButtonEnter },{ StringDecryptor.GetStringAt(3288), HandleSettingsButtonLeave },{ StringDecryptor.GetStringAt(3344), HandleGroupMouseDown }, },Content=new Picture(){Name=StringDecryptor.GetStringAt(16560),PresenterFor=this,Width=20,Height=20,Source=StringDecryptor.GetStringAt(16584)}},
                                                         new Button(){Name="PART_micButton",PresenterFor = this,MarginRight = 0,Classes = StringDecryptor.GetStringAt(16708),Width=34 ,Height=26, BorderThickness = new Thickness(1), BorderType = BorderType.BorderThickness, Commands = { { StringDecryptor.GetStringAt(3232), HandleCloseButtonEnter } ,{ StringDecryptor.GetStringAt(3288), HandleCloseButtonLeave },{ StringDecryptor.GetStringAt(3344), HandleCloseClick }, },Content=new Picture(){Name="micPicture",PresenterFor=this,Width=20,Height=20,Source="/Resources/main/fMicOpen.png"}},
                                                    }},
                                                }
                                            },

                                            new Grid(){Background=Color.FromRgb(245,245,245), Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.RowIndex, 0 },{ global::CPF.Controls.Grid.RowSpan, 2 } },
                                                ColumnDefinitions={new ColumnDefinition(){Width=250}, new ColumnDefinition()},
                                                Children={
                                                    new Grid(){Size=SizeField.Fill,Background=Color.FromRgb(245,245,245),BorderThickness = new Thickness(1),BorderFill=Color.FromRgb(231,231,231),BorderType = BorderType.BorderThickness, Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 0 } },
                                                        Children={
                                                            new Border() {MarginLeft = 14, MarginBottom = 14, Name=StringDecryptor.GetStringAt(16744) ,PresenterFor = this, Classes = StringDecryptor.GetStringAt(16744),Width=190,Height=26,CornerRadius = "4",
                                                                Child=new Grid { Children={new Picture(){ MarginLeft = -18,Width=16,Height=16,Source="/Resources/main/Search.png"  },
                                                                new global::CPF.Controls.TextBox(){AcceptsReturn = false, Name = "PART_searchTextBox",PresenterFor=this,Classes="SearchTextBox",Foreground="#666666", MarginLeft = 0, MarginTop=6, Width=144 ,Height=26,Background = Color.Transparent,  Commands = {{ "GotFocus", "ontextfocus", null },{ "LostFocus", "ontextlosefocus", null },{ StringDecryptor.GetStringAt(16824), HandlePropertyChanged },{ StringDecryptor.GetStringAt(16858), HandleKeyDown },}},
                                                                new Button(){Visibility=Visibility.Collapsed, Name="PART_ClearSearchButton", PresenterFor=this, Classes = "ClearSearch", CornerRadius= "8" , MarginRight = -18, Height=16, Width=16, Foreground="#D0D0D0", FontSize=9, Content="×",IsAntiAlias = true,    Commands = { { StringDecryptor.GetStringAt(3772), "PART_ClearSearchButton_null", null },}, } }} },
                                                            new Button(){Classes = "flatAccountButton", IsAntiAlias=true, Cursor = Cursors.Hand, Background = "#B2EBEEFA" , ToolTip="刷新", BorderFill = null, MarginRight = 14, MarginBottom = 14, Width=26 ,Height=26,  Commands = { { StringDecryptor.GetStringAt(3344), StringDecryptor.GetStringAt(16972), null },{ StringDecryptor.GetStringAt(3288), StringDecryptor.GetStringAt(17004), null },{ StringDecryptor.GetStringAt(5248), ShowCreateGroupDialog }, }, Content = new Picture{Name="PART_frushIcon",PresenterFor=this, Width=13,Height=13,Source="/Resources/main/Refresh.png" } },
                                                           
                                        }},
                                        }},
                                        new Grid(){Background=Color.FromRgb(245,245,245),Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.RowIndex, 1 }, { global::CPF.Controls.Grid.ColumnIndex, 1} }, Commands = {{ StringDecryptor.GetStringAt(3344), HandleTitleDragMove }, { StringDecryptor.GetStringAt(16128), HandleTitleClose }}},
                                        new Grid(){Background=Color.White,Visibility = Visibility.Visible, BorderFill = Color.FromRgb(214,214,214),BorderThickness = new Thickness(0,1,1,0), BorderType = BorderType.BorderThickness,Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.RowIndex, 2 }, { global::CPF.Controls.Grid.ColumnSpan, 2 } },ColumnDefinitions={new ColumnDefinition(){Width=250}, new ColumnDefinition()},Children={
                                            new Grid(){Name="PART_RecentGrid",PresenterFor=this, BorderThickness = new Thickness(0,1,1,0), BorderFill = Color.FromRgb(231,231,231),BorderType = BorderType.BorderThickness,Visibility = Visibility.Visible,Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.RowIndex, 2 }, { global::CPF.Controls.Grid.ColumnIndex, 0 } },Children = {
                                                new RecentChatPanel() {Name="PART_RecentAccountGrid",PresenterFor=this, Size=SizeField.Fill},}},
                                            new Grid(){Name = "PART_DefaultAccoutGrid",PresenterFor=this,Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.RowIndex, 2 }, { global::CPF.Controls.Grid.ColumnIndex, 1 } },
                                                ColumnDefinitions={new ColumnDefinition(), new ColumnDefinition(){Width=250}},Children = {
                                                new Grid(){ Size=SizeField.Fill,Name="PART_NoContactGrid", PresenterFor=this, Background = Color.FromRgb(245,245,245), Attacheds = { { global::CPF.Controls.Grid.ColumnSpan, 2 } },
                                                    Children={
                                                        new Picture(){Width=140,Height=140,Stretch=Stretch.Fill, MarginTop=120,Source="/Resources/NoContact.png" },
                                                     new CPF.Controls.TextBlock(){Name="PART_TipTextBlock", PresenterFor = this, MarginTop=270, Text=SearchText, FontSize=16, Foreground=Color.Gray, Visibility = Visibility.Collapsed },}
                                                },
                                                new Grid(){Size=SizeField.Fill,Name="PART_LoadingDefalutGrid", PresenterFor=this, Visibility = Visibility.Collapsed, Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1 } }},
                                            }},
                                        }},
                                        new Grid(){Name = "PART_InitGrid", PresenterFor=this, Visibility = Visibility.Collapsed,Size=SizeField.Fill,Background = Color.FromRgb(245,245,245), Attacheds = { { global::CPF.Controls.Grid.RowIndex, 2 },{ global::CPF.Controls.Grid.ColumnSpan, 2 } },ColumnDefinitions={new ColumnDefinition(){Width=250}, new ColumnDefinition()},Children = {
                                            new FriendListControl() { BorderThickness = new Thickness(0,1,1,0), BorderFill = Color.FromRgb(231,231,231),BorderType = BorderType.BorderThickness, OwnerWindow = this, MarginTop = 0, Background =  Color.White, Name = "DefaultBorder", PresenterFor= this, Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 0 } } },
                                            new Picture(){Width=140,Height=140,Stretch=Stretch.Fill, MarginTop=120,Source="/Resources/NoContact.png", Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1 } } },
                                            new CPF.Controls.TextBlock(){Visibility = Visibility.Collapsed,Name="PART_InitTextBlock",PresenterFor=this, MarginTop=270, Text=SearchText, FontSize=16, Foreground=Color.Gray,Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1 } }},
                                            new ChatInfoPanel() {Name="PART_InitRightPage" ,PresenterFor=this, Size=SizeField.Fill, Background=Color.Transparent, Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1} }},
                                    }},
                                        new Grid(){Name="PART_SearchGrid", PresenterFor=this, Visibility = Visibility.Collapsed,Size=SizeField.Fill,Background = Color.FromRgb(245,245,245), Attacheds = { { global::CPF.Controls.Grid.RowIndex, 2 },{ global::CPF.Controls.Grid.ColumnSpan, 2 } },ColumnDefinitions={new ColumnDefinition(){Width=250}, new ColumnDefinition()},
                                            Children={
                                            new Grid(){BorderThickness = new Thickness(0,1,1,0), BorderFill = Color.FromRgb(231,231,231),BorderType = BorderType.BorderThickness,Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 0 } },Children = {
                                                new OrgTreeControl() {Name="PART_SearchSideGrid", PresenterFor = this,MarginLeft = 6, Size=SizeField.Fill}}},

                                                new Picture(){Width=140,Height=140,Stretch=Stretch.Fill, MarginTop=120,Source="/Resources/NoContact.png", Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1 } } },
                                                new CPF.Controls.TextBlock(){Name="PART_LoadingSearchTextBlock", PresenterFor = this, MarginTop=270, Text=SearchText, FontSize=16, Foreground=Color.Gray, Visibility = Visibility.Collapsed,Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1 } }},
                                                new ChatInfoPanel() {Name="PART_SearchRightGrid", PresenterFor = this, Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1 } } },
                                        }},
                                        new Grid(){Name="PART_LoadingGrid",PresenterFor=this, Background = Color.FromRgb(245,245,245), Visibility = Visibility.Collapsed, Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.RowIndex, 2 },{ global::CPF.Controls.Grid.ColumnSpan, 2 } },ColumnDefinitions={new ColumnDefinition(){Width=250}, new ColumnDefinition()},Children={
                                            new GroupTreeControl() { BorderThickness = new Thickness(0,1,1,0), BorderFill = Color.FromRgb(231,231,231),BorderType = BorderType.BorderThickness, MarginTop = 0, Name = StringDecryptor.GetStringAt(17660), PresenterFor = this, Size=SizeField.Fill, mainWindow = this, Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 0 } }},
                                            new Picture(){Width=140,Height=140,Stretch=Stretch.Fill, MarginTop=120,Source="/Resources/NoContact.png", Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1 } } },
                                            new CPF.Controls.TextBlock(){Visibility = Visibility.Collapsed,Name="PART_LoadingAnyTextBlock",PresenterFor=this, MarginTop=270, Text=SearchText, FontSize=16, Foreground=Color.Gray,Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1 } }},
                                            new ChatInfoPanel() {IsFriend2 = false, Name="PART_LoadingRightGrid",PresenterFor=this, Size=SizeField.Fill, Background=Color.Transparent, Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1 } } },
                                        }},
                                        new Grid(){Background=Color.White, Visibility = Visibility.Collapsed, Name = StringDecryptor.GetStringAt(17742), PresenterFor=this, Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.RowIndex, 2 },{ global::CPF.Controls.Grid.ColumnIndex, 0 } },Children={
                                            new UserListControl() { BorderThickness = new Thickness(0,1,1,0), BorderFill = Color.FromRgb(231,231,231),BorderType = BorderType.BorderThickness, Name = StringDecryptor.GetStringAt(17766), PresenterFor = this, Size=SizeField.Fill },
                                        }},
                                    }
                                    }, }, Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 1 } ,{ global::CPF.Controls.Grid.ColumnSpan, 2 } }
                        },
                                    new CPF.Controls.Panel(){ Name="PART_WhiteBoardPanel", PresenterFor = this, Background = Color.Transparent,Visibility = Visibility.Collapsed,BorderFill = "#DBDBDB", BorderThickness = new Thickness(0,0,0,0), BorderType = BorderType.BorderThickness,Size=SizeField.Fill, Attacheds = { { global::CPF.Controls.Grid.ColumnIndex, 2 } } }
                        } }
                }
            });

            WindowCount = (int)Screen.WorkingArea.Size.Width;

            LoadStyleFile(string.Format("{0}Resources/main/Flat.skin", StringDecryptor.GetStringAt(3834)), false);
            if (!DesignMode) {
                Icon = AvatarCache.GetStatusIconSheet();
                BindTemplateParts();
                InitializeUserSession(LoginUserStatus);
            }
        }
    }
}
