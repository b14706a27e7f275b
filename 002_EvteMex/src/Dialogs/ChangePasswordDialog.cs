/*
 * Builds a draggable change-password window with boxes for the old password, the new one and its
 * repeat, and checks them when OK is pressed. Controls are created in code, then found again by
 * Name through FindPresenterByName and stored in the fields. A TextInput filter blocks some
 * characters while typing. CheckPassword runs its checks in order and only then calls the
 * session's ChangePassword.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;

using System.Text.RegularExpressions;
using ESBasic;
using EvteMex;
using Controls;
using BaseWindows;
using Assets;
using Imaging;
using Utilities;
using Dialogs3;
using Client2;

namespace Dialogs
{
    class ChangePasswordDialog : FocusingWindow
    {

        /// <summary>
        /// Set in InitializeComponent only outside DesignMode; the three boxes hold the old
        /// password, the new password and its repeat, in that order.
        /// </summary>
        PlaceholderTextBox tb_Password;
        PlaceholderTextBox tb_RetypePassword;
        PlaceholderTextBox tb_RetypeTwoPassword;
        /// <summary>
        /// Found as a Picture named closeWindow; the close Button has the same name, so the type
        /// argument is what picks the icon.
        /// </summary>
        Picture pic_Top;
        static readonly Color TopBackFill = Color.FromRgb(58, 156, 210);

        protected override void InitializeComponent()
        {
            CommandContext = this;

            Title = "修改密码";
            Width = 321;
            Height = 220;

            Background = Color.Transparent;

            var c0 = Children;
            Panel mainPanel = new Panel(); //最外层的panel，设置为可拖动

            float k = 1;
            mainPanel.BorderThickness = new Thickness(k);
            mainPanel.BorderType = BorderType.BorderThickness;
            mainPanel.BorderFill = Color.FromRgb(212, 212, 212);
            mainPanel.ClipToBounds = true;
            mainPanel.Background = Color.FromRgb(212, 212, 212);

            mainPanel.Size = SizeField.Fill;

            var c1 = mainPanel.Children;
            Panel topPanel = new Panel()
            {
                Height = 30,
                Width = BoxUserControl.WIDTH,
                Background = TopBackFill,
                MarginTop = 0,
            };
            #region 标题
            topPanel.Children.Add<TextBlock>(new TextBlock()
            {
                Text = "修改密码",
                MarginLeft = 6,
                Foreground = Color.White
            });
            #endregion
            #region 关闭按钮

            var c2 = topPanel.Children;
            Button closeButton = new Button
            {
                MarginTop = 0,
                Name = "closeWindow",
                PresenterFor = this,
                MarginRight = 0,
                Classes = "btnWhite",
                Width = 28,
                Height = 28,
                ToolTip = "关闭",
            };
            closeButton.Commands.Add ("ButtonEnter", nameof(TopButtonEnter));
            closeButton.Commands.Add ("ButtonLeave", nameof(TopButtonLeave));
            closeButton.Commands.Add("Click", buttonExitClick);

            closeButton.Content = new Picture()
            {
                Name = "closeWindow",
                PresenterFor = this,
                Width = 20,
                Height = 20,
                Source = "Resources/icons/onbutton.png"
            };
            c2.Add<Button>(closeButton);
            topPanel.Commands.Add ("MouseDown", topPanelMouseDown);
            c1.Add<Panel>(topPanel);
            #endregion
            #region 绘制输入框
            Panel clickPanel = new Panel()
            {
                Width = BoxUserControl.WIDTH,
                Height = 190,
                MarginBottom = 0,
                Background = Color.FromRgb(212, 212, 212)
            };
            
            clickPanel.Children.Add<TextBlock>(new TextBlock()
            {
                MarginLeft = 22.0f,
                MarginTop = 28.0f,
                Text = "原密码 "
            });

            var c20 = clickPanel.Children;
            PlaceholderTextBox textBoxPassword = new PlaceholderTextBox
            {
                TopOffset = 3,
                PasswordChar = '*',
                Name = "tb_Password",
                PresenterFor = this,
                MarginLeft = 78.0f,
                MarginTop = 24.0f,
                Width = 206.0f,
                Height = 26.0f,
                BorderThickness = new Thickness(1.0f),
                BorderType = BorderType.BorderThickness,
                MaxLength = 20,
                Placeholder = "请输入原密码",
                WordWarp = false,
                VScrollBarVisibility = ScrollBarVisibility.Hidden,
                HScrollBarVisibility = ScrollBarVisibility.Hidden,
                BorderFill = Color.White,
                Background = Color.FromRgb(212, 212, 212)
            };
            c20.Add<PlaceholderTextBox>(textBoxPassword);

            clickPanel.Children.Add<TextBlock>(new TextBlock()
            {
                MarginLeft = 22.0f,
                MarginTop = 72.0f,
                Text = "新密码 "
            });

            var c21 = clickPanel.Children;
            PlaceholderTextBox textBoxRetypePassword = new PlaceholderTextBox
            {
                TopOffset = 3,
                AcceptsReturn = false,
                PasswordChar = '*',
                Name = "tb_RetypePassword",
                Placeholder = "请输入新密码",
                PresenterFor = this,
                MarginTop = 68.0f,
                BorderFill = Color.White
            };
            float k4 = 1;
            textBoxRetypePassword.BorderThickness = new Thickness(k4);
            textBoxRetypePassword.BorderType = BorderType.BorderThickness;
            textBoxRetypePassword.Width = 206.0f;
            textBoxRetypePassword.Height = 26.0f;
            textBoxRetypePassword.MaxLength = 20;
            textBoxRetypePassword.Background = Color.FromRgb(212, 212, 212);
            textBoxRetypePassword.MarginLeft = 78.0f;
            textBoxRetypePassword.HScrollBarVisibility = ScrollBarVisibility.Hidden;
            textBoxRetypePassword.VScrollBarVisibility = ScrollBarVisibility.Hidden;
            textBoxRetypePassword.WordWarp = false;
            c21.Add<PlaceholderTextBox>(textBoxRetypePassword);

            clickPanel.Children.Add<TextBlock>(new TextBlock()
            {
                MarginLeft = 11.0f,
                MarginTop = 116.0f,
                Text = "再次输入 "
            });

            var c22 = clickPanel.Children;
            PlaceholderTextBox textBoxRetypeTwoPassword = new PlaceholderTextBox
            {
                TopOffset = 3,
                Placeholder = "请再次输入",
                PasswordChar = '*',
                AcceptsReturn = false,
                Name = "tb_RetypeTwoPassword",
                PresenterFor = this,
                MarginTop = 112.0f,
                BorderFill = Color.White
            };
            float k5 = 1;
            textBoxRetypeTwoPassword.BorderThickness = new Thickness(k5);
            textBoxRetypeTwoPassword.BorderType = BorderType.BorderThickness;
            textBoxRetypeTwoPassword.Width = 206.0f;
            textBoxRetypeTwoPassword.Height = 26.0f;
            textBoxRetypeTwoPassword.MaxLength = 20;
            textBoxRetypeTwoPassword.Background = Color.FromRgb(212, 212, 212);
            textBoxRetypeTwoPassword.MarginLeft = 78.0f;
            textBoxRetypeTwoPassword.HScrollBarVisibility = ScrollBarVisibility.Hidden;
            textBoxRetypeTwoPassword.VScrollBarVisibility = ScrollBarVisibility.Hidden;
            textBoxRetypeTwoPassword.WordWarp = false;
            c22.Add<PlaceholderTextBox>(textBoxRetypeTwoPassword);

            var c23 = clickPanel.Children;
            Button buttonCancel = new Button
            {
                Classes = "btnWhite",
                MarginLeft = 154.0f,
                MarginBottom = 8.0f,
                Width = 64.0f,
                Height = 26.0f,
                Content = "取消",
                Background = Color.FromRgb(212, 212, 212)
            };
            buttonCancel.Commands.Add("Click", buttonCancelClick);
            c23.Add<Button>(buttonCancel);

            var c24 = clickPanel.Children;
            Button buttonOk = new Button
            {
                Classes = "btnWhite",
                MarginLeft = 232.0f,
                MarginBottom = 8.0f,
                Width = 64.0f,
                Height = 26.0f,
                Content = "确定",
                Background = Color.FromRgb(212, 212, 212)
             };
            buttonOk.Commands.Add("Click", buttonOkClick);
            c24.Add<Button>(buttonOk);
            

            
            c1.Add<Panel>(clickPanel);
            #endregion
            c0.Add(mainPanel);

            this.LoadStyleFile(string.Format("res://EvteMex.Flat.Linux.Views/{0}.css","LoginUpdatePasswordWindow" ), false);

            if (!DesignMode)
            {
                tb_Password = FindPresenterByName<PlaceholderTextBox>("tb_Password");
                pic_Top = FindPresenterByName<Picture>("closeWindow");
                tb_RetypePassword = FindPresenterByName<PlaceholderTextBox>("tb_RetypePassword");
                tb_RetypeTwoPassword = FindPresenterByName<PlaceholderTextBox>("tb_RetypeTwoPassword");
                this.Icon = AvatarCache.GetStatusIconSheet();
                
                tb_Password.TextInput += mytextinput;
                tb_RetypePassword.TextInput += mytextinput;
                tb_RetypeTwoPassword.TextInput += mytextinput;
            }
        }

        /// <summary>
        /// Bound by name to the close button's ButtonEnter command; swaps in the pressed icon,
        /// which TopButtonLeave puts back.
        /// </summary>
        public void TopButtonEnter()
        {
            pic_Top.Source = "Resources/icons/onbuttondown.png";
        }

        public void TopButtonLeave()
        {
            pic_Top.Source = "Resources/icons/onbutton.png";
        }

        /// <summary>
        /// Used by the close and Cancel buttons; it sets DialogResult to false, while a finished
        /// change closes without setting it.
        /// </summary>
        private void close()
        {
            DialogResult = false;
            Close();
        }

        private void mytextinput(object sender, CPF.Input.TextInputEventArgs e)
        {
            //使用正则表达式来判断是否输入非法字符
            string pattern = "[\"'><;%]+";
            // Matches if the typed text holds any quote, angle bracket, semicolon or percent sign
            // anywhere, so an input chunk of several characters with one of them is dropped whole.
            if (Regex.Match(e.Text, pattern).Success)
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// 判断密码
        /// </summary>
        private void CheckPassword()
        {
            //密码为空验证  
            if (string.IsNullOrEmpty(tb_Password.Text.Trim()))
            {
                Notifier.ShowMessage("请输入密码");
                ControlExtensions.FocusEnd(tb_Password);
            }
            else
            {
                if (string.IsNullOrEmpty(tb_RetypePassword.Text.Trim()))
                {
                    Notifier.ShowMessage("请再次输入密码");
                    ControlExtensions.FocusEnd(tb_RetypePassword);
                }
                else
                {
                    // Trimmed before checking, so surrounding spaces never count toward the 6 to
                    // 20 length.
                    string password = tb_RetypePassword.Text.Trim();
                    //密码长度至少为6位
                    if (password.Length < 6)
                    {
                        Notifier.ShowMessage("密码长度至少为6位");
                        tb_RetypePassword.ScrollToEnd();
                        ControlExtensions.FocusEnd(tb_RetypePassword);
                    }
                    //密码长度最多为20位
                    else if (password.Length > 20)
                    {
                        Notifier.ShowMessage("密码长度最多为20位");
                        ControlExtensions.FocusEnd(tb_RetypePassword);
                    }
                    else
                    {
                        // Allows only printable ASCII from ! to ~, so an inner space, a tab or any
                        // non-ASCII character fails; for example "abc 123" is rejected.
                        string regex = @"^[\x21-\x7E]*$";//范围是：    ! " # $ % & ' ( ) * + , - . / 0 - 9 : ; < = > ? @ A - Z [ \ ] ^ _ ` a - z { | } ~
                        //密码不安全
                        if (!Regex.IsMatch(password, regex))
                        {
                            Notifier.ShowMessage("密码不安全");
                            ControlExtensions.FocusEnd(tb_RetypePassword);
                        }
                        else if (password != tb_RetypeTwoPassword.Text.Trim())
                        {
                            UiResources.ShowMessage("密码两次输入不一致", LanguageResources.loadUIString(RI.ID9));
                            ControlExtensions.FocusEnd(tb_RetypeTwoPassword);
                        }
                        else
                        {
                            // The results of MD5String2, not the typed text, are passed to the
                            // session's ChangePassword.
                            string oldPassword = ESBasic.Security.SecurityHelper.MD5String2(tb_Password.Text.Trim());
                            string pd = ESBasic.Security.SecurityHelper.MD5String2(password);
                            var oldUser = AppServices.GetChatContext().GetTalkDirectory().GetSelf();
                            TalkBase.ChangePasswordResult result = AppServices.GetChatContext().Session().ChangePassword(oldPassword, pd);
                            if (result == TalkBase.ChangePasswordResult.Succeed)
                            {
                                UiResources.ShowMessage("修改密码成功", LanguageResources.loadUIString(RI.ID9));
                            }
                            else
                            {
                                UiResources.ShowMessage("修改密码失败:"+ESBasic.EnumDescription.GetFieldText(result), LanguageResources.loadUIString(RI.ID9));
                            }
                            // Runs after either outcome, so the dialog also closes when the change
                            // fails.
                            this.Close();
                        }
                    }
                }

            }
        }
        private void buttonExitClick(CPF.CpfObject e, object g)
        {
            close();
        }

        private void topPanelMouseDown(CPF.CpfObject e, object g) => DragMove();

        //取消按钮操作方法
        private void buttonCancelClick(CPF.CpfObject e, object g)
        {
            close();
        }

        //确定按钮操作方法
        private void buttonOkClick(CPF.CpfObject e, object g)
        {
            CheckPassword();
        }
    }
}
