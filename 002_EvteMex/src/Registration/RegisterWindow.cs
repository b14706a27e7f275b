/*
 * Collects registration details (an e-mail style user name, a nick name, the password typed twice
 * and an optional birthday), checks them locally, and submits them to the server in a single
 * blocking query. InitializeComponent builds the whole visual tree and gives key controls a Name
 * with PresenterFor = this. FindChild then looks those names up into the fields and attaches the
 * keystroke filters, so the fields stay null in design mode. Buttons reach their handler methods
 * by name through CommandContext = this. Confirm_Click turns the server's reply bytes into a
 * result code that decides whether the window closes.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using System.Text.RegularExpressions;
using ESBasic;
using ESBasic.Loggers;
using ESBasic.Security;
using ESPlus.Serialization;
using EvteMex;
using EvteMex.Organization;
using Assets;
using Client2;
using Controls;
using Dialogs3;
using Imaging;
using Login;
using UserManagement;
using Utilities;

namespace Registration
{
    class RegisterWindow :Window
    {
        Picture ClosePicture;
        PlaceholderTextBox TextBox_userName;
        PlaceholderTextBox TextBox_NickName;
        PlaceholderTextBox TextBox_password1;
        PlaceholderTextBox TextBox_password2;
        PlaceholderTextBox TextBox_birthday;
        int MailStringvisibe;
        Picture picture;
        bool flag;
        OrganizationView main;
        UserListView cloudOwner;

        /// <summary>
        /// Each constructor sets only one of main and cloudOwner, so the other stays null.
        /// </summary>
        internal RegisterWindow(OrganizationView form)
        {
            main = form;
        }
        internal RegisterWindow(UserListView cloud)
        {
            cloudOwner = cloud;
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }
        //部分初始化
        protected override void InitializeComponent()
        {
            this.Title = StringTable.RegisterText;
            this.Width = 600;
            this.Height = 450;
            this.CommandContext = this;
            this.BorderFill = CPF.Drawing.Color.FromRgb(0xda, 0xda, 0xda);
            this.BorderThickness = new Thickness(1, 1, 1, 1);
            this.BorderType = BorderType.BorderThickness;
    CPF.UIElementCollection _26_0 = base.Children;
    Panel _26_1 = new Panel() 
                { 
                    Size = SizeField.Fill,
                    ClipToBounds = true,
                    Background =CPF.Drawing.Color.White,
                };
    CPF.UIElementCollection _26_2 = _26_1.Children;
    Panel _26_3 = new Panel() 
                {
                    Height = 30,
                    Width = "100%",
                    MarginTop = 0,
                    Background = "rgb(58,156,210)",
                };
    _26_3.Children.Add(new TextBlock() { MarginLeft = 6, Text = StringTable.RegisterText, Foreground = CPF.Drawing.Color.White});
    CPF.UIElementCollection _28_4 = _26_3.Children;
    Button _28_5 = new Button() 
                {
                    MarginTop=0,
                    Name="Btn_close",
                    PresenterFor=this,
                    MarginRight=0,
                    Classes="topwindowbutton",
                    Width=28,
                    Height=28,
                    ToolTip = StringTable.Close,
                    IsAntiAlias=true, 
                    Content=new Picture(){Name="ClosePicture", PresenterFor=this, Width=20, Height=20, Source="resource/login/叉.png"},
                };
    _28_5.Commands.Add("MouseEnter", "TopButtonEnter");
                _28_5.Commands.Add("MouseLeave", "TopButtonLeave"); 
                _28_5.Commands.Add("MouseDown", "Btn_close_Click");
                _28_4.Add(_28_5);
                _26_3.Commands.Add("MouseDown", new Action<CpfObject,object>(Form1_MouseDown));
                _26_2.Add(_26_3);
                CPF.UIElementCollection _30_6 = _26_1.Children;
                Panel _30_7 = new Panel() 
                {
                    Height = 420,
                    Width = "100%",
                    MarginBottom = 0,
                };
    CPF.UIElementCollection _30_8 = _30_7.Children;
    Button _30_9 = new Button(){ Classes="downbutton", Name="Progress", PresenterFor=this, Margin="5", Visibility=Visibility.Collapsed, Width=84, Height=40, Content="进度", IsEnabled=false, BorderThickness = "1", BorderType = BorderType.BorderThickness};
    _30_8.Add(_30_9);
    CPF.UIElementCollection _30_10 = _30_7.Children;
    Grid _30_11 = new Grid() 
                {
                    MarginLeft = 0,
                    Height = 334,
                    Width = "100%",
                    MarginTop = 30,
                    Background = Color.White,
                    BorderThickness = "1",
                    BorderFill = CPF.Drawing.Color.FromRgb(229, 229, 229),
                    BorderType = BorderType.BorderThickness,
                };
    CPF.UIElementCollection _30_12 = _30_11.Children;
    Picture _30_13 = new Picture() { Name = "picture", PresenterFor = this, Margin = "120", Width = 86, Height = 86, Source = "resource/login/face/0.png", Cursor = Cursors.Hand, ToolTip = StringTable.RegisterPictureTip};
                _30_13.Commands.Add("MouseDown", new Action<CpfObject,object>(picture_MouseDown));
                _30_12.Add(_30_13);
                _30_11.Children.Add(new TextBlock() { Text = StringTable.EMail, Foreground = "#333333", FontSize = 14, MarginTop = 24, MarginLeft = 163 });
                _30_11.Children.Add(new PlaceholderTextBox() { Name = "TextBox_userName", PresenterFor = this, TopOffset = 5, Classes = "register", FontSize = 18, FontFamily = "Microsoft Yahei", FontStyle = FontStyles.Regular, Width = "314", Height = "40", MarginTop = 16, MarginLeft = 220, BorderThickness = "1", BorderType = BorderType.BorderThickness, AcceptsReturn = false, MaxLength=19});
                _30_11.Children.Add(new TextBlock() { Text = StringTable.NickName, Foreground = "#333333", FontSize = 14, MarginTop = 76, MarginLeft = 163 });
                _30_11.Children.Add(new PlaceholderTextBox() { Name = "TextBox_NickName", PresenterFor = this, TopOffset = 3, Classes = "register", FontSize = 18, FontFamily = "Microsoft Yahei", FontStyle = FontStyles.Regular, Width = "314", Height = "40", MarginTop = 68, MarginLeft = 220, BorderThickness = "1", BorderType = BorderType.BorderThickness, AcceptsReturn = false});
                _30_11.Children.Add(new TextBlock() { Text = StringTable.Password, Foreground = "#333333", FontSize = 14, MarginTop = 127, MarginLeft = 163 });
                _30_11.Children.Add(new PlaceholderTextBox() { AcceptsReturn = false, Name = "TextBox_password1", PresenterFor = this, TopOffset = 3, Classes = "register", FontSize = 18, FontFamily = "Microsoft Yahei", FontStyle = FontStyles.Regular, PasswordChar = '*', Width = "314", Height = "40", MarginTop = 120, MarginLeft = 220, BorderThickness = "1", BorderType = BorderType.BorderThickness, MaxLength=12});
                _30_11.Children.Add(new TextBlock() { Text = StringTable.PasswordAgain, Foreground = "#333333", FontSize = 14, MarginTop = 179, MarginLeft = 136 });
                _30_11.Children.Add(new PlaceholderTextBox() { Name = "TextBox_password2", PresenterFor = this, TopOffset = 3, Classes = "register", FontSize = 18, FontFamily = "Microsoft Yahei", FontStyle = FontStyles.Regular, PasswordChar = '*', Width = "314", Height = "40", MarginTop = 175, MarginLeft = 220, BorderThickness = "1", BorderType = BorderType.BorderThickness, AcceptsReturn = false, MaxLength=12});
                _30_11.Children.Add(new TextBlock() { Text = StringTable.Birthday, Foreground = "#333333", FontSize = 14, MarginTop = 241, MarginLeft = 163 });
                _30_11.Children.Add(new PlaceholderTextBox() { Name = "TextBox_birthday", PresenterFor = this, TopOffset = 3, Classes = "register", FontSize = 18, FontFamily = "Microsoft Yahei", FontStyle = FontStyles.Regular, Width = "314", Height = "40", MarginTop = 236, MarginLeft = 220, BorderThickness = "1", BorderType = BorderType.BorderThickness, AcceptsReturn = false, MaxLength=15});
                _30_11.Children.Add(new TextBlock() { Text = StringTable.PasswordDifferent, Foreground = "#333333", Visibility=Visibility.Collapsed, FontSize = 14, MarginTop = 301, MarginLeft = 163 });
                _30_11.Children.Add(new TextBlock() { Name = "picture1", PresenterFor = this, Foreground = Color.SkyBlue, Visibility=Visibility.Collapsed, FontSize = 14, MarginTop = 301, MarginLeft = 220});
                _30_10.Add(_30_11);
                CPF.UIElementCollection _30_14 = _30_7.Children;
                Grid _30_15 = new Grid() 
                {
                    Height = 40,
                    Width = "100%",
                    MarginBottom = 0,
                };
    CPF.UIElementCollection _30_16 = _30_15.Children;
    Button _30_17 = new Button() { Classes="downbutton", MarginRight=22, MarginBottom=10, Width=52, Height=32, BorderFill="#3a9cd2", BorderThickness = new Thickness(1, 1, 1, 1), BorderType = BorderType.BorderThickness, Content="确定", CornerRadius = "6", Background="#32a1de"
    };
                _30_17.Commands.Add("MouseDown", "Confirm_Click");
                _30_16.Add(_30_17);
                CPF.UIElementCollection _30_18 = _30_15.Children;
                Button _30_19 = new Button() { Classes="downbutton", MarginRight=84, MarginBottom=10, Width=52, Height=32, BorderFill="#3a9cd2", BorderThickness = new Thickness(1, 1, 1, 1), BorderType = BorderType.BorderThickness, Content="取消", CornerRadius = "6", Background="#32a1de"
    };
                _30_19.Commands.Add("MouseDown", "Cancel_Click");
                _30_18.Add(_30_19);
                _30_14.Add(_30_15);
                _30_6.Add(_30_7);
                _26_0.Add(_26_1);
                this.LoadStyleFile(string.Format("Flat/{0}/Login.css",FlatTools.Skin), false);
                if(!DesignMode) FindChild();
        }
        /// <summary>
        /// Each lookup string must equal a Name given in InitializeComponent; a mismatch leaves the
        /// field null, and the TextInput subscriptions below would then throw.
        /// </summary>
        private void FindChild()
        {
            ClosePicture = FindPresenterByName<Picture>("ClosePicture");
            TextBox_userName  = FindPresenterByName<PlaceholderTextBox>("TextBox_userName"); 
            TextBox_NickName = FindPresenterByName<PlaceholderTextBox>("TextBox_NickName"); 
            TextBox_password1 = FindPresenterByName<PlaceholderTextBox>("TextBox_password1"); 
            TextBox_password2 = FindPresenterByName<PlaceholderTextBox>("TextBox_password2"); 
            TextBox_birthday  = FindPresenterByName<PlaceholderTextBox>("TextBox_birthday");

            picture  = FindPresenterByName<Picture>("picture");
            TextBox_userName  = FindPresenterByName<PlaceholderTextBox>("TextBox_userName"); 
            TextBox_NickName = FindPresenterByName<PlaceholderTextBox>("TextBox_NickName"); 
            TextBox_password1 = FindPresenterByName<PlaceholderTextBox>("TextBox_password1"); 
            TextBox_password2 = FindPresenterByName<PlaceholderTextBox>("TextBox_password2"); 


            //输入参数控制
            TextBox_userName.TextInput += new EventHandler<TextInputEventArgs>(EMailOneEventInput);
            // The birthday box shares the e-mail filter, so dots and dashes can be typed for dates
            // but a slash cannot.
            TextBox_birthday.TextInput +=new EventHandler<TextInputEventArgs>(EMailOneEventInput);
            TextBox_password1.TextInput +=new EventHandler<TextInputEventArgs>(OnlyEnglishInput);
            TextBox_password2.TextInput +=new EventHandler<TextInputEventArgs>(OnlyEnglishInput);
            this.Icon = AvatarCache.GetStatusIconSheet();
        }

        //仅英文输入验证
        private void OnlyEnglishInput(object sender, TextInputEventArgs e)
        {
            // A typed chunk containing any non-word character is cancelled as a whole, not
            // trimmed; .NET \w is Unicode-aware, so underscores and non-Latin letters still pass,
            // while "a!" is rejected.
            string pattern = @"[^\w]";
            if (Regex.Match(e.Text, pattern).Success)
            {
                e.Handled = true;
            }
        }

        private void EMailOneEventInput(object sender, TextInputEventArgs e)
        {
            string pattern = @"[^\w@.\-+]";
            if (Regex.Match(e.Text, pattern).Success)
            {
                e.Handled = true;
            }
        }
        //按钮Btn_close点击事件
        private void Btn_close_Click()
        {
            this.Close();
        }
        //按钮TopButton移入事件
        private void TopButtonEnter()
        {
            // Swaps to the hollow cross image while the pointer is over the close button;
            // TopButtonLeave restores it.
            ClosePicture.Source = "resource/login/叉_镂空.png";
        }
        //按钮TopButton移出事件
        private void TopButtonLeave()
        {
            ClosePicture.Source = "resource/login/叉.png";
        }
        //鼠标头像切换事件
        private void picture_MouseDown(CpfObject sender, Object  e)
        {
            SelectFace();
        }
        private void SelectFace()
        {
        }
        //注册确定按钮
        public void Confirm_Click()
        {
            // Checks run in this order and stop at the first failure, which shows a message and
            // puts the caret at the end of that box without contacting the server; Trim makes a
            // whitespace-only entry count as empty.
            if (string.IsNullOrEmpty(TextBox_userName.Text.Trim()))
            {
                Notifier.ShowMessage(StringTable.RegistertUserNameNull);
                TextBox_userName.ScrollToEnd();
                ControlExtensions.FocusEnd(TextBox_userName);
            }
            else if (string.IsNullOrEmpty(TextBox_NickName.Text.Trim()))
            {
                Notifier.ShowMessage(StringTable.RegistertUserNickNameNull);
                TextBox_NickName.ScrollToEnd();
                ControlExtensions.FocusEnd(TextBox_NickName);
            }
            else if (string.IsNullOrEmpty(TextBox_password1.Text.Trim()))
            {
                Notifier.ShowMessage(StringTable.RegistertPasswordNull);
                TextBox_password1.ScrollToEnd();
                ControlExtensions.FocusEnd(TextBox_password1);
            }
            else if (string.IsNullOrEmpty(TextBox_password2.Text.Trim()))
            {
                Notifier.ShowMessage(StringTable.RegistertPasswordAgainNull);
                TextBox_password2.ScrollToEnd();
                ControlExtensions.FocusEnd(TextBox_password2);
            }
            else if (TextBox_password1.Text.Trim() != TextBox_password2.Text.Trim())
            {
                // The comparison uses trimmed text, so "abc " and "abc" count as equal.
                Notifier.ShowMessage(StringTable.PasswordInconsistent);
                TextBox_password1.ScrollToEnd();
                ControlExtensions.FocusEnd(TextBox_password1);
            }
            else if (!UiResources.IsMatchingPattern(TextBox_birthday.Text.Trim()) && !string.IsNullOrEmpty(TextBox_birthday.Text.Trim()))
            {
                // The birthday is optional: an empty box passes, and only non-empty text must
                // satisfy UiResources.IsMatchingPattern.
                Notifier.ShowMessage(StringTable.BirthdayFormatError);
                TextBox_birthday.ScrollToEnd();
                ControlExtensions.FocusEnd(TextBox_birthday);
            }
            else
            {
                try
                {
                    // The finally block restores the arrow cursor on every path, including the
                    // early returns in the switch and a thrown exception.
                    this.Cursor = Cursors.Wait;
                    string userName = TextBox_userName.Text.Trim();
                    string nickName = TextBox_NickName.Text.Trim();
                    // Only the output of SecurityHelper.MD5String2 applied to the trimmed password
                    // goes into the contract, never the typed text itself.
                    string password = SecurityHelper.MD5String2(TextBox_password1.Text.Trim());
                    string birthday = TextBox_birthday.Text.Trim();
                    // The new account gets the OrgID of the logged-in user's own entry in the talk
                    // directory.
                    RegisterUserContract contract = new RegisterUserContract(userName, nickName, AppServices.GetChatContext().GetTalkDirectory().GetSelf().OrgID, password, birthday);
                    // Sends the serialized contract under custom message type 21 and waits on the
                    // UI thread for the reply bytes.
                    byte[] bytes = AppServices.GetRapidPassiveEngine().CustomizeOutter.Query(21, CompactPropertySerializer.Default.Serialize<RegisterUserContract>(contract));
                    // The first four reply bytes are read as an Int32 in machine byte order; a
                    // reply shorter than four bytes throws and lands in the catch below.
                    TalkBase.RegisterResult result = (TalkBase.RegisterResult)BitConverter.ToInt32(bytes, 0);
                    switch (result)
                    {
                        // A PhoneExisted reply moves focus to the birthday box and keeps the
                        // window open.
                        case TalkBase.RegisterResult.PhoneExisted:
                            Notifier.ShowMessage(StringTable.PhoneExisted);
                            TextBox_birthday.ScrollToEnd();
                            ControlExtensions.FocusEnd(TextBox_birthday);
                            return;
                        case TalkBase.RegisterResult.Existed:
                            Notifier.ShowMessage(StringTable.RegisterUserExisted);
                            TextBox_userName.ScrollToEnd();
                            ControlExtensions.FocusEnd(TextBox_userName);
                            return;
                        case TalkBase.RegisterResult.Error:
                            Notifier.ShowMessage(StringTable.RegisterError);
                            return;
                        // Every result not listed above, including success, shows the success
                        // message and closes the window.
                        default:
                            Notifier.ShowMessage(StringTable.RegisterSucceed);
                            this.Close();
                            break;
                    }
                }
                catch (Exception ee)
                {
                    // The exception is logged, and its message is appended to the failure notice
                    // shown to the user.
                    AvatarCache.GetLogger().Log(ee, StringTable.RegisterException, ErrorLevel.Standard);
                    Notifier.ShowMessage(StringTable.RegisterFailed + ee.Message);
                }
                finally
                {
                    this.Cursor = Cursors.Arrow;
                }
            }
        }

        //注册取消按钮
        public void Cancel_Click()
        {
            this.Close();
        }
        
        //拖动
        void Form1_MouseDown(CpfObject sender, Object  e)
        {
            // Wired to MouseDown on the blue title panel, so pressing anywhere on that bar starts
            // a window drag.
            DragMove();
        }
    }
}
