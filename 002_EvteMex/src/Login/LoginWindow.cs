/*
 * Runs the sign-in window of a chat client. The window is built in code, and the named controls
 * are then looked up so that saved settings can prefill the account, the remembered password hash
 * and the checkboxes. Login is reached by clicking the button, pressing Enter or auto-login on
 * start. It hashes the password unless a stored hash is in use, signs in through the shared
 * passive engine, saves the settings, hides this window and opens the main window. Side links open
 * a password-reset dialog, a registration dialog or an external page, and closing the window ends
 * the whole process.
 */
namespace Login
{
    using EvteMex;
    using EvteMex.Flat.Linux;
    using EvteMex.Flat.Linux.Views;
    using Newtonsoft.Json;
    using PasswordDialogs;
    using CPF;
    using CPF.Controls;
    using CPF.Drawing;
    using CPF.Input;
    using ESBasic.Security;
    using ESFramework.Boost.DynamicGroup.Passive;
    using ESFramework.Boost.NetworkDisk.Passive;
    using ESPlus.Application.Basic;
    using ESPlus.Application.CustomizeInfo;
    using Assets;
    using BaseWindows;
    using Client2;
    using Configuration;
    using Controls;
    using Imaging;
    using Invocation;
    using Utilities;
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using TalkBase;

    internal class LoginWindow : FocusingWindow
    {
        private Picture btn_close;
        private Picture btn_about;
        /// <summary>
        /// Set only after a successful login, and kept static so other code can reach the main
        /// window once this one is hidden.
        /// </summary>
        public static MainWindow mainWin;
        /// <summary>
        /// The password-reset dialog being shown, if any; OpenUserPicker reuses it and
        /// ActiveDialog_Closed clears it.
        /// </summary>
        internal PasswordResetDialog ActiveDialog;
        private ICustomizeHandler iCustomizeHandler;
        private PlaceholderTextBox txb_ID;
        private PlaceholderTextBox txb_PWD;
        private CheckBox cb_SavePWD;
        private CheckBox cb_AutoLogin;
        private Button btn_Login;
        /// <summary>
        /// True while userPWD holds the stored MD5 hash instead of text typed by the user; typing a
        /// password clears it.
        /// </summary>
        private bool isPasswordInput;
        /// <summary>
        /// The password hash sent to the engine, either loaded from settings or computed in Login
        /// from the typed text.
        /// </summary>
        private string userPWD;
        private ESFramework.Boost.NetworkDisk.Passive.NDiskPassiveHandler ndiskPassiveHande;
        private ESFramework.Boost.DynamicGroup.Passive.DynamicGroupOutter dynamicGroupOutter;
        private volatile bool isInited;
        /// <summary>
        /// Set for the length of a login attempt so that Enter, the button and auto-login cannot
        /// start a second, overlapping attempt.
        /// </summary>
        private volatile bool isOperating;
        /// <summary>
        /// Status handed to the main window; it stays Online because nothing in this class changes
        /// it.
        /// </summary>
        private UserStatus order;
        /// <summary>
        /// Keeps the network-disk and group handlers for the main window, and subscribes so that
        /// auto-login waits until the window has initialized.
        /// </summary>
        public LoginWindow(ESPlus.Application.CustomizeInfo.ICustomizeHandler customizeHandler, ESFramework.Boost.NetworkDisk.Passive.NDiskPassiveHandler ndiskPassiveHande, ESFramework.Boost.DynamicGroup.Passive.DynamicGroupOutter dynamicGroupOutter)
        {
            isPasswordInput = false;
            isInited = false;
            isOperating = false;
            order = UserStatus.Online;
            this.iCustomizeHandler = customizeHandler;
            this.ndiskPassiveHande = ndiskPassiveHande;
            this.dynamicGroupOutter = dynamicGroupOutter;
            this.InitializeComponent();
            this.Initialized += new EventHandler(this.LoginForm_Initialized);
            this.KeyUp += new EventHandler<KeyEventArgs>(this.LoginForm_KeyUp);
        }

