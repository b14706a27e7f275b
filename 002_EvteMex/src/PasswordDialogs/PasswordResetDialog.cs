/*
 * Shows a fixed-layout password reset window with fields for an account, a new password and an SMS
 * code. A caller constructs it, which builds the controls and links the named ones to fields, then
 * calls SetEngineAndUser to supply the engine and an optional user. Typing filters restrict the
 * password and account input, and the SMS button takes the current account just before it sends.
 * Submit checks the inputs and, when no user was given, sends a reset command through the engine
 * and maps the reply to a message or a token. Cancel and a successful Submit close the window with
 * DialogResult set.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Styling;
using CPF.Shapes;

using ESPlus.Rapid;
using ESPlus.Application.Basic;
using EvteMex;
using TalkBase;
using Newtonsoft.Json;
using System.Configuration;
using SmsVerification;
using ESBasic.Security;
using CPF.Input;
using System.Text.RegularExpressions;
using Controls;
using BaseWindows;
using Imaging;
using Utilities;
using Resources;
using Dialogs3;
using AccountServices;

#pragma warning disable

namespace PasswordDialogs
{
    class PasswordResetDialog : FocusingWindow
    {
        private IRapidPassiveEngine rapidPassiveEngine;
        private TextBlock titleTextBlock;

        private PlaceholderTextBox accountTextBox;
        private PlaceholderTextBox codeTextBox;
        private PlaceholderTextBox passwordTextBox;
        private SmsCodeButton smsCodeButton;
        private Button submitButton;

        private EvteMex.CydebexUser currentUser;
        /// <summary>
        /// Set only when the reset reply starts with Success; holds the text after the first "@" in
        /// that reply.
        /// </summary>
        public String ResetToken { get; set; }
        private Picture closePicture;
        /// <summary>
        /// Guards InitializeComponent so the control tree is built once even if the method is
        /// called again.
        /// </summary>
        private bool initialized;

        public PasswordResetDialog()
        {
            initialized = false;
            InitializeComponent();
        }

        /// <summary>
        /// Must run after construction and before any SMS request or Submit, since both use the
        /// engine stored here.
        /// </summary>
        public void SetEngineAndUser(IRapidPassiveEngine engine, CydebexUser user = null)
        {
            this.rapidPassiveEngine = engine;
            smsCodeButton.Configure(engine, SmsCodeType.RESET_PASSWORD);
            if (user != null)
            {
                // With a known user the account box shows the phone fetched by UserID and is
                // disabled, so Submit sends that phone as the account.
                String phone = ApiClient.GetInstance().QueryText(user.UserID);
                user.Phone = phone;
                accountTextBox.IsEnabled = false;
                accountTextBox.Text = user.Phone;
                this.currentUser = user;
            }
            else
            {
                // Without a user the account box, which is created non-hit-testable, is opened for
                // input and focused.
                this.Title = StringDecryptor.GetStringAt(14328);
                titleTextBlock.Text = this.Title;
                accountTextBox.IsHitTestVisible = true;
                accountTextBox.Background = null;
                accountTextBox.Focus();
            }
        }

        /// <summary>
        /// Controls are found by Name after the tree and style file load; outside design mode every
        /// field below is assigned here.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.CommandContext = this;
            if (initialized)
            {
                return;
            }
            initialized = true;
            this.Title = StringDecryptor.GetStringAt(24278);
            this.Width = 360.0f;
            this.Height = 200.0f;
            this.Background = null;
            this.Children.Add(new Panel
            {
                BorderFill = Color.FromRgb(212, 212, 212),
                BorderThickness = 1f,
                BorderType = BorderType.BorderStroke,
                ClipToBounds = true,
                Background = $"MainColor",
                MarginRight = 0f,
                Width = $"WinSizeW",
                Height = $"WinSizeW",
                Children =
                {
                    new Panel
                    {
                        Height=30,
                        Width=$"WinSizeW",
                        Background =$"TitleColor",
                        MarginTop=0f,
                        Children =
                        {
                            new TextBlock{Name="title",PresenterFor=this,MarginLeft=6.0f,Foreground=Color.White},
                            new Button
                            {
                                MarginTop=0f,
                                Name=StringDecryptor.GetStringAt(10526),
                                PresenterFor=this,
                                MarginRight=0f,
                                Classes=StringDecryptor.GetStringAt(3204),
                                Width=28,
                                Height=28,
                                ToolTip=StringDecryptor.GetStringAt(3224),
                                Commands=
                                {
                                    { StringDecryptor.GetStringAt(3232), StringDecryptor.GetStringAt(3256), null },
                                    { StringDecryptor.GetStringAt(3288), StringDecryptor.GetStringAt(3312), null },
                                    { "MouseMove", StringDecryptor.GetStringAt(3366), null },
                                },
                                Content=new Picture
                                {
                                    Name="aJzgQtQyrKS6Be6d1Kb",
                                    PresenterFor=this,
                                    Width=20,
                                    Height=20,
                                    Source="Resources/Pictures/cloze.png",
                                },
                            },
                        },
                        Commands=
                        {
                            ["MouseDown"]=new Action<CpfObject, object>((e,f)=>DragMove()),
                        }
                    },
                    new Panel
                    {
                        Width=$"WinSizeW",
                        Height=170,
                        MarginBottom=0f,
                        Children =
                        {
                            new TextBlock {
                                MarginLeft=20f,
                                MarginTop=25f,
                                Text = StringDecryptor.GetStringAt(4416),
                            },
                            new Border{
                                 MarginLeft=78,
                                 MarginTop=21,Width=178,Height=26,
                                 BorderFill=StringDecryptor.GetStringAt(3548),
                                 BorderThickness=1,
                                 BorderType=BorderType.BorderStroke,
                           },
                            new PlaceholderTextBox{
                                 TopOffset = 3,
                                 Name="prak5m",
                                 PresenterFor=this,
                                 HScrollBarVisibility=ScrollBarVisibility.Hidden,
                                 VScrollBarVisibility=ScrollBarVisibility.Hidden,
                                 WordWarp= false,
                                 IsAllowPasteImage= false,
                                 IsInputMethodEnabled=false,
                                 BorderThickness=0f,
                                 BorderType=BorderType.BorderStroke,
                                 IsHitTestVisible=false,
                                 MarginLeft=79,
                                 MarginTop=22f,
                                 Width=176,
                                 Height=24,
                                 MaxLength=15,
                                 Background=StringDecryptor.GetStringAt(3620),
                                 Placeholder="Please enter your Email",
                            },
                            new TextBlock {
                                MarginLeft=20f,
                                MarginTop=65f,
                                Text = StringDecryptor.GetStringAt(24322),
                           },
                           new PlaceholderTextBox{
                               TopOffset = 3,
                               Classes="W3h120",
                               Name="prak5m1",
                               PresenterFor=this,
                               MarginLeft=78f,
                               MarginTop=60.0f,
                               Width=178,
                               Height=26,
                               MaxLength=20,
                               BorderThickness=StringDecryptor.GetStringAt(4528),
                               BorderType=BorderType.BorderStroke,
                               Placeholder="Please enter your password（6-12 letters）"
                           },
                           new TextBlock {
                               MarginLeft=20f,
                               MarginTop=103f,
                               Text = StringDecryptor.GetStringAt(4448),
                           },
                            new PlaceholderTextBox{
                              TopOffset = 3,
                              Classes="W3h120",
                              Name="prak5m2",
                              PresenterFor=this,
                              MarginLeft=79f,
                              MarginTop=99f,
                              Width=178,
                              Height=26,
                              MaxLength=6,
                              BorderThickness=StringDecryptor.GetStringAt(4528),
                              BorderType=BorderType.BorderStroke,
                              Placeholder="Please enter confirmation code",
                           },
                            new SmsCodeButton
                            {
                                Classes="WWW6H96",Name="ZBLsZpyzC0esoM4N3oBm",PresenterFor = this,MarginLeft=271,MarginTop=99f,Width=84,Height=24,BorderThickness=1,BorderFill=StringDecryptor.GetStringAt(4230),BorderType=BorderType.BorderStroke,
                                Content="Obtain",
                                Background=$"MainColor",
                             },
                            new Button
                            {
                                Classes="WWW6H96",MarginLeft=192,MarginTop=135f,Width=64,Height=24,BorderThickness=1,BorderFill=StringDecryptor.GetStringAt(4230),BorderType=BorderType.BorderStroke,
                                Content="Cancel",
                                Background=$"MainColor",
                                Commands=
                                {
                                    ["Click"]=new Action<CpfObject,object>((e,f)=>{Cancel();}),
                                }
                            },
                            new Button
                            {
                                Classes="WWW6H96",Name="kzENdRVgA2AZpw4MNBK",PresenterFor=this,MarginLeft=271,MarginTop=135f,Width=64,Height=24,BorderThickness=1,BorderFill=StringDecryptor.GetStringAt(4230),BorderType=BorderType.BorderStroke,
                                Content="Confirm",
                                Background=$"MainColor",
                                Commands=
                                {
                                    ["Click"]=new Action<CpfObject,object>((e,f)=>{Submit();}),
                                }
                            },
                        }
                    },
                }
            });

            this.LoadStyleFile(string.Format(StringDecryptor.GetStringAt(4634), StringDecryptor.GetStringAt(3834)), false);

            if (!DesignMode)
            {
                titleTextBlock = FindPresenterByName<TextBlock>("title");
                this.accountTextBox = FindPresenterByName<PlaceholderTextBox>("prak5m");
                closePicture = FindPresenterByName<Picture>("aJzgQtQyrKS6Be6d1Kb");
                this.codeTextBox = FindPresenterByName<PlaceholderTextBox>("prak5m2");
                this.passwordTextBox = FindPresenterByName<PlaceholderTextBox>("prak5m1");
                this.passwordTextBox.TextInput += new System.EventHandler<CPF.Input.TextInputEventArgs>(PasswordTextBox_TextInput);
                this.smsCodeButton = FindPresenterByName<SmsCodeButton>("ZBLsZpyzC0esoM4N3oBm");
                this.smsCodeButton.ClickStarted += SmsCodeButton_ClickStarted;
                this.submitButton = FindPresenterByName<Button>("kzENdRVgA2AZpw4MNBK");
                this.accountTextBox.TextInput += new System.EventHandler<CPF.Input.TextInputEventArgs>(AccountTextBox_TextInput);
                this.passwordTextBox.TextInput += new System.EventHandler<CPF.Input.TextInputEventArgs>(PasswordTextBox_TextInput);
            }
        }

        /// <summary>
        /// Cancels any typed chunk that holds a character outside A-Z, a-z and 0-9, so "ab1!" is
        /// rejected whole.
        /// </summary>
        private void PasswordTextBox_TextInput(object sender, TextInputEventArgs args)
        {
            var pattern = @"[^A-Za-z0-9]";
            if (Regex.Match(args.Text, pattern).Success)
            {
                args.Handled = true;
            }
        }
        /// <summary>
        /// Cancels input only when it has no character from the CJK range or the 0x00-0xFF range.
        /// </summary>
        private void AccountTextBox_TextInput(object sender, TextInputEventArgs args)
        {
            var regex = new Regex(@"[\u4e00-\u9fa5\x00-\xff]+");
            if (!regex.IsMatch(args.Text))
            {
                args.Handled = true;
            }
        }
        private void btn_close_Click()
        {
            this.Close();
        }

        public void TopButtonEnter()
        {
            closePicture.Source = $"Resources/Pictures/cloze_sel.png";
        }

        public void TopButtonLeave()
        {
            closePicture.Source = $"Resources/Pictures/cloze.png";
        }

        #region 按钮事件

        /// <summary>
        /// Runs before the SMS button sends, so it always uses the account text as it stands at
        /// that click.
        /// </summary>
        private void SmsCodeButton_ClickStarted()
        {
            String phone = this.accountTextBox.Text.Trim();
            smsCodeButton.PhoneNumber = phone;
            smsCodeButton.IsOffline = this.currentUser != null;
            smsCodeButton.Password = "<RESET PASSWORD>" + phone;
        }

        /// <summary>
        /// Checks run in order: account, code, password present, then length; the first failure
        /// shows a message and stops.
        /// </summary>
        private void Submit()
        {
            try
            {
                this.submitButton.IsEnabled = false;
                String account = this.accountTextBox.Text.Trim();
                if (String.IsNullOrEmpty(account))
                {
                    Notifier.ShowMessage(StringDecryptor.GetStringAt(4796));
                    return;
                }
                String smsCode = this.codeTextBox.Text.Trim();
                if (String.IsNullOrEmpty(smsCode))
                {
                    Notifier.ShowMessage(StringDecryptor.GetStringAt(4776));
                    ControlExtensions.FocusEnd(this.codeTextBox);
                    return;
                }
                String password = this.passwordTextBox.Text.Trim();
                if (String.IsNullOrEmpty(password))
                {
                    Notifier.ShowMessage(StringDecryptor.GetStringAt(24430));
                    ControlExtensions.FocusEnd(this.passwordTextBox);
                    return;
                }
                // Length is taken after trimming, so "abc12" (5) or a 13-character password is
                // refused.
                if (password.Length < 6 || password.Length > 12)
                {
                    Notifier.ShowMessage(StringDecryptor.GetStringAt(24612));
                    this.passwordTextBox.ScrollToEnd();
                    ControlExtensions.FocusEnd(this.passwordTextBox);
                    return;
                }
                // With a user already supplied no command is sent and the dialog closes as
                // successful.
                if (this.currentUser == null)
                {
                    // Each value is escaped so characters like < or & cannot break the tags; the
                    // password is sent as the result of SecurityHelper.MD5String2, not as typed.
                    String command = StringDecryptor.GetStringAt(24642) + String.Format("<USERID>{0}</USERID><PASSWORD>{1}</PASSWORD><SMSCODE>{2}</SMSCODE>", System.Security.SecurityElement.Escape(account), System.Security.SecurityElement.Escape(SecurityHelper.MD5String2(password)), System.Security.SecurityElement.Escape(smsCode));
                    LogonResponse rs = this.rapidPassiveEngine.Initialize(account, command
                                                               , ConfigurationManager.AppSettings["RC5Key"], int.Parse(ConfigurationManager.AppSettings["RC5KeyLen"]), null);

                    String failRes = rs.FailureCause;
                    // FailureCause carries the reset outcome; Success is matched by prefix because
                    // it arrives as "Success@token".
                    if (failRes == ResetPasswordResult.CodeInvalid.ToString())
                    {
                        Notifier.ShowMessage(StringDecryptor.GetStringAt(22558));
                        return;
                    }
                    else if (failRes == ResetPasswordResult.CodeOverTime.ToString())
                    {
                        Notifier.ShowMessage(StringDecryptor.GetStringAt(22584));
                        return;
                    }
                    else if (failRes == ResetPasswordResult.NotExist.ToString())
                    {
                        Notifier.ShowMessage(StringDecryptor.GetStringAt(24676));
                        return;
                    }
                    else if (failRes == ResetPasswordResult.Error.ToString())
                    {
                        Notifier.ShowMessage(StringDecryptor.GetStringAt(24692));
                        return;
                    }
                    else if (failRes.StartsWith(ResetPasswordResult.Success.ToString()))
                    {
                        // For "Success@ab12" the split gives ["Success", "ab12"], so the token is
                        // "ab12".
                        var token = failRes.Split(new string[] { "@" }, StringSplitOptions.None)[1];
                        this.ResetToken = token;
                        UiResources.ShowMessage(StringDecryptor.GetStringAt(24710) + token + StringDecryptor.GetStringAt(24722), StringDecryptor.GetStringAt(1522));
                    }
                    else
                    {
                        // Any other reply text is shown as is and the dialog stays open.
                        Notifier.ShowMessage(failRes);
                        return;
                    }
                }
                DialogResult = true;
                this.Close();
            }
            catch (System.Exception ex)
            {
                Notifier.ShowMessage(ex.Message);
            }
            finally
            {
                // Runs on every path, including early returns and exceptions, so the button is
                // re-enabled each time.
                this.submitButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Closes with DialogResult false so the caller can tell a cancel from a confirmed reset.
        /// </summary>
        private void Cancel()
        {
            DialogResult = false;
            this.Close();
        }

        #endregion
    }
}
