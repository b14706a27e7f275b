/*
 * Builds a fixed-size settings dialog, loads two saved flags from SystemSettings.Singleton into a
 * radio button and a checkbox, and on confirm writes them back, saves and closes. The close
 * button's Click and hover commands bind to methods by name.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using System.Runtime.CompilerServices;
using BaseWindows;
using EvteMex.Flat.Linux;

namespace SettingsDialogs
{
    /// <summary>
    /// 会话设置窗口。
    /// </summary>
    class SettingsWindow : FocusingWindow
    {
        #region 构造函数

        public SettingsWindow()
            : base()
        {
        }

        #endregion

        #region 组件设计
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            Title = "会话设置";
            Width = 440;
            Height = 230;
            Background = null;

            #region 2.初始层

            Children.Add(new CPF.Controls.Panel
            {
                BorderFill = Color.FromRgb(212, 212, 212),
                BorderThickness = 1,
                BorderType = BorderType.BorderThickness,
                ClipToBounds = true,
                Background = Color.White,
                MarginRight = 0,
                Width = 438,
                Height = 438,
                Children =
                {
                    #region 2.1.初始层的子元素
                    #region 2.1.2.顶部条
                    new CPF.Controls.Panel
                    {
                        Height = 30,
                        Width = 438,
                        Background = Color.FromRgb(212, 212, 212),
                        MarginTop = 0,
                        Children =
                        {
                            new TextBlock
                            {
                                MarginLeft = 6,
                                Text = "会话设置",
                                Foreground = Color.White
                            },
                            new Button
                            {
                                MarginTop = 0,
                                Name = "btn_close",
                                PresenterFor = this,
                                MarginRight = 0,
                                Classes = "toolbarButton topContianer",
                                Width = 28,
                                Height = 28,
                                ToolTip = "关闭",
                                IsAntiAlias=true,
                                Commands =
                                {
                                    {
                                        "Click",
                                        "btn_close_Click"
                                    },
                                    {
                                        "MouseEnter",
                                        "TopButtonEnter"
                                    },
                                    {
                                        "MouseLeave",
                                        "TopButtonLeave"
                                    }
                                },
                                Content = new Picture
                                {
                                    Name = "topButtonsPic",
                                    PresenterFor = this,
                                    Width = 20,
                                    Height = 20,
                                    Source = "avares://EvteMex.Flat.Linux/Asset/am1/话帽ico2/returnBack.png"
                                }
                            }
                        },
                        Commands =
                        {
                            { "MouseDown", (e, g) => { DragMove(); } }
                        }
                    },
                    #endregion
                    #region 2.1.4.设置项
                    new Panel
                    {
                        MarginLeft = 0,
                        Background = Color.White,
                        Width = 438,
                        Height = 200,
                        MarginBottom = 0,
                        Children =
                        {
                            new TextBlock {MarginLeft=22,MarginTop=13, Text="永久登录："},
                             new RadioButton{Name="autoLoginCb", PresenterFor = this,GroupName="aa",MarginLeft=117,MarginTop=12, Content="开机时自动登录"},
                            new RadioButton{GroupName="aa",IsChecked=true,MarginBottom=170,MarginRight=91,MarginTop=12, Content="不需要"},
                             new TextBlock {MarginBottom = 140,MarginLeft=27,MarginTop=44, Text="打开软件显示："},
                              new ComboBox{Classes = "bbb",MarginLeft=117,MarginTop=41, Width = 300, Height=23,
                                 Items =
                                {
                                   "主面板",
                                    "聊天窗口",
                                    "日志面板"
                                }
                            },
                            new TextBlock {MarginLeft=27,MarginTop=77, Text="聊天窗口位置："},
                              new ComboBox{Classes = "bbb",MarginLeft=117,MarginTop=74,Width = 300, Height=23,
                                 Items =
                                {
                                   "主面板",
                                    "聊天窗口",
                                    "日志面板"
                                }
                            },
                            new TextBlock {MarginLeft=27,MarginTop=110, Text="聊天窗口消息提示："},
                             new ComboBox{Classes = "bbb",MarginLeft=117,MarginTop=107, Width = 300,Height=23,
                                 Items =
                                {
                                   "主面板",
                                    "聊天窗口",
                                    "日志面板"
                                }
                            },
                             new TextBlock {MarginLeft=39,MarginTop=139, Text="快捷键设置："},
                             new CheckBox{Name="btnAltAs",PresenterFor = this, MarginLeft=117, MarginTop=140, Content="Alt+0-9快速切换会话"},
                            new Button
                            {
                                Classes = "defaultButton",
                                MarginBottom = 11,
                                MarginRight = 28,
                                Width = 64,
                                Height = 26,
                                BorderFill=  Color.FromRgb(131,138,150),
                                BorderThickness=1,
                                BorderType = BorderType.BorderThickness,
                                Content = "确 定",
                                Background = Color.White,
                                Commands =
                                {
                                    { "Click", (e, g) => { Confirm_Click(); } }
                                }
                            }
                        }
                    }
                    #endregion
                    #endregion
                }
            });
            #endregion

            LoadStyleFile(string.Format("avares://EvteMex.Flat.Linux/Classes/classes.json", "dark.light"), false);

            if (!DesignMode)
            {
                #region 1.加载控件

                _topButtonsPic = FindPresenterByName<Picture>("topButtonsPic");

                autoLoginCb = FindPresenterByName<CheckBox>("btnAltAs");

                _btnOK = FindPresenterByName<RadioButton>("autoLoginCb");

                #endregion

                autoLoginCb.IsChecked = SystemSettings.Singleton.AutoLogin;
                _btnOK.IsChecked = !SystemSettings.Singleton.ExitWhenCloseMainForm;
            }
        }
        #endregion

        #region 声明变量

        private Picture _topButtonsPic;
        /// <summary>
        /// Holds the radio button named autoLoginCb; when checked it means ExitWhenCloseMainForm is
        /// false.
        /// </summary>
        private RadioButton _btnOK;

        /// <summary>
        /// Holds the checkbox named btnAltAs, which is mapped to AutoLogin.
        /// </summary>
        CheckBox autoLoginCb;
        #endregion

        private void btn_close_Click()
        {
            Close();
        }

        public void TopButtonEnter()
        {
            _topButtonsPic.Source = "avares://EvteMex.Flat.Linux/Asset/am1/话帽ico2/quxiao.png";
        }

        public void TopButtonLeave()
        {
            _topButtonsPic.Source = "avares://EvteMex.Flat.Linux/Asset/am1/话帽ico2/returnBack.png";
        }

        #region 按钮事件
         [MethodImpl(MethodImplOptions.NoInlining)]
       private void Confirm_Click()
        {
            SystemSettings.Singleton.ExitWhenCloseMainForm = !_btnOK.IsChecked.Value;
            // A null checked state counts as false here.
            SystemSettings.Singleton.AutoLogin = autoLoginCb.IsChecked.GetValueOrDefault();

            SystemSettings.Singleton.Save();

            Close();
        }
        #endregion
    }
}