        /// <summary>
        /// Closing the login window ends the application: the engine is closed if one exists, then
        /// the process is killed.
        /// </summary>
        protected override void OnClosing(ClosingEventArgs e)
        {
            base.OnClosing(e);
            if (AppServices.GetRapidPassiveEngine() != null)
            {
                AppServices.GetRapidPassiveEngine().Close();
            }
            // Environment.Exit after Kill is reached only if Kill returns.
            Process.GetCurrentProcess().Kill();
            System.Environment.Exit(0);
        }

        private void LoginForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == CPF.Input.Keys.Enter)
            {
                Login();
            }
        }

        /// <summary>
        /// Auto-login is handed to DelegateRunner instead of being called directly, so it runs
        /// outside the Initialized handler.
        /// </summary>
        private void LoginForm_Initialized(object sender, EventArgs e)
        {
            if (EvteMex.Flat.Linux.SystemSettings.Singleton.AutoLogin)
            {
                DelegateRunner.RunAction(new Action(this.Login));
            }
        }

        /// <summary>
        /// Unlike the other constructor, this one subscribes no Initialized or Enter-key handlers.
        /// It calls Login directly from the constructor when auto-login is on, and leaves the
        /// network-disk and group handlers null, so the main window receives nulls.
        /// </summary>
        public LoginWindow(ESPlus.Application.CustomizeInfo.ICustomizeHandler customizeHandler)
        {
            isPasswordInput = false;
            isInited = false;
            isOperating = false;
            order = UserStatus.Online;
            this.iCustomizeHandler = customizeHandler;

            this.InitializeComponent();
            if (EvteMex.Flat.Linux.SystemSettings.Singleton.AutoLogin)
            {
                this.Login();
            }
        }

        /// <summary>
        /// Builds the layout only once, guarded by isInited. FindControlMethod must run after the
        /// children are added because it looks them up by name. The style path is composed with
        /// Path.Combine and then run through string.Format, so any {0} in the culture folder is
        /// replaced by ResourceRoot.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.CommandContext = this;
            if (isInited)
            {
                return;
            }
            isInited = true;
            this.Title = "登录";
            this.Background = null;
            this.ShowInTaskbar = true;
            this.Width = 376f;
            this.Height = 280f;
            this.Children.Add(new CPF.Controls.Panel
            {
                MarginTop = 0f,
                ClipToBounds = true,
                Background = CPF.Drawing.Color.White,
                Size = SizeField.Fill,
                BorderFill = CPF.Drawing.Color.FromRgb(218, 218, 218),
                BorderThickness = new Thickness(1f, 1f, 1f, 1f),
                BorderType = CPF.Controls.BorderType.Inside,
                Children = {
					new CPF.Controls.Grid
					{
						Height = 30f,
						Width = 376f,
						MarginTop = 0f,
						Background = CPF.Drawing.Color.Transparent,
						Commands = {
							{
								"MouseDown",
								delegate(CpfObject sender, object e)
								{
									this.DragMove();
								}
							}
						}
					},
					new CPF.Controls.TextBlock
					{
						MarginLeft = 8.4f,
						MarginTop = 8.9f,
						Foreground = CPF.Drawing.Color.FromRgb(167, 166, 170),
						Text = "即时通"
					},
					new CPF.Controls.Button()
					{
						Name = "btn_close",
						PresenterFor = this,
						MarginRight = 34f,
						MarginTop = -1f,
						Classes = "closeBtn",
						Width = 34f,
						Height = 26f,
						ToolTip = "关闭",
						Cursor = CPF.Cursors.Hand,
						Commands = {
							{
								"MouseDown",
								"btn_close_Click",
								null
							}
						},
						Content = new CPF.Controls.Picture
						{
							Name = "btn_close",
							PresenterFor = this,
							Width = 20f,
							Height = 20f,
							Stretch = CPF.Controls.Stretch.Fill,
							Source = "UI/LoginForm_2.png"
						}
					},
					new CPF.Controls.Button
					{
						Background = null,
						Name = "btn_about",
						PresenterFor = this,
						MarginTop = -1f,
						MarginRight = 0f,
						Classes = "settingBtn",
						Width = 34f,
						Height = 26f,
						ToolTip = "设置",
						Cursor = CPF.Cursors.Hand,
						Commands = {
							{
								"MouseClick",
								new Action<CpfObject, object>(this.TopButtonEnter_Command)
							},
							{
								"MouseLeave",
								new Action<CpfObject, object>(this.TopButtonLeave_Command)
							},
							{
								"MouseDown",
								"btn_set_Click",
								null
							}
						},
						Content = new CPF.Controls.Picture
						{
							Name = "btn_about_img",
							PresenterFor = this,
							Width = 20f,
							Height = 20f,
							Source = "UI/LoginForm_5.png"
						}
					},
					new CPF.Controls.Picture
					{
						MarginLeft = 157f,
						Width = 60f,
						Height = 60f,
						MarginTop = 34f,
						Stretch = CPF.Controls.Stretch.Fill,
						Source = "UI/default_logo.png"
					},
					new PlaceholderTextBox
					{
						TopOffset = 3,
						AcceptsReturn = false,
						MarginLeft = 62f,
						Name = "txb_ID",
						PresenterFor = this,
						MarginTop = 110f,
						MaxHeight = 26f,
						Classes = "textbox",
						BorderFill = Color.White,
						BorderThickness = new Thickness(1f, 1f, 1f, 1f),
						BorderType = CPF.Controls.BorderType.Inside,
						Placeholder = "请输入帐号",
						Width = 250f,
						Height = 26f,
						BorderStroke = "#d9d9d9"
					},
					new PlaceholderTextBox
					{
						Classes = "textbox",
						PasswordChar = '*',
						TopOffset = 3,
						AcceptsReturn = false,
						MarginLeft = 62f,
						Name = "txb_PWD",
						PresenterFor = this,
						BorderFill = Color.White,
						BorderThickness = new Thickness(1f, 1f, 1f, 1f),
						BorderType = CPF.Controls.BorderType.Inside,
						MarginTop = 151f,
						Placeholder = "请输入密码",
						Width = 250f,
						Height = 26f,
						BorderStroke = "#d9d9d9"
					},
					new CPF.Controls.CheckBox()
					{
						Name = "cb_SavePWD",
						PresenterFor = this,
						Foreground = new CPF.SolidColorFill
						{
							Color = "#999999"
						},
						MarginLeft = 62f,
						MarginTop = 192f,
						Content = "记住密码"
					},
					new CPF.Controls.TextBlock
					{
						MarginLeft = 264f,
						MarginTop = 193f,
						Cursor = CPF.Cursors.Hand,
						Text = "忘记密码？",
						Foreground = "#5AA9F5",
						Commands = {
							{
								"MouseDown",
								new Action<CPF.CpfObject, object>(this.ForgotPassword_Click)
							}
						}
					},
					new CPF.Controls.CheckBox()
					{
						Visibility = CPF.Visibility.Collapsed,
						Name = "cb_AutoLogin",
						PresenterFor = this,
						Height = 18.2f,
						Content = "自动登录",
						Foreground = new CPF.SolidColorFill
						{
							Color = "#999999"
						}
					},
					new CPF.Controls.TextBlock
					{
						MarginLeft = 167f,
						MarginTop = 193f,
						Cursor = CPF.Cursors.Hand,
						Text = "自动登录",
						Foreground = "#5AA9F5",
						Commands = {
							{
								"MouseDown",
								new Action<CPF.CpfObject, object>(this.AutoLogin_Click)
							}
						}
					},
					new CPF.Controls.Button
					{
						BorderThickness = new Thickness(0f, 0f, 0f, 0f),
						BorderType = CPF.Controls.BorderType.Inside,
						Classes = "blueBtn",
						Name = "btn_Login",
						Cursor = CPF.Cursors.Hand,
						PresenterFor = this,
						CornerRadius = "6",
						FontSize = 16f,
						Height = 40f,
						Width = 250f,
						MarginLeft = 62f,
						MarginTop = 225f,
						Content = "登录",
						Commands = {
							{
								"MouseDown",
								new Action<CPF.CpfObject, object>(this.Login_Click)
							}
						}
					}
				}
            });
            this.LoadStyleFile(string.Format(System.IO.Path.Combine(new string[] { LanguageResources.LoadContextCulture, "OperationForm", "LoginForm.Style.xml" }), new object[]
            {
                UiResources.ResourceRoot
            }), false);
            if (!this.DesignMode)
            {
                this.Icon = AvatarCache.GetStatusIconSheet();
                this.FindControlMethod();
                this.TextInput += new EventHandler<TextInputEventArgs>(this.LoginForm_TextInput);
                this.txb_ID.TextInput += new EventHandler<TextInputEventArgs>(this.txb_ID_TextInput);
                this.txb_PWD.TextInput += new EventHandler<TextInputEventArgs>(this.txb_PWD_TextInput);
            }
        }

        /// <summary>
        /// Reuses ActiveDialog when one is set, otherwise creates a reset dialog bound to the
        /// engine with no user. A true result puts the dialog's ResetToken into the account box and
        /// clears the password box for fresh entry.
        /// </summary>
        internal async void OpenUserPicker()
        {
            PasswordResetDialog dialog;
            if (this.ActiveDialog != null)
            {
                dialog = this.ActiveDialog;
            }
            else
            {
                dialog = new PasswordResetDialog();
                dialog.SetEngineAndUser(AppServices.GetRapidPassiveEngine(), null);
            }
            // Clears ActiveDialog once the dialog closes, so the next call builds a new one.
            dialog.Closed += new EventHandler(this.ActiveDialog_Closed);
            Task<object> task = ControlExtensions.ShowDialogCentered(dialog, this);
            if (System.Convert.ToBoolean(await task))
            {
                this.txb_ID.Text = dialog.ResetToken;
                this.txb_PWD.Text = "";
                ControlExtensions.FocusEnd(this.txb_PWD);
            }
        }

        private void ActiveDialog_Closed(object sender, EventArgs e)
        {
            this.ActiveDialog = null;
        }

        private void txb_ID_TextInput(object sender, TextInputEventArgs e)
        {
            // Matches a backslash or a caret; such input is marked handled so that it is not
            // inserted.
            string pattern = "[\\\\^]";
            if (Regex.Match(e.Text, pattern).Success)
            {
                e.Handled = true;
            }
            // Ticks "remember password" only while the account box holds the last logged-in ID.
            // For example, with a saved ID of "alice", the box is ticked only when the box reads
            // "alice".
            if (this.txb_ID.Text.Trim() == EvteMex.Flat.Linux.SystemSettings.Singleton.LastLoginUserID)
            {
                this.cb_SavePWD.IsChecked = new bool?(true);
            }
            else
            {
                this.cb_SavePWD.IsChecked = new bool?(false);
            }
        }

        private void txb_PWD_TextInput(object sender, TextInputEventArgs e)
        {
            // Any typed password character means the stored hash no longer applies, so Login will
            // hash the box text instead.
            if (this.isPasswordInput)
            {
                this.isPasswordInput = false;
            }
        }

        private void LoginForm_TextInput(object sender, TextInputEventArgs e)
        {
        }

        private void FindControlMethod()
        {
            this.txb_ID = base.FindPresenterByName<PlaceholderTextBox>("txb_ID");
            this.txb_PWD = base.FindPresenterByName<PlaceholderTextBox>("txb_PWD");
            this.cb_AutoLogin = base.FindPresenterByName<CheckBox>("cb_AutoLogin");
            this.cb_SavePWD = base.FindPresenterByName<CheckBox>("cb_SavePWD");
            this.btn_Login = base.FindPresenterByName<Button>("btn_Login");
            // Prefills the account with the last successful login ID.
            this.txb_ID.Text = EvteMex.Flat.Linux.SystemSettings.Singleton.LastLoginUserID;
            this.btn_close = base.FindPresenterByName<Picture>("btn_close");
            this.btn_about = base.FindPresenterByName<Picture>("btn_about_img");
            this.cb_AutoLogin.Checked += new EventHandler(this.cb_AutoLogin_Checked);
            // With a remembered password, the box shows fixed asterisks only as a mask, and the
            // real credential is the saved MD5 hash loaded into userPWD.
            if (EvteMex.Flat.Linux.SystemSettings.Singleton.RememberPwd)
            {
                this.txb_PWD.Text = "***********";
                this.userPWD = EvteMex.Flat.Linux.SystemSettings.Singleton.LastLoginPwdMD5;
                this.isPasswordInput = true;
            }
            this.cb_AutoLogin.IsChecked = new bool?(EvteMex.Flat.Linux.SystemSettings.Singleton.AutoLogin);
            this.cb_SavePWD.IsChecked = new bool?(EvteMex.Flat.Linux.SystemSettings.Singleton.RememberPwd);
        }

        private void cb_AutoLogin_Checked(object sender, EventArgs e)
        {
            // Auto-login needs a stored password, so turning it on also ticks "remember password".
            if (this.cb_AutoLogin.IsChecked.Value)
            {
                this.cb_SavePWD.IsChecked = new bool?(true);
            }
        }

        private void Login()
        {
            // Skips the attempt when one is already running or the window is collapsed or hidden;
            // the hidden case includes the window after a successful login.
            if (!this.isOperating && this.Visibility != CPF.Visibility.Collapsed && this.Visibility != CPF.Visibility.Hidden)
            {
                this.isOperating = true;
                string text = this.txb_ID.Text.Trim();
                string str = this.txb_PWD.Text.Trim();
                // An empty or blank account aborts quietly, and the flag is reset by hand because
                // the try/finally below has not been entered.
                if (string.IsNullOrEmpty(text))
                {
                    this.isOperating = false;
                    return;
                }
                this.btn_Login.IsEnabled = false;
                try
                {
                    AppServices.GetRapidPassiveEngine().SecurityLogEnabled = false;
                    // Hashes the typed text only when the box does not hold the remembered mask.
                    // Otherwise the saved hash in userPWD is sent as is.
                    if (!this.isPasswordInput)
                    {
                        this.userPWD = SecurityHelper.MD5String2(str);
                    }
                    // The server ID and port come from the application settings; a missing or
                    // non-numeric Port makes int.Parse throw, which the catch below reports.
                    LogonResponse logonResponse = AppServices.GetRapidPassiveEngine().Initialize(text, this.userPWD, ConfigurationManager.AppSettings["ServerId"], int.Parse(ConfigurationManager.AppSettings["Port"]), this.iCustomizeHandler);
                    if (logonResponse.LogonResult == LogonResult.Failure)
                    {
                        UiResources.ShowMessage(logonResponse.FailureCause, LanguageResources.loadUIString(new string[]
                        {
                            "UI34"
                        }));
                    }
                    else if (logonResponse.LogonResult == LogonResult.VersionMismatched)
                    {
                        UiResources.ShowMessage(LanguageResources.loadUIString(new string[]
                        {
                            "UI35"
                        }), LanguageResources.loadUIString(new string[]
                        {
                            "UI34"
                        }));
                    }
                    else if (logonResponse.LogonResult == LogonResult.HadLoggedOn)
                    {
                        UiResources.ShowMessage(LanguageResources.loadUIString(new string[]
                        {
                            "UI36"
                        }), LanguageResources.loadUIString(new string[]
                        {
                            "UI34"
                        }));
                    }
                    else
                    {
                        // Only on success are the ID, hash and checkbox choices saved, so a failed
                        // attempt leaves the stored settings unchanged.
                        EvteMex.Flat.Linux.SystemSettings.Singleton.LastLoginUserID = text;
                        EvteMex.Flat.Linux.SystemSettings.Singleton.RememberPwd = this.cb_SavePWD.IsChecked.Value;
                        EvteMex.Flat.Linux.SystemSettings.Singleton.LastLoginPwdMD5 = this.userPWD;
                        EvteMex.Flat.Linux.SystemSettings.Singleton.AutoLogin = this.cb_AutoLogin.IsChecked.Value;
                        EvteMex.Flat.Linux.SystemSettings.Singleton.Save();
                        base.Hide();
                        // On success, the response's FailureCause text is read as JSON options;
                        // when it deserializes to null, the current options are kept.
                        AppConfiguration.Options = (JsonConvert.DeserializeObject<InitialOptions>(logonResponse.FailureCause) ?? AppConfiguration.Options);
                        AppServices.OrgEnabled = AppConfiguration.Options.OrgEnabled;
                        mainWin = new MainWindow(this.iCustomizeHandler, this.ndiskPassiveHande, this.dynamicGroupOutter, this.order);
                        mainWin.Show();
                    }
                }
                catch (System.Exception ex)
                {
                    AvatarCache.GetLogger().Log(ex, "LoginWindow.Login", ESBasic.Loggers.ErrorLevel.High);
                    UiResources.ShowMessage(LanguageResources.loadUIString(new string[]
                    {
                        "UI38"
                    }) + ex.Message, LanguageResources.loadUIString(new string[]
                    {
                        "UI34"
                    }));
                }
                finally
                {
                    // Always re-enables the button and releases the guard, including after an
                    // exception.
                    this.btn_Login.IsEnabled = true;
                    this.isOperating = false;
                }
            }
        }


        public UserStatus GetUserStatus()
        {
            return this.order;
        }

        /// <summary>
        /// Shows the registration dialog modally. A CydebexUser result means a password was
        /// changed, so that user's ID is filled in and the password box is cleared.
        /// </summary>
        private async void Relogin()
        {
            CydebexUser user = ((await ControlExtensions.ShowDialogCentered(new RegistrationUi.LoginWindow(), this)) as CydebexUser);
            if (user != null)
            {
                UiResources.ShowMessage(string.Format("用户[{0}]密码修改成功", user.UserID), LanguageResources.loadUIString(new string[]
                {
                    "UI34"
                }));
                this.txb_ID.Text = user.UserID;
                this.txb_PWD.Text = "";
                ControlExtensions.FocusEnd(this.txb_PWD);
                // Clearing isPasswordInput makes the next login hash the newly typed password
                // instead of any stored hash.
                this.isPasswordInput = false;
            }
        }
        private void btn_close_Click()
        {
            base.Close();
        }

        /// <summary>
        /// Opens AvatarCache.CompanyUrl; any failure is only logged, so the window stays open.
        /// </summary>
        private void btn_set_Click()
        {
            try
            {
                UiResources.OpenPath(AvatarCache.CompanyUrl, false);
            }
            catch (System.Exception ex)
            {
                AvatarCache.LogCaller(ex);
            }
        }

        /// <summary>
        /// Switches the settings icon to its blue image; TopButtonLeave restores the normal image.
        /// </summary>
        public void TopButtonEnter(object sender, CPF.Input.MouseEventArgs e)
        {
            this.btn_about.Source = @"UI/LoginForm_5_Blue.png";
        }

        public void TopButtonLeave(object sender, CPF.Input.MouseEventArgs e)
        {
            this.btn_about.Source = @"UI/LoginForm_5.png";
        }

        /// <summary>
        /// Adapts the control's command signature by casting the argument to mouse event data, so
        /// it assumes the command passes a MouseEventArgs.
        /// </summary>
        private void TopButtonEnter_Command(CPF.CpfObject e, object g)
        {
            this.TopButtonEnter(e, (CPF.Input.MouseEventArgs)g);
        }

        private void TopButtonLeave_Command(CPF.CpfObject e, object g)
        {
            this.TopButtonLeave(e, (CPF.Input.MouseEventArgs)g);
        }

        private void ForgotPassword_Click(CPF.CpfObject e, object g)
        {
            this.OpenUserPicker();
        }

        private void AutoLogin_Click(CPF.CpfObject e, object g)
        {
            // The "auto login" text link opens the registration dialog through Relogin; it does
            // not toggle the auto-login checkbox.
            this.Relogin();
        }

        /// <summary>
        /// 登录
        /// </summary>
        private void Login_Click(CPF.CpfObject e, object g)
        {
            this.Login();
        }
    }
}
