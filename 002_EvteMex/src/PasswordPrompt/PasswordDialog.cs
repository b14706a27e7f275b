/*
 * A password prompt window that builds its title bar and body in code, then looks up the icon and
 * text box by name once the style file has loaded. A caller can pass an existing password, which
 * fills the text box with the cursor at the end. Confirm trims the entry and sets DialogResult
 * true only when the entry changed and passes a content check. Cancel, close and the Escape
 * handler set it false.
 */
using CPF.Controls;
using System;
using CPF.Linux;
using CPF.Shapes;
using CPF.Drawing;
using CPF.Input;
using CPF;

namespace PasswordPrompt
{
    class PasswordDialog : BaseWindows.FocusingWindow
    {
        public Picture ButtonIcon;
        private TextBox passwordTextBox;

        private string originalPassword;

        private string currentPassword;
        public string CurrentPassword() => currentPassword;
        /// <summary>
        /// Guards InitializeComponent so that a second call returns without adding the layout
        /// again.
        /// </summary>
        private volatile Boolean initialized = false;

        public PasswordDialog()
        {
            originalPassword = "";
            currentPassword = "";
            InitializeComponent();
        }

        public PasswordDialog(String password)
        {
            originalPassword = "";
            currentPassword = "";
            InitializeComponent();
            originalPassword = password;
            // This must come after InitializeComponent, because passwordTextBox is only assigned
            // there, and only outside design mode.
            passwordTextBox.Text = originalPassword;
            Imaging.ControlExtensions.FocusEnd(passwordTextBox);
        }
        protected override void InitializeComponent()
        {
            if (initialized == true)
            {
                return;
            }
            initialized = true;
            Title = Resources.StringDecryptor.GetStringAt(6248);
            Width = 320;
            Height = 136;
            Background = null;
            CommandContext = this;
            Children.Add(new Panel
            {
                BorderFill = (ViewFill)CPF.Drawing.Color.FromRgb(212, 212, 212),
                BorderThickness = new Thickness(1f),
                BorderType = BorderType.BorderThickness,
                ClipToBounds = true,
                Background = (ViewFill)CPF.Drawing.Color.FromRgb(212, 212, 212),
                MarginRight = 0,
                Width = (FloatField)(Resources.StringDecryptor.GetStringAt(3154)),
                Height = (FloatField)(Resources.StringDecryptor.GetStringAt(3154)),
                Children = {
                    new Panel
                    {
                        Height = 30,
                        Width = (FloatField)(Resources.StringDecryptor.GetStringAt(3154)),
                        MarginTop = 0,
                        Background = (ViewFill)(Resources.StringDecryptor.GetStringAt(3166)),
                        Children={
                            new TextBlock
                            {
                                MarginLeft=6,
                                Text=Title,
                                Foreground=Color.White,
                            },
                            new Button{
                                MarginTop = 0,
                                Name = (Resources.StringDecryptor.GetStringAt(3184)),
                                PresenterFor = this,
                                MarginRight = 0,
                                Classes = (Classes)(Resources.StringDecryptor.GetStringAt(3204)),
                                Width = 28,
                                Height = 28,
                                ToolTip = (Resources.StringDecryptor.GetStringAt(3224)),
                                IsAntiAlias = true,
                                Commands = {
                                    {
                                    (Resources.StringDecryptor.GetStringAt(3232)),
                                    (Resources.StringDecryptor.GetStringAt(3256)),
                                    null
                                    },
                                    {
                                    (Resources.StringDecryptor.GetStringAt(3288)),
                                    (Resources.StringDecryptor.GetStringAt(3312)),
                                    null
                                    },
                                    {
                                    (Resources.StringDecryptor.GetStringAt(3344)),
                                    (Resources.StringDecryptor.GetStringAt(3366)),
                                    null
                                    }
                            },
                                Content = new Picture{
                                Name =(Resources.StringDecryptor.GetStringAt(3400)), PresenterFor = this, Width = 20, Height = 20, Source = (Resources.StringDecryptor.GetStringAt(3428))}
                            }
                        },
                        Commands = {
                                        {
                                        (Resources.StringDecryptor.GetStringAt(3344)),
                                        new Action<CpfObject,object>(TitleBar_MouseDown)
                                        }
                                    }
                        },
                    new Panel
                    {
                        Width = (FloatField)(Resources.StringDecryptor.GetStringAt(3154)), Height = 106, MarginBottom = 0, Background = (ViewFill)(Resources.StringDecryptor.GetStringAt(6264)),
                        Children = {
                                        new TextBlock{
                                            MarginLeft =20, MarginTop = 11, Text = Resources.StringDecryptor.GetStringAt(6290) },

                                        new TextBox{ 
                                        Name = Resources.StringDecryptor.GetStringAt(6182), PresenterFor = this, MarginLeft = 20, MarginTop = 33, Width = 280, Height = 28, BorderThickness = new Thickness(1f), BorderType = BorderType.BorderThickness, MaxLength = 20, BorderFill = (ViewFill)(Resources.StringDecryptor.GetStringAt(3548)), AcceptsReturn = false
                                        },
                                        
                                        new Button { MarginLeft = 161, MarginTop = 72, Width = 64, Height = 26, BorderFill = (ViewFill)(Resources.StringDecryptor.GetStringAt(4230)), BorderThickness =  new Thickness(1f), BorderType = BorderType.BorderThickness,Content = (Resources.StringDecryptor.GetStringAt(1718)),  Background = (ViewFill)(Resources.StringDecryptor.GetStringAt(3522)),
                                        
                                        Commands = {
                                        {
                                            (Resources.StringDecryptor.GetStringAt(3344)),
                                        new Action<CpfObject,object>(CancelButton_Click)
                                        }
                                        }
                                        },
                                        
                                        new Button { MarginLeft = 232, MarginTop = 72, Width = 64, Height = 26, BorderFill = (ViewFill)(Resources.StringDecryptor.GetStringAt(4230)), BorderThickness =  new Thickness(1f), BorderType = BorderType.BorderThickness,Content = (Resources.StringDecryptor.GetStringAt(3786)),  Background = (ViewFill)(Resources.StringDecryptor.GetStringAt(3522)),
                                        
                                        Commands = {
                                        {
                                            (Resources.StringDecryptor.GetStringAt(3344)),
                                        new Action<CpfObject,object>(ConfirmButton_Click)
                                        }
                                        }
                                        }
                        }
                    }
                }
            });

            LoadStyleFile(String.Format((Resources.StringDecryptor.GetStringAt(3794)), (Resources.StringDecryptor.GetStringAt(3834))), false);
            if (!DesignMode)
            {
                ButtonIcon = FindPresenterByName<Picture>((Resources.StringDecryptor.GetStringAt(3400)));
                passwordTextBox = FindPresenterByName<TextBox>((Resources.StringDecryptor.GetStringAt(6182)));
                return;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Keys.Escape)
            {
                DialogResult = false;
                Close();
            }
            return;
        }

