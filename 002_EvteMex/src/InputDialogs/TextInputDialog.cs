/*
 * Builds a rename prompt window with a header, a close button, a text box and Cancel/OK buttons.
 * Constructors set the caption, build the UI, optionally prefill an original name and focus the
 * box. Button commands go through wrapper handlers into cancel or submit, which set DialogResult,
 * and callers read the trimmed entry through GetEnteredText.
 */
using System;
using CPF.Controls;
using CPF;
using CPF.Drawing;
using Color = CPF.Drawing.Color;

namespace InputDialogs
{
    class TextInputDialog : BaseWindows.FocusingWindow
    {
        TextBox txtFileName;
        Picture btn_close;
        string originalText = "";
        string enteredText = "";
        public string Caption;
        volatile bool initialized = false;

        public string GetEnteredText() => enteredText;

        public TextInputDialog(string name)
        {
            // Caption must be set before InitializeComponent, because the header TextBlock reads
            // it while the tree is built.
            Caption = name;
            InitializeComponent();
            txtFileName.Focus();
        }

        public TextInputDialog(string name, string title)
        {
            Caption = title;
            InitializeComponent();
            originalText = name;
            txtFileName.Text = originalText;
            txtFileName.Focus();
        }
        /// <summary>
        /// The initialized flag limits the build to one run per instance, and the constructors rely
        /// on txtFileName being looked up at its end.
        /// </summary>
        protected override void InitializeComponent()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            ViewFill vbt_confirm = (ViewFill)"#FF309EF3";
            ViewFill vbt_confirmHover = (ViewFill)"#FF54ACFF";
            Title = "重命名";
            Width = 320;
            Height = 136;
            this.Background = null;
            this.BorderFill = (ViewFill)"#FF51A6FF";
            this.BorderThickness = new Thickness(2f, 2, 2, 2);
            this.BorderType = BorderType.BorderThickness;
            //背景
            this.Children.Add(new Panel()
            {
                ClipToBounds = true,
                Background = (ViewFill)"#FF1D1D1D",
                MarginRight = 0,
                Width = "none",
                Height = "none",
                Children =
                {
                    new Panel
                    {
                        Height = 30,
                        Width = "none",
                        Background = (ViewFill)"#FF272728",
                        MarginTop = 0,
                        Children =
                        {
                            new TextBlock
                            {
                                MarginLeft = 6,
                                Text= Caption,
                                Foreground=Color.White,
                            },
                            new Button
                            {
                                MarginTop = 0,
                                Name = "btn_close",
                                PresenterFor=this,
                                MarginRight = 0,
                                Classes="windowbuttoncommon",
                                Width = 28,
                                Height = 28,
                                ToolTip = "关闭",
                                IsAntiAlias = true,
                                Commands=
                                {
                                    {"PointerPress","drag_press"},
                                    {"Click","btn_Cancel_Click"},
                                    {"PointerLeave","button_pointer_enterleave"},
                                },
                                Content = new Picture
                                {
                                     Name="icon",
                                     PresenterFor=this,
                                     Width=20,
                                     Height=20,
                                     Source=System.IO.Path.Combine("Flat/Widgets/icons/dialogclose.png")
                                },
                            },
                        },
                        Commands=
                        {
                            {"Click", new Action<CpfObject, object>(drag_press)},
                        }
                    },
                    new Panel
                    {
                        Width = "none",
                        Height = 106,
                        MarginBottom = 0,
                        Children =
                        {
                            new TextBlock
                            {
                                MarginLeft = 20,
                                MarginTop = 11,
                                Text="重命名"
                            },
                            new TextBox
                            {
                                Name ="txtFileName",
                                PresenterFor=this,
                                MarginLeft = 20,
                                MarginTop = 36,
                                Width = 280,
                                Height = 28,
                                BorderThickness = new Thickness(1f, 1, 1, 1),
                                BorderType = BorderType.BorderThickness,
                                BorderFill = (ViewFill)"#FF515151",
                            },
                            new Button
                            {
                                MarginLeft = 161,
                                MarginTop = 72,
                                Width =64 ,
                                Height = 26,
                                Content="取消",
                                Classes="btn_confirm",
                                Commands=
                                {
                                    {"Click", new Action<CpfObject, object>(btn_Cancel_Click)},
                                }

                            },
                             new Button
                            {
                                MarginLeft = 232,
                                MarginTop = 72,
                                Width =64 ,
                                Height = 26,
                                Content="确定",
                                Classes="btn_confirm",
                                Commands=
                                {
                                    {"Click", new Action<CpfObject, object>(btn_ok_Click)},
                                }
                            }
                        }
                    }
                }
            });
            this.LoadStyleFile(string.Format("{0}", "resources/RenameDialog/RenameDialog.css"), false);
            if (!DesignMode)
            {
                txtFileName = FindPresenterByName<TextBox>("txtFileName");
                btn_close = FindPresenterByName<Picture>("icon");
            }
        }

        void btn_close_Click()
        {
            this.Close();
        }
        public void TopButtonEnter()
        {
            btn_close.Source = System.IO.Path.Combine("Flat/Widgets/icons/dialogclose_hover.png");
        }
        public void TopButtonLeave()
        {
            btn_close.Source = System.IO.Path.Combine("Flat/Widgets/icons/dialogclose.png");
        }

        void btn_submit_Click()
        {
            // Trimming comes before the comparison, so "a.txt " against an original "a.txt" counts
            // as unchanged and gives false.
            enteredText = txtFileName.Text.Trim();
            if (enteredText == originalText)
            {
                this.DialogResult = false;
            }
            else if (enteredText.Contains(@"/") || enteredText.Contains(@"\"))
                Dialogs3.Notifier.ShowMessage("文件名称格式错误");
            else
                this.DialogResult = true;
        }

        void btn_Cancel_Click()
        {
            this.DialogResult = false;
        }

        void drag_press(CPF.CpfObject sender, Object e)
        {
            base.DragMove();
        }
        void btn_Cancel_Click(CPF.CpfObject sender, Object e)
        {
            btn_Cancel_Click();
        }
        void btn_ok_Click(CPF.CpfObject sender, Object e)
        {
            btn_submit_Click();
        }
    }
}
