/*
 * Shows a settings window whose left menu switches between an account panel, a
 * notification-options grid and a version grid. InitializeComponent builds the controls and
 * resolves named ones into fields, and OnInitialized fills the account panel from the user
 * captured in the constructor. Two string fields remember the highlighted menu entry and the
 * visible panel. Both save buttons go through Confirm_Click, which publishes a change notice and
 * closes the window.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using System;
using System.Runtime.CompilerServices;
using TalkBase;
using Controls;
using Imaging;
using Invocation;
using Assets;
using Utilities;
using PhoneBinding;
using Configuration;
using Client2;
using Contacts;
using Dialogs3;

namespace EvteMex.Flat.Linux.Views
{
    public class SystemSetUP : Window
    {

        private TextBlock sysSet;
        private TextBlock myAccount;
        private TextBlock companyHelper;
        private TextBlock phoneNumEditTb;
        private TextBlock emailNumEditTb2;
        private TextBlock emailModel;

        private StackPanel AccountDetail;
        private Grid SystemSetUPInfo;
        private Grid emailsetup;

        /// <summary>
        /// Name of the highlighted menu TextBlock; OnMenuMouseDown turns it black before switching,
        /// then replaces it.
        /// </summary>
        string tempCTlInfo = "sysSet";
        /// <summary>
        /// Name of the panel now shown, hidden on the next switch; it starts as AccountDetail, the
        /// only panel not collapsed in the layout.
        /// </summary>
        string tempCtlInof_1 = "AccountDetail";

        private Border borderLine;

        private Picture topClose;

        private PlaceholderTextBox userName;
        private PlaceholderTextBox userText;
        private PlaceholderTextBox userSign;
        private PlaceholderTextBox userPost;

        private Button userEditConfirm;
        internal MemberItem currentUser;
        private string companyName;
        private bool isChecked = false;
        private RadioButton RadioButtonStart;
        private RadioButton RadioButtonMenuStart;
        private RadioButton RadioButtonTip;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SystemSetUP()
        {
            base.MouseDown += OnMouseDown;
            // The signed-in user's entry is wrapped once here; OnInitialized reads it for display
            // and Confirm_Click for its OrgID.
            currentUser = new MemberItem(AppServices.GetChatContext().GetTalkDirectory().GetSelf());
            companyName = AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetOrgFullName(currentUser.OrgID);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnInitialized()
        {
            // These controls are fields InitializeComponent resolves by name outside design mode;
            // in design mode they stay null.
            base.OnInitialized();
            userName.Text = currentUser.ID;
            userText.Text = currentUser.Name;
            userSign.Text = currentUser.Signature;
            userPost.Text = currentUser.Position;
            phoneNumEditTb.Text = currentUser.Phone;

            CydebexOrganization org = AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().Get(currentUser.OrgID);
            companyHelper.Text = this.currentUser.FetchOrgFullName();
            // A blank phone shows the sentinel text "未绑定手机号", which the phone label's click
            // handler and ShowChangePhoneDialog compare against; the password button stays hidden
            // while no phone is bound.
            if (string.IsNullOrEmpty(currentUser.Phone.Trim()))
            {
                phoneNumEditTb.Text = "未绑定手机号";
                userEditConfirm.Visibility = Visibility.Collapsed;
            }

            // With organizations disabled, the department and email-account rows are hidden.
            if (!AppConfiguration.Options.OrgEnabled)
            {
                var emailDetails = this.FindPresenterByName<StackPanel>("emailDetail");
                var detailButton = this.FindPresenterByName<StackPanel>("detailButton");
                emailDetails.Visibility = Visibility.Collapsed;
                detailButton.Visibility = Visibility.Collapsed;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Controls marked PresenterFor=this are looked up by name at the end. The grid named
        /// "emailsetup" goes into SystemSetUPInfo and "abtoutSystemSetup" into emailsetup. Radio
        /// "rbStart" goes into RadioButtonMenuStart, "rbMenuStart" into RadioButtonTip and the
        /// hidden "RadioButtonMenuStart" into RadioButtonStart. The two visible radios share group
        /// "radiostart" and are loaded as opposites of ExitWhenCloseMainForm.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            this.CommandContext = this;
            Title = "系统设置";
            Width = 550;
            Height = 470;

            Background = Color.FromRgb(245, 245, 245);
            Children.Add(new Border
            {
                Size = SizeField.Fill,
                BorderFill = Color.FromRgb(218, 218, 218),
                BorderThickness = new Thickness(1f),
                BorderType = BorderType.BorderThickness,
                CornerRadius = "4",
                Child = new Grid
                {
                    Size = SizeField.Fill,
                    Children =
                            {
                                new Panel
                                    {
                                        Height = 30,
                                        Width = "100%",
                                        Background = "#EEEFF0",
                                        MarginTop =0,
                                        Children = { new TextBlock {Text = "系统设置", MarginLeft = 6, Foreground = Color.White} ,
                                                new Button()
                                                {
                                                    MarginTop = 0,
                                                    Name = "btnClose",
                                                    PresenterFor = this,
                                                    MarginRight = 0,
                                                    Classes = "itemclose",
                                                    Width = 28,
                                                    Height = 28,
                                                    ToolTip = "关闭",
                                                    IsAntiAlias = true,
                                                    Commands = {{ "Click",(s,e)=>Close()}, {"MouseEnter",(s,e)=>TopButtonEnter() }, {"MouseLeave",(s,e)=>TopButtonLeave()} },
                                                    Content = new Picture{Name= "topClose",
                                                                        PresenterFor=this,
                                                                        Width =  20,
                                                                        Height = 20,
                                                                        Source = "Window/topclose.png"
                                                                        }
                                                }},
                                        Commands= {{"MouseDown",(e,g)=>DragMove()}}
                                    },
                                    new Grid
                                    {
                                        Height = 430,
                                        Width = "100%",
                                        MarginBottom = 0,
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                Name="sysSet",
                                                PresenterFor = this,
                                                MarginTop = 48,MarginLeft = 22,Text="系统设置",
                                                Foreground= Color.FromRgb(26, 173, 25), FontSize = 13f,
                                                Cursor=Cursors.Hand,Commands={{"MouseDown",(e,g)=>OnMenuMouseDown(e, (MouseButtonEventArgs)g)}}
                                            },
                                            new TextBlock
                                            {
                                                Name="myAccount",
                                                PresenterFor = this,
                                                MarginTop = 81,MarginLeft = 22,Text="我的账户",
                                                FontSize = 13f,
                                                Cursor=Cursors.Hand,Commands={{"MouseDown",(e,g)=>OnMenuMouseDown(e, (MouseButtonEventArgs)g)}}
                                            },
                                             new TextBlock
                                            {
                                                Name="emailModel",
                                                PresenterFor = this,
                                                MarginTop = 114,MarginLeft = 22,Text="邮件管理模块",
                                                FontSize = 13f,Cursor=Cursors.Hand,
                                                Commands={{"MouseDown",(e,g)=>OnMenuMouseDown(e, (MouseButtonEventArgs)g)}}
                                            },
                                            new Border
                                            {
                                                MarginLeft = 96,MarginBottom =  0,
                                                Height = 385,
                                                Width = 2,
                                                BorderFill = Color.Transparent,
                                                Background = Color.FromRgb(227, 227, 227)
                                            },
                                             new Border
                                            {
                                                Name = "borderLine",
                                                PresenterFor = this,
                                                MarginLeft = 95,MarginTop =  50,
                                                Height = 12,
                                                Width = 3,
                                                BorderFill = Color.Transparent,
                                                Background = Color.FromRgb(61, 206, 61)
                                            },
                                            new StackPanel
                                            {
                                                Name = "AccountDetail",
                                                PresenterFor = this,
                                                MarginRight = 0,
                                                Width = 450,
                                                Height = "100%",
                                                Children =
                                                {
                                                    new Picture{
                                                                Width =  80,
                                                                Height = 80,
                                                                MarginTop =20,
                                                                Stretch = Stretch.Fill,
                                                                Cursor=Cursors.Hand,
                                                                Source = "User/NoPhoto.png"
                                                    },
                                                    new StackPanel{Margin = "0",Height = 28, Orientation = Orientation.Horizontal, Children = { new TextBlock {MarginLeft = 37,FontSize = 14f, Text = "账号",Foreground="#A4A4A4"},
                                                        new PlaceholderTextBox
                                                            {
                                                                TopOffset = 3,
                                                                Classes="login",
                                                                AcceptsReturn = false,
                                                                MarginLeft = 8,
                                                                IsEnabled = false,
                                                                Name="userName",
                                                                PresenterFor = this,
                                                                BorderFill = "Transparent",
                                                                BorderThickness = new Thickness(1f),
                                                                BorderType = BorderType.BorderThickness,
                                                                Width = 140,
                                                                Height = 26,
                                                                BorderStroke= "#E7E9EB",
                                                            },
                                                        new TextBlock {MarginLeft = 18,FontSize = 14f, Text = "姓名",Foreground="#A4A4A4"},
                                                        new PlaceholderTextBox
                                                            {
                                                                TopOffset = 3,
                                                                Classes="login",
                                                                AcceptsReturn = false,
                                                                MarginLeft = 8,
                                                                Name="userText",
                                                                PresenterFor = this,
                                                                BorderFill = "Transparent",
                                                                BorderThickness = new Thickness(1f),
                                                                BorderType = BorderType.BorderThickness,
                                                                Width = 140,
                                                                Height = 28,
                                                                BorderStroke= "#E7E9EB",
                                                                MaxLength=10
                                                            }
                                                    } },
                                                    new StackPanel
                                                    {
                                                        Name = "emailDetail",
                                                        PresenterFor = this,
                                                        Margin ="0",Height = 28, Orientation = Orientation.Horizontal,
                                                        Children = { new TextBlock {MarginLeft = 37,FontSize = 14f, Text = "部门",Foreground="#A4A4A4"},
                                                                    new TextBlock
                                                                        {
                                                                            Cursor=Cursors.Hand,
                                                                            MarginLeft = 8,
                                                                            FontSize = 14f,
                                                                            Name="companyHelper",
                                                                            PresenterFor = this
                                                                        }
                                                         }
                                                    },
                                                    new StackPanel
                                                    {
                                                        Name = "detailButton",
                                                        PresenterFor = this,
                                                        Margin ="0",Height = 28, Orientation = Orientation.Horizontal,
                                                        Children = { new TextBlock {MarginLeft = 37,FontSize = 14f, Text = "电邮账号",Foreground="#A4A4A4"},
                                                                    new PlaceholderTextBox
                                                                        {
                                                                            TopOffset = 3,
                                                                            Classes="login",
                                                                            AcceptsReturn = false,
                                                                            MarginLeft = 8,
                                                                            Name="userPost",
                                                                            PresenterFor = this,
                                                                            BorderFill = "Transparent",
                                                                            BorderThickness = new Thickness(1f),
                                                                            BorderType = BorderType.BorderThickness,
                                                                            Width = 140,
                                                                            Height = 28,
                                                                            BorderStroke= "#E7E9EB",
                                                                         }
                                                         }
                                                    },
                                                    new StackPanel
                                                    {
                                                        Margin ="0",Height = 28, Orientation = Orientation.Horizontal,
                                                        Children = { new TextBlock {MarginLeft = 37,FontSize = 14f, Text = "绑定账号",Foreground="#A4A4A4"},
                                                                    new TextBlock
                                                                        {
                                                                            Cursor=Cursors.Hand,
                                                                            MarginLeft = 8,
                                                                            FontSize = 14f,
                                                                            Name="phoneNumEditTb",
                                                                            PresenterFor = this,
                                                                            Foreground = Color.Blue,
                                                                            Commands= {{"MouseDown",(e,g)=>
                                                                            {
                                                                                if (phoneNumEditTb.Text == "未绑定手机号")
                                                                                {
                                                                                    ChangePhone();
                                                                                }
                                                                            }}}
                                                                         },
                                                                         new Button()
                                                                                {
                                                                                    IsAntiAlias = true,
                                                                                    BorderThickness = 0,
                                                                                    BorderType = BorderType.BorderThickness,
                                                                                    Classes = "primaryClass",
                                                                                    Name ="phPsw",
                                                                                    Cursor = Cursors.Hand,
                                                                                    PresenterFor = this,
                                                                                    CornerRadius = "4",
                                                                                    FontSize = 12f,
                                                                                    Height = 28,
                                                                                    Width = 68,
                                                                                    MarginLeft = 8,
                                                                                    Content = "改密码",
                                                                                    Commands = {{ "Click",(s,e)=>ChangePhone() }}
                                                                                }
                                                         }
                                                    },
                                                    new StackPanel{Margin ="0",Height = 28, Orientation = Orientation.Horizontal, Children = { new TextBlock {MarginLeft = 37,FontSize = 14f, Text = "签名",Foreground="#A4A4A4"},
                                                    new PlaceholderTextBox
                                                            {
                                                                IsAntiAlias = true,
                                                                TopOffset = 3,
                                                                Classes="login",
                                                                AcceptsReturn = false,
                                                                MarginLeft = 8,
                                                                Name="signText",
                                                                PresenterFor = this,
                                                                BorderFill = "Transparent",
                                                                BorderThickness = new Thickness(1f),
                                                                BorderType = BorderType.BorderThickness,
                                                                Width = 336,
                                                                Height = 26,
                                                                BorderStroke= "#E7E9EB",
                                                            }
                                                       } },
                                                     new Button()
                                                        {
                                                          BorderThickness = 0,
                                                          BorderType = BorderType.BorderThickness,
                                                          MarginTop = 30f,
                                                          Classes = "primaryClass",
                                                          Name = "",
                                                          Cursor=Cursors.Hand,
                                                          PresenterFor=this,
                                                          CornerRadius = "4",
                                                          Commands = {{"Click",(e,g)=>Confirm_Click(true)}},
                                                          FontSize = 16f,
                                                          Height =  40f,
                                                          Width = 72,
                                                          Content = "保存",
                                                        }
                                                }
                                            },
                                             new Grid
                                            {
                                                Name = "emailsetup",
                                                PresenterFor = this,
                                                Visibility = Visibility.Collapsed,
                                                MarginRight = 0,
                                                Width = 450,
                                                Height = "100%",
                                                Children = {
                                                        new TextBlock {MarginLeft = 22,MarginTop = 48,Text="新消息提醒"},
                                                        new RadioButton
                                                        {
                                                            Name = "rbStart",
                                                            PresenterFor=this,
                                                            GroupName="radiostart",
                                                            MarginLeft = 117,
                                                            MarginTop = 49,
                                                            Content="系统通知弹窗",

                                                        },
                                                        new RadioButton
                                                        {
                                                            Name = "rbMenuStart",
                                                            PresenterFor=this,
                                                            GroupName="radiostart",
                                                            MarginRight = 91,
                                                            MarginTop = 49,
                                                            Content="菜单栏闪动提醒",
                                                        },
                                                        new TextBlock {MarginBottom=140,MarginLeft = 27,MarginTop=91,Text="语言设置"},
                                                        new TextBlock {MarginBottom=140,MarginLeft = 117,MarginTop=91,Text="限于改名后生效"},
                                                        new ComboBox
                                                        {
                                                            Visibility = Visibility.Collapsed,
                                                            BorderThickness = 1f,
                                                            BorderType = BorderType.BorderThickness,
                                                            Classes = "clientSet",
                                                            MarginLeft = 117,
                                                            MarginTop = 88,
                                                            Width = 300,
                                                            Height = 23,
                                                            Items = {"日志级别:Info", "日志级别:Debug","日志级别:Trace"}
                                                        },
                                                        new TextBlock {MarginLeft = 27,MarginTop=134,Text="网络相关"},
                                                        new TextBlock {MarginBottom=140,MarginLeft = 117,MarginTop=134,Text="限于改名后生效"},
                                                        new ComboBox
                                                        {
                                                            Visibility = Visibility.Collapsed,
                                                            BorderThickness = 1f,
                                                            BorderType = BorderType.BorderThickness,
                                                            Classes = "clientSet",
                                                            MarginLeft = 117,
                                                            MarginTop = 133,
                                                            Width = 300,
                                                            Height = 23,
                                                            Items = {"日志级别:Info", "日志级别:Debug","日志级别:Trace"}
                                                        },
                                                        new TextBlock {MarginLeft = 27,MarginTop=180,Text="桌面提示"},
                                                        new TextBlock {MarginBottom=140,MarginLeft = 117,MarginTop=180,Text="限于改名后生效"},
                                                        new ComboBox
                                                        {
                                                            Visibility = Visibility.Collapsed,
                                                            BorderThickness = 1f,
                                                            BorderType = BorderType.BorderThickness,
                                                            Classes = "clientSet",
                                                            MarginLeft = 117,
                                                            MarginTop = 177,
                                                            Width = 300,
                                                            Height = 23,
                                                            Items = {"日志级别:Info", "日志级别:Debug","日志级别:Trace"}
                                                        },
                                                        new TextBlock {Visibility = Visibility.Collapsed,MarginLeft = 39,MarginTop=220,Text="托盘菜单"},
                                                        new RadioButton
                                                        {
                                                            Visibility = Visibility.Collapsed,
                                                            Name = "RadioButtonMenuStart",
                                                            PresenterFor=this,
                                                            MarginLeft = 117,
                                                            MarginTop = 221,
                                                            Content="菜单栏闪动提醒",
                                                            Commands= {{"MouseDown",(e,g)=>ToggleAutoLogin()}}
                                                        },

                                                        new Button()
                                                        {
                                                          Classes = "following",
                                                          Background = "#99CC33",
                                                          MarginTop = 220,
                                                          MarginRight=33,
                                                          Width = 64,
                                                          Height = 26,
                                                          BorderFill = "#999999",
                                                          BorderThickness = 1f,
                                                          BorderType = BorderType.BorderThickness,
                                                          Content="保存",
                                                          Commands = {{"Click",(e,g)=>Confirm_Click(false)}},
                                                        },
                                                        new TextBlock
                                                        {
                                                            Name = "linkShare",
                                                            PresenterFor=this,
                                                            MarginBottom=10,

                                                        }
                                                        }
                                            },
                                              new Grid
                                            {
                                                Name = "abtoutSystemSetup",
                                                PresenterFor = this,
                                                Visibility = Visibility.Collapsed,
                                                MarginRight = 0,
                                                Width = 450,
                                                Height = "100%",
                                                Children = {
                                                    new TextBlock {MarginTop = 54,MarginLeft=70,Text="当前版本号：",FontSize = 13f},
                                                     new TextBlock {MarginTop = 54,MarginLeft=170,Text=SystemSettings.UpdateVersionTime,FontSize = 13f},
                                                    new Button()
                                                        {
                                                            Name = "detectTheUpdate",
                                                            PresenterFor = this,
                                                            Classes = "following",
                                                            BorderThickness= 0f,
                                                            BorderType= BorderType.BorderThickness,
                                                            BorderFill=Color.FromRgb(231, 231, 231),
                                                            Background = Color.White,
                                                            Width = 82,
                                                            Height = 26,
                                                            MarginTop =80,
                                                            MarginLeft=170,
                                                            Content="检查新版本",
                                                            Commands = {{"Click",(e,g)=>
                                                            {
                                                                try
                                                                {
                                                                    UiResources.OpenPath(AvatarCache.EasyUrl, true);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    AvatarCache.LogCaller(ex);
                                                                }
                                                            }}},
                                                        },
                                                        new Button()
                                                        {
                                                            Visibility=Visibility.Collapsed,
                                                            Name = "getnow",
                                                            PresenterFor = this,
                                                            Classes = "following",
                                                            BorderThickness= 0f,
                                                            BorderType= BorderType.BorderThickness,
                                                            MarginLeft=262,
                                                            BorderFill=Color.FromRgb(231, 231, 231),
                                                            Background = Color.White,
                                                            Width = 82,
                                                            Height = 26,
                                                            MarginTop =80,
                                                            Content="立即升级",
                                                            Commands = {{"Click",(e,g)=>
                                                            {
                                                                try
                                                                {
                                                                    UiResources.OpenPath(AvatarCache.CompanyUrl, true);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    AvatarCache.LogCaller(ex);
                                                                }
                                                            }}},

                                                        },

                                                        new TextBlock {
                                                            Text="Copyright@2018 Beijing Orayer Technologies Co., Ltd.", Foreground=Color.FromRgb(154, 154, 154), FontSize = 12f ,MarginBottom=30,
                                        },
                                        new TextBlock {
                                            Visibility=Visibility.Collapsed,
                                            Text = "软件授权协议", Cursor=Cursors.Hand, Foreground=Color.FromRgb(44, 144, 255) ,FontSize = 12f ,MarginBottom=8,
                                        }
                                                    }
                                            }
                                        }
                                    }
                                }
                }})
            ;

            LoadStyleFile("Style.cpf", false);
            if (!DesignMode)
            {
                Icon = AvatarCache.GetStatusIconSheet();
                userName = FindPresenterByName<PlaceholderTextBox>("userName");
                userText = FindPresenterByName<PlaceholderTextBox>("userText");
                userSign = FindPresenterByName<PlaceholderTextBox>("signText");
                phoneNumEditTb = FindPresenterByName<TextBlock>("phoneNumEditTb");
                companyHelper = FindPresenterByName<TextBlock>("companyHelper");

                emailNumEditTb2 = FindPresenterByName<CPF.Controls.TextBlock>("linkShare");
                emailNumEditTb2.Text = "邮件模块：" + SystemSettings.UpdateVersionTime;

                sysSet = FindPresenterByName<CPF.Controls.TextBlock>("sysSet");
                myAccount = FindPresenterByName<CPF.Controls.TextBlock>("myAccount");
                emailModel = FindPresenterByName<CPF.Controls.TextBlock>("emailModel");
                userPost = FindPresenterByName<PlaceholderTextBox>("userPost");

                AccountDetail = FindPresenterByName<CPF.Controls.StackPanel>("AccountDetail");
                SystemSetUPInfo = FindPresenterByName<CPF.Controls.Grid>("emailsetup");
                emailsetup = FindPresenterByName<CPF.Controls.Grid>("abtoutSystemSetup");
                borderLine = FindPresenterByName<CPF.Controls.Border>("borderLine");
                topClose = FindPresenterByName<CPF.Controls.Picture>("topClose");
                userEditConfirm = FindPresenterByName<CPF.Controls.Button>("phPsw");
                RadioButtonMenuStart = FindPresenterByName<CPF.Controls.RadioButton>("rbStart");
                RadioButtonTip = FindPresenterByName<CPF.Controls.RadioButton>("rbMenuStart");
                RadioButtonStart = FindPresenterByName<CPF.Controls.RadioButton>("RadioButtonMenuStart");

                RadioButtonStart.IsChecked = SystemSettings.Singleton.AutoLogin;
                RadioButtonMenuStart.IsChecked = !SystemSettings.Singleton.ExitWhenCloseMainForm;
                RadioButtonTip.IsChecked = SystemSettings.Singleton.ExitWhenCloseMainForm;
            }

        }

        /// <summary>
        /// The green marker moves to MarginTop 50, 83 or 116, two pixels below the entries at 48,
        /// 81 and 114. When the remembered panel name yields no Grid, AccountDetail is hidden
        /// instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMenuMouseDown(object e, MouseButtonEventArgs g)
        {
            TextBlock t = (TextBlock)e as TextBlock;
            // Clicking the entry already selected changes nothing.
            if (t.Name == tempCTlInfo)
            {
                return;
            }

            TextBlock tb = this.FindPresenterByName<TextBlock>(tempCTlInfo);
            tb.Foreground = Color.Black;

            switch (t.Name)
            {
                case "sysSet":
                    this.borderLine.MarginTop = 50;
                    sysSet.Foreground = Color.FromRgb(26, 173, 25);
                    this.FindPresenterByName<CPF.Controls.Grid>(tempCtlInof_1).Visibility = Visibility.Collapsed;
                    this.AccountDetail.Visibility = Visibility.Visible;
                    tempCtlInof_1 = "AccountDetail";
                    break;
                case "myAccount":
                    this.borderLine.MarginTop = 83;
                    myAccount.Foreground = Color.FromRgb(26, 173, 25);
                    CPF.Controls.Grid gridOne = FindPresenterByName<CPF.Controls.Grid>(tempCtlInof_1);
                    if (gridOne != null)
                        gridOne.Visibility = Visibility.Collapsed;
                    else
                        this.AccountDetail.Visibility = Visibility.Collapsed;
                    this.SystemSetUPInfo.Visibility = Visibility.Visible;
                    tempCtlInof_1 = "emailsetup";
                    break;
                case "emailModel":
                    this.borderLine.MarginTop = 116;
                    emailModel.Foreground = Color.FromRgb(26, 173, 25);
                    CPF.Controls.Grid g_3 = FindPresenterByName<CPF.Controls.Grid>(tempCtlInof_1);
                    if (g_3 != null)
                        g_3.Visibility = Visibility.Collapsed;
                    else
                        this.AccountDetail.Visibility = Visibility.Collapsed;
                    this.emailsetup.Visibility = Visibility.Visible;
                    tempCtlInof_1 = "abtoutSystemSetup";
                    break;
            }
            tempCTlInfo = t.Name;

        }

        /// <summary>
        /// True comes from the account panel: the name, signature and trimmed email-account text go
        /// to ChangeMyBaseInfo with the user's OrgID. False comes from the options grid:
        /// ExitWhenCloseMainForm becomes the inverse of the popup radio, AutoLogin takes the hidden
        /// radio, and SystemSettings is saved.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Confirm_Click(bool isUserInfo = false)
        {
            if (isUserInfo)
            {
                var pn = userPost.Text.Trim();

                AppServices.GetChatContext().Session()
                   .ChangeMyBaseInfo(userText.Text, userSign.Text, currentUser.OrgID, pn);
            }else
            {
                SystemSettings.Singleton.ExitWhenCloseMainForm = !RadioButtonMenuStart.IsChecked.Value;
                SystemSettings.Singleton.AutoLogin = RadioButtonStart.IsChecked.GetValueOrDefault();
                SystemSettings.Singleton.Save();
                
            }
            Notifier.Publish("SystemSetUP_SettingsChanged");
            this.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ChangePhone()
        {
            // The dialog is not opened directly but passed to DelegateRunner.RunAction.
            DelegateRunner.RunAction((Action)ShowChangePhoneDialog);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void ShowChangePhoneDialog()
        {
            // Whether a phone is bound is read from the label text, so this string must match the
            // one set in OnInitialized.
            bool hasPhone = phoneNumEditTb.Text != "未绑定手机号";
            ChangePhoneDialog dialog = new ChangePhoneDialog();

            dialog.Configure(AppServices.GetRapidPassiveEngine(), hasPhone);
            var _result = await ControlExtensions.ShowDialogCentered(dialog, this).ConfigureAwait(true);
            // A null result leaves the label and button untouched. A blank result restores the
            // sentinel and hides the button, and any other text shows it.
            if (_result != null)
            {
                phoneNumEditTb.Text = _result.ToString();
                if (string.IsNullOrEmpty(phoneNumEditTb.Text.Trim()))
                {
                    phoneNumEditTb.Text = "未绑定手机号";
                    userEditConfirm.Visibility = Visibility.Collapsed;
                }
                else
                    userEditConfirm.Visibility = Visibility.Visible;

            }

        }
        /// <summary>
        /// Flips isChecked and mirrors it onto the hidden auto-login radio, whose value
        /// Confirm_Click(false) saves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ToggleAutoLogin()
        {
            if (isChecked)
            {
                isChecked = false;
                RadioButtonStart.IsChecked = false;
                return;
            }
            else
            {
                isChecked = true;
                RadioButtonStart.IsChecked = true;
                return;
            }


        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_close_Click()
        {
            Close();
        }
        #region
        /// <summary>
        /// Swaps the close icon for its hover image; TopButtonLeave restores the normal one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TopButtonEnter()
        {
            topClose.Source = "Window/topclose_hover.png";
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TopButtonLeave()
        {
            topClose.Source = "Window/topclose.png";
        }
        #endregion 头部按钮
    }
}
