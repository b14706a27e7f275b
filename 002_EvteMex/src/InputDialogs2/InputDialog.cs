/*
 * Builds a fixed-size dialog with a draggable blue title bar, a close button whose icon swaps on
 * hover, a single-line text box limited to 11 characters, and cancel and confirm buttons. Both
 * constructors build the layout and then copy the title into the title text block. The second
 * constructor also prefills the text box with the given content. Confirm saves the trimmed text,
 * which EnteredText returns.
 */
using Assets;
using BaseWindows;
using Dialogs3;
using Imaging;
using CPF;
using CPF.Drawing;
using CPF.Controls;

namespace InputDialogs2
{
    /// <summary>
    /// 发布公告
    /// </summary>
    internal class InputDialog : FocusingWindow
    {
        private TextBox txtBox;
        private TextBlock title;
        private Picture topButtonPicture;
        private string noticeId;
        private string noticeContent;
        /// <summary>
        /// Makes InitializeComponent build the layout only once per instance.
        /// </summary>
        private volatile bool isInit;

        /// <summary>
        /// 构造函数
        /// </summary>
        public InputDialog()
        {
            this.noticeId = "";
            this.noticeContent = "";
            this.isInit = false;
            this.InitializeComponent();

            this.Title = "发布公告";
            this.title.Text = this.Title;
            ControlExtensions.FocusEnd(this.txtBox);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public InputDialog(string content)
        {
            this.noticeId = "";
            this.noticeContent = "";
            this.isInit = false;
            this.InitializeComponent();

            this.Title = "修改公告";
            // The prefilled value is kept here so ok_click can tell whether the text was changed.
            this.noticeId = content;
            this.txtBox.Text = this.noticeId;
            ControlExtensions.FocusEnd(this.txtBox);
            this.title.Text = this.Title;
        }
         
        /// <summary>
        /// The named presenters are looked up after the tree is built; in design mode that lookup
        /// is skipped and the fields stay unassigned.
        /// </summary>
        protected override void InitializeComponent()
        {
            if (isInit)
                return;
            isInit = true;
            this.Width = 320;
            this.Height = 126;
            this.Background = null;
            this.CommandContext = this;
            this.Children.Add(new Panel
            {
                BorderFill = Color.FromRgb(212, 212, 212),
                BorderThickness = new Thickness(1),
                BorderType = BorderType.BorderThickness,
                ClipToBounds = true,
                Background = Color.White,
                MarginRight = 0f,
                Width = "100%",
                Height = "100%",
                Children =
                {
                     new Panel
                     {
                         Height = 30,
                         Width = "100%",
                         MarginTop = 0,
                         Background = "#5588FF",
                              Children =
                         {
                             new TextBlock{Name = "title", PresenterFor = this, MarginLeft = 6, Text=Title, Foreground=Color.White},
                             new Button
                             {
                                 MarginTop = 0,
                                 Name = "topButton",
                                 PresenterFor = this,
                                 MarginRight = 0,
                                 Classes = "titleButton",
                                 Width = 28,
                                 Height = 28,
                                 ToolTip = "关闭",
                                 IsAntiAlias = true,
                                 Commands ={
                                     {"MouseEnter" ,"TopButtonEnter"},
                                     {"MouseLeave" ,"TopButtonLeave"},
                                     {"Click" ,"btn_close_Click"}},
                                 Content = new Picture
                                 {
                                     Name = "picture",
                                     PresenterFor = this,
                                     Width = 20,
                                     Height = 20,
                                     Source = "form/closeTransparent.png"
                                 },
                             },
                         },
                         Commands ={{"Click" ,TitleButton_MouseLeftButtonDown}}
                     },
                     new Panel
                     {
                          Width = "100%",
                          Height = 96,
                          MarginBottom = 0,
                          Children =
                          {
                              new TextBlock
                              {
                                   MarginLeft = 10,
                                   MarginTop = 23,
                                   Text = "猕猴桃:"
                              },
                              new TextBox
                              {
                                        Classes = "login",
                                        Name = "txtBox",
                                        PresenterFor = this,
                                        MarginLeft = 72,
                                        MarginTop = 17,
                                        Width = 226,
                                        Height = 28,
                                        BorderFill = "#F4F4F4",
                                        AcceptsReturn = false,
                                MaxLength = 11,
                                        BorderThickness = new Thickness(1, 1, 1, 1),
                                        BorderType = BorderType.BorderThickness
                              },
                              new Button
                              {
                                   Classes = "messagebox",
                                   MarginLeft = 153,
                                   MarginTop = 59,
                                   Width = 64,
                                   Height = 26,
                                   BorderFill = "#b5b5b5",
                                   BorderThickness = new Thickness(1, 1, 1, 1),
                                   BorderType = BorderType.BorderThickness,
                                   Content = "取消",
                                   Background = "#FFFFFF",
                                   Commands ={{"Click", (s, e) => cancel_click()}},
                              },
                              new Button
                              {
                                   Classes = "messagebox",
                                   MarginLeft = 232,
                                   MarginTop = 59,
                                   Width = 64,
                                   Height = 26,
                                   BorderFill = "#b5b5b5",
                                   BorderThickness = new Thickness(1, 1, 1, 1),
                                   BorderType = BorderType.BorderThickness,
                                   Content = "确认",
                                   Background = "#FFFFFF",
                                   Commands ={{"Click", (s, e) => ok_click()}},
                              },
                          }
                     }
                }
            });
            this.LoadStyleFile(string.Format("form/{0}/messageBox_style.css", "default"), false);
            if (!DesignMode)
            {
                this.topButtonPicture = this.FindPresenterByName<Picture>("picture");
                this.title = this.FindPresenterByName<TextBlock>("title");
                this.Icon = AvatarCache.GetStatusIconSheet();

                this.txtBox = this.FindPresenterByName<TextBox>("txtBox");
                this.txtBox.ScrollToEnd();
                this.txtBox.ScrollToCaret();
            }
        }

        private void btn_close_Click()
        {
            this.Close();
        }

        /// <summary>
        /// 鼠标进入上部分的按钮区域
        /// </summary>
        public void TopButtonEnter()
        {
            this.topButtonPicture.Source = "form/closeFocus.png";
        }

        /// <summary>
        /// 鼠标离开上部分的按钮区域
        /// </summary>
        public void TopButtonLeave()
        {
            this.topButtonPicture.Source = "form/closeTransparent.png";
        }

        private void ok_click()
        {
            this.noticeContent = this.txtBox.Text.Trim();
            // Text equal to the prefilled value, e.g. "abc" confirmed as " abc ", closes as
            // cancelled even though noticeContent is already updated.
            if (this.noticeContent == this.noticeId)
            {
                this.DialogResult = false;
                return;
            }
            // The dialog stays open here because DialogResult is left unset.
            if (this.noticeContent.Contains("<") || this.noticeContent.Contains(">") || this.noticeContent.Contains("&"))
            {
                Notifier.ShowMessage("公告包含非法字符");
                return;
            }
            this.DialogResult = true;
        }

        public string EnteredText()
        {
           return  this.noticeContent;
        }
        private void cancel_click()
        {
            this.DialogResult = false;
        }

        private void TitleButton_MouseLeftButtonDown(CpfObject e, object g)
        {
            // Bound to the title panel's Click command, so pressing the bar drags the window.
            this.DragMove();
        }

    }
}