        private void Confirm()
        {
            // The entry is trimmed before the comparison, so " abc " against an original "abc"
            // counts as unchanged and gives false.
            currentPassword = passwordTextBox.Text.Trim();
            if (currentPassword == originalPassword)
            {
                DialogResult = false;
                return;
            }
            // An entry containing either substring shows a message and leaves DialogResult unset.
            if (currentPassword.Contains((Resources.StringDecryptor.GetStringAt(6208))) || currentPassword.Contains((Resources.StringDecryptor.GetStringAt(6214))))
            {
                Dialogs3.Notifier.ShowMessage((Resources.StringDecryptor.GetStringAt(6220)));
            }
            else
            {
                DialogResult = true;
            }
            return;
        }

        private void Cancel()
        {
            DialogResult = false;
            Close();
            return;
        }

        private void btn_close_Click()
        {
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// ButtonIcon stays null until InitializeComponent finds it outside design mode.
        /// </summary>
        public void TopButtonEnter()
        {
            ButtonIcon.Source = (Resources.StringDecryptor.GetStringAt(3886));
        }

        public void TopButtonLeave()
        {
            ButtonIcon.Source = (Resources.StringDecryptor.GetStringAt(3428));
        }
        private void TitleBar_MouseDown(CpfObject sender, object args)
        {
            DragMove();
        }

        private void CancelButton_Click(CpfObject sender, object args)
        {
            Cancel();
        }

        private void ConfirmButton_Click(CpfObject sender, object args)
        {
            Confirm();
        }
    }
}
