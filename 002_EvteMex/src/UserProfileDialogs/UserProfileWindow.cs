/*
 * Builds an in-code window for editing a member's profile (name, signature, password, bound phone,
 * position) and sends the changes to the account service. The constructor wraps the passed user in
 * a member item. InitializeComponent then lays out the controls and, outside design mode, looks
 * them up by name into fields. OnInitialized fills the avatar and hides the organization-only
 * controls. Buttons are bound to private methods by command-name strings, and Confirm_Click
 * validates the input, hashes any new password, submits the update, writes the phone back locally
 * and refreshes the main window's lists.
 */
namespace UserProfileDialogs
{
    using CPF;
    using CPF.Controls;
    using Controls;
    using Resources;
   using System.Text.RegularExpressions;
   using System;
   using System.Collections.Generic;
   using TalkBase;
   using EvteMex;
   using System.Runtime.CompilerServices;

    internal class UserProfileWindow : Window
    {

        /// <summary>
        /// Built once in the constructor; its ID, Name, Signature, Phone and Position seed the text
        /// boxes, and its ID and OrgID key the update request.
        /// </summary>
        private Contacts.MemberItem user;

        private Picture closeIcon;

        private PlaceholderTextBox idTextBox;

        private PlaceholderTextBox nameTextBox;

        private PlaceholderTextBox signatureTextBox;

        private PlaceholderTextBox passwordTextBox;

        private PlaceholderTextBox repeatPasswordTextBox;

        private PlaceholderTextBox secondaryPhoneTextBox;

        private PlaceholderTextBox phoneTextBox;

        private PlaceholderTextBox positionTextBox;

        private TextBlock phoneHint;

        private int headImageIndex;

        private Picture headPicture;

        private string organizationName;

        private bool headImageChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal UserProfileWindow(CydebexUser user, object state)
        {
            this.headImageIndex = 0;
            this.organizationName = "≖ 示例机构";

            // 标记是否有过头像修改
            this.headImageChanged = false;

            this.user = new Contacts.MemberItem(user);
        }

        /// <summary>
        /// Controls are found again later only by their Name strings, and button commands such as
        /// "Confirm_Click" resolve to methods by name, so renaming either side silently breaks the
        /// link.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            this.Title = "个人信息设置";
            this.Width = 598;
            this.Height = 510;
            this.CommandContext = this;
            this.BorderFill = CPF.Drawing.Color.FromRgb(218, 218, 218);

            float left = 1f;
            float top = 1f;
            float right = 1f;
            float bottom = 1f;
            this.BorderThickness = new Thickness(ref left, ref top, ref right, ref bottom);

            this.BorderType = CPF.Controls.BorderType.BorderThickness;
            var windowChildren = this.Children;

            var rootPanel = new Panel()
            {
                Size = CPF.SizeField.Fill
            };
            rootPanel.ClipToBounds = true;

            rootPanel.Background = CPF.Drawing.Color.White;
            var rootChildren = rootPanel.Children;

            var titleBar = new Panel()
            {
                Height = 30,  // 高度和标题高度一致
                Width = 598,
                MarginTop = 0,

                Background = StringDecryptor.GetStringAt(3166)
            };

            titleBar.Children.Add(new TextBlock()
            {
                Text = "个人信息设置",
                MarginLeft = 6,
                Foreground = CPF.Drawing.Color.White,

            }
            );
            var titleChildren = titleBar.Children;

            var closeButton = new Button();
            closeButton.MarginTop = 0;
            closeButton.Name = @"close_pic";
            closeButton.PresenterFor = this;
            closeButton.MarginRight = 0;
            closeButton.Classes = @"close_button";
            closeButton.Height = 28;
            closeButton.Width = 28;
            closeButton.ToolTip = StringDecryptor.GetStringAt(3224);
            closeButton.IsAntiAlias = true;
            closeButton.Commands.Add("Click", @"TopButtonClick");
            closeButton.Commands.Add("MouseEnter", @"TopButtonEnter");
            closeButton.Commands.Add(StringDecryptor.GetStringAt(3344), @"TopButtonLeave");

            closeButton.Content = new CPF.Controls.Picture()
            {
                Name = @"Picture2",
                PresenterFor = this,
                Width = 20,
                Height = 20,
                Source = "image://tp_close_normal",
            };
            titleChildren.Add(closeButton);

            titleBar.Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CPF.CpfObject, object>(this.TitleBar_DragMove));
            titleBar.Attacheds.Add(Grid.ColumnIndex, 0);
            titleBar.Attacheds.Add(Grid.ColumnSpan, 2);
            titleBar.Attacheds.Add(Grid.RowIndex, 0);
            rootChildren.Add(titleBar);

            var bodyHostChildren = rootPanel.Children;

            var bodyPanel = new Panel()
            {
                Height = 480,
                Width = 598 - 2,
                MarginTop = 30
            };

            var bodyChildren = bodyPanel.Children;

            var editButton = new Button();
            editButton.Classes = StringDecryptor.GetStringAt(47222);
            editButton.Name = @"button_1";
            editButton.PresenterFor = this;
            editButton.Margin = "0,56,0,56";
            editButton.Width = 84;
            editButton.Height = 40;
            editButton.Content = "资料修改";
            editButton.Visibility = Visibility.Collapsed;
            editButton.IsEnabled = false;
            editButton.BorderThickness = "0,0,0,2";
            editButton.BorderType = CPF.Controls.BorderType.BorderThickness;
            bodyChildren.Add(editButton);

            var formHostChildren = bodyPanel.Children;

            var formGrid = new Grid()
            {
                MarginLeft = 0,
                Height = 420 - 25,
                Width = 598 - 2,
                MarginBottom = 56,
                Background = CPF.Drawing.Color.White,
                // 加个外边框
                BorderThickness = "1,1,1,1",
                BorderFill = CPF.Drawing.Color.FromRgb(229, 229, 229),
                BorderType = CPF.Controls.BorderType.BorderThickness
            };

            formGrid.Children.Add(new Picture()
            {
                Name = @"picture1",
                PresenterFor = this,
                Margin = "0,15,0,16",
                Width = 86,
                Height = 86,
                Cursor = Cursors.Hand,
                Stretch = Stretch.Uniform,
            });

            formGrid.Children.Add(new TextBlock()
            {
                Text = "登录账号(不可修改):",
                Foreground = StringDecryptor.GetStringAt(23424),
                FontSize = 14.0f,
                MarginTop = 24,
                MarginLeft = 163,
            });

            formGrid.Children.Add(new PlaceholderTextBox()
            {
                // 不可编辑
                AcceptsReturn = false,
                IsReadOnly = true,

                TopOffset = 8,
                Name = @"edt_uni_id",
                Text = this.user.ID,
                PresenterFor = this,
                Classes = @"TextBox",
                FontFamily = StringDecryptor.GetStringAt(1692),
                FontStyle = CPF.Drawing.FontStyles.Regular,
                Width = 180,
                Height = 25,
                MarginTop = 16,
                MarginLeft = 220,
                BorderThickness = "1,1,1,1",
                BorderType = CPF.Controls.BorderType.BorderThickness,
            });

            formGrid.Children.Add(new TextBlock()
            {
                Text = "用户姓名:",
                Foreground = StringDecryptor.GetStringAt(23424),
                FontSize = 14.0f,
                MarginTop = 76,
                MarginLeft = 163,
            });

            formGrid.Children.Add(new PlaceholderTextBox()
            {
                AcceptsReturn = false,
                TopOffset = 8,
                Name = @"edt_uni_name",
                PresenterFor = this,
                Text = this.user.Name,
                Classes = @"TextBox",
                FontFamily = StringDecryptor.GetStringAt(1692),
                FontStyle = CPF.Drawing.FontStyles.Regular,
                Width = 180,
                Height = 25,
                MarginTop = 68,
                MarginLeft = 220,
                BorderThickness = "1,1,1,1",
                MaxLength = 10,
                BorderType = CPF.Controls.BorderType.BorderThickness,
            });

            formGrid.Children.Add(new TextBlock()
            {
                Text = "用户签名:",
                Foreground = StringDecryptor.GetStringAt(23424),
                FontSize = 14.0f,
                MarginTop = 129,
                MarginLeft = 163
            });

            formGrid.Children.Add(new PlaceholderTextBox()
            {
                AcceptsReturn = false,
                TopOffset = 8,
                Name = @"edt_uni_signature",
                PresenterFor = this,
                Text = this.user.Signature,
                Classes = @"TextBox",
                FontFamily = StringDecryptor.GetStringAt(1692),
                FontStyle = CPF.Drawing.FontStyles.Regular,
                Width = 180,
                Height = 25,
                MarginTop = 120,
                MarginLeft = 220,
                BorderThickness = "1,1,1,1",
                BorderType = CPF.Controls.BorderType.BorderThickness,
            });

            formGrid.Children.Add(new TextBlock()
            {
                Text = "修改密码:",
                Foreground = StringDecryptor.GetStringAt(23424),
                FontSize = 14.0f,
                MarginTop = 181,
                MarginLeft = 163
            });

            var passwordBox = new PlaceholderTextBox()
            {
                AcceptsReturn = false,
                TopOffset = 8,
                Name = @"P16",
                PresenterFor = this,
                PasswordChar = '*',
                MaxLength = 12,
                Classes = @"TextBox",
                PlaceholderTop = 8,
                FontFamily = StringDecryptor.GetStringAt(1692),
                Width = 180,
                Height = 25,
                MarginTop = 172,
                MarginLeft = 220,
                BorderThickness = "1,1,1,1",
                BorderType = CPF.Controls.BorderType.BorderThickness,
            };
            passwordBox.Commands.Add("TextInput", new Action<CPF.CpfObject, object>(this.PasswordTextBox_TextInput));
            formGrid.Children.Add(passwordBox);

            formGrid.Children.Add(new TextBlock()
            {
                Text = "重复密码:",
                Foreground = StringDecryptor.GetStringAt(23424),
                FontSize = 14.0f,
                MarginTop = 232,
                MarginLeft = 136
            });

            var repeatPasswordBox = new PlaceholderTextBox()
            {
                AcceptsReturn = false,
                TopOffset = 8,
                Name = @"P16S",
                PresenterFor = this,
                PasswordChar = '*',
                MaxLength = 12,
                PlaceholderTop = 8,
                Classes = @"TextBox",
                FontFamily = StringDecryptor.GetStringAt(1692),
                FontStyle = CPF.Drawing.FontStyles.Regular,
                Width = 180,
                Height = 25,
                MarginTop = 224,
                MarginLeft = 220,
                BorderThickness = "1,1,1,1",
                BorderType = CPF.Controls.BorderType.BorderThickness,
            };
            repeatPasswordBox.Commands.Add("TextInput", new Action<CPF.CpfObject, object>(this.RepeatPasswordTextBox_TextInput));
            formGrid.Children.Add(repeatPasswordBox);

            formGrid.Children.Add(new TextBlock()
            {
                Text = "绑定手机:",
                Foreground = StringDecryptor.GetStringAt(23424),
                FontSize = 14.0f,
                MarginTop = 283,
                MarginLeft = 163
            });

            var phoneBox = new PlaceholderTextBox()
            {
                Name = @"P17",
                PresenterFor = this,
                AcceptsReturn = false,
                TopOffset = 8,
                MaxLength = 15,
                Text = this.user.Phone,
                Classes = @"TextBox",
                FontFamily = StringDecryptor.GetStringAt(1692),
                FontStyle = CPF.Drawing.FontStyles.Regular,
                Width = 180,
                Height = 25,
                MarginTop = 276,
                MarginLeft = 220,
                BorderThickness = "1,1,1,1",
                BorderType = CPF.Controls.BorderType.BorderThickness,
            };

            phoneBox.Commands.Add("TextInput", new Action<CPF.CpfObject, object>(this.PhoneTextBox_TextInput));
            formGrid.Children.Add(phoneBox);

            formGrid.Children.Add(new CPF.Controls.TextBlock()
            {
                Name = @"P17_S",
                PresenterFor = this,
                Text = @"* (不是手机号码的无法登录)",
                Foreground = StringDecryptor.GetStringAt(23424),
                FontSize = 14.0f,
                MarginTop = 335,
                MarginLeft = 163
            });

            formGrid.Children.Add(new PlaceholderTextBox()
            {
                Name = @"edt_user_post",
                PresenterFor = this,
                AcceptsReturn = false,
                TopOffset = 8,
                MaxLength = 15,
                Text = this.user.Position,
                Classes = @"TextBox",
                FontFamily = StringDecryptor.GetStringAt(1692),
                FontStyle = CPF.Drawing.FontStyles.Regular,
                Width = 180,
                Height = 25,
                MarginTop = 328,
                MarginLeft = 220,
                BorderThickness = "1,1,1,1",
                BorderType = CPF.Controls.BorderType.BorderThickness,
            });

            formHostChildren.Add(formGrid);

            var buttonHostChildren = bodyPanel.Children;

            var buttonGrid = new Grid()
            {
                Height = 54,
                Width = 598 - 2,
                MarginBottom = 1,
            };

            var buttonChildren = buttonGrid.Children;

            var confirmButton = new Button();
            confirmButton.Classes = @"normal_button";
            confirmButton.MarginRight = 22;
            confirmButton.MarginBottom = 10;
            confirmButton.Width = 52;
            confirmButton.Height = 32;
            confirmButton.BorderFill = StringDecryptor.GetStringAt(4230);
            float confirmLeft = 1f;
            float confirmTop = 1f;
            float confirmRight = 1f;
            float confirmBottom = 1f;
            confirmButton.BorderThickness = new Thickness(ref confirmLeft, ref confirmTop, ref confirmRight, ref confirmBottom);
            confirmButton.BorderType = CPF.Controls.BorderType.BorderThickness;
            confirmButton.Content = @"确认";
            confirmButton.CornerRadius = "4,4,4,4";
            confirmButton.Background = StringDecryptor.GetStringAt(3522);
            confirmButton.Commands.Add("Click", @"Confirm_Click");
            buttonChildren.Add(confirmButton);

            var cancelButton = new Button();
            cancelButton.Classes = @"normal_button";
            cancelButton.MarginRight = 84;
            cancelButton.MarginBottom = 10;
            cancelButton.Width = 52;
            cancelButton.Height = 32;
            cancelButton.BorderFill = StringDecryptor.GetStringAt(4230);
            float cancelLeft = 1f;
            float cancelTop = 1f;
            float cancelRight = 1f;
            float cancelBottom = 1f;
            cancelButton.BorderThickness = new Thickness(ref cancelLeft, ref cancelTop, ref cancelRight, ref cancelBottom);
            cancelButton.BorderType = CPF.Controls.BorderType.BorderThickness;
            cancelButton.Content = @"取消";
            cancelButton.CornerRadius = "4,4,4,4";
            cancelButton.Background = StringDecryptor.GetStringAt(3522);
            cancelButton.Commands.Add("Click", @"Btn_close_Click");
            buttonChildren.Add(cancelButton);

            buttonHostChildren.Add(buttonGrid);

            bodyHostChildren.Add(bodyPanel);

            windowChildren.Add(rootPanel);

            this.LoadStyleFile(StringDecryptor.GetStringAt(5906), false);

            if (!this.DesignMode)
            {
                this.closeIcon = this.FindPresenterByName<CPF.Controls.Picture>(@"Picture2");
                this.idTextBox = this.FindPresenterByName<PlaceholderTextBox>(@"edt_uni_id");
                this.nameTextBox = this.FindPresenterByName<PlaceholderTextBox>(@"edt_uni_name");
                this.signatureTextBox = this.FindPresenterByName<PlaceholderTextBox>(@"edt_uni_signature");
                this.passwordTextBox = this.FindPresenterByName<PlaceholderTextBox>(@"P16");
                this.positionTextBox = this.FindPresenterByName<PlaceholderTextBox>(@"edt_user_post");
                this.phoneHint = this.FindPresenterByName<CPF.Controls.TextBlock>(@"P17_S");
                this.repeatPasswordTextBox = this.FindPresenterByName<PlaceholderTextBox>(@"P16S");
                this.secondaryPhoneTextBox = this.FindPresenterByName<PlaceholderTextBox>(@"P17");
                this.phoneTextBox = this.FindPresenterByName<PlaceholderTextBox>(@"P17");
                this.headPicture = this.FindPresenterByName<CPF.Controls.Picture>(@"picture1");

                // 设置程序图标
                this.Icon = Assets.AvatarCache.GetStatusIconSheet();
            }
        }

        /// <summary>
        /// Runs after InitializeComponent and depends on headPicture, phoneHint and positionTextBox
        /// having been resolved there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnInitialized()
        {
            #region  界面初始化

            base.OnInitialized();

            // 头像初始化
            var item = new Contacts.MemberItem(this.user);

            this.headPicture.Source = item.HeadImage;

            // When organizations are disabled, the phone hint and the position box are hidden, but
            // Confirm_Click still reads and sends the position box's text.
            if (!Configuration.AppConfiguration.Options.OrgEnabled)
            {
                this.phoneHint.Visibility = Visibility.Collapsed;
                this.positionTextBox.Visibility = Visibility.Collapsed;
            }
            #endregion
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Btn_close_Click()
        {
           this.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TopButtonEnter()
        {
            this.closeIcon.Source = "image://tp_close_hovered";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TopButtonLeave()
        {
            closeIcon.Source = "image://tp_close_normal";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FilterPasswordInput(object sender, CPF.Input.TextInputEventArgs args)
        {
            // The bracketed pattern is a character class holding a literal pipe, so any typed or
            // pasted chunk containing '|' is swallowed whole by marking it handled.
            string pattern = "[|]";

            if (Regex.Match(args.Text, pattern).Success)
            {
                args.Handled = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FilterPhoneInput(object sender, CPF.Input.TextInputEventArgs args)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("^(000|400|800)([0-9\\\\-]{7,10})$|(^(13[0-9]|14[0-9]|15[0-9]|18[0-9])\\\\d{8}$)|(0(([0-9]{2,3}-)))|([0-9]|-{7,8})$");

            if (!reg.IsMatch(args.Text))
            {
                args.Handled = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SwitchHeadImage()
        {
            // Pre-increment, then modulo, wraps the index: with four images, index 3 becomes 4 % 4
            // = 0, returning to the first image.
            this.headImageIndex = ++this.headImageIndex % Assets.AvatarCache.GetHeadImageArray().Length;
            this.headPicture.Source = Assets.AvatarCache.GetHeadImageArray()[headImageIndex];

            this.headImageChanged = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Confirm_Click()
        {
            #region 初始化检查
            // The checks run in order, and the first failure shows a message, moves focus to the
            // offending box and returns before anything is sent.
            if (!Client2.AppServices.GetChatContext().Connected)
            {
                Dialogs3.Notifier.ShowMessage("离线状态!");
                return;
            }

            if (string.IsNullOrEmpty(nameTextBox.Text))
            {
                Dialogs3.Notifier.ShowMessage("请录入姓名!");
                nameTextBox.ScrollToEnd();
                Imaging.ControlExtensions.FocusEnd(nameTextBox);
                return;
            }

            // Both values are trimmed before comparing, so two blank boxes pass; this is the case
            // where the password is left unchanged.
            if (passwordTextBox.Text.Trim() != repeatPasswordTextBox.Text.Trim())
            {
                Dialogs3.Notifier.ShowMessage("两次输入密码不一致!");
                passwordTextBox.ScrollToEnd();
                Imaging.ControlExtensions.FocusEnd(passwordTextBox);
                return;
            }

            //保存
            string Phone = phoneTextBox.Text;

            // An empty phone skips validation and is sent as an empty string.
            if (Phone.Length > 0)
            {
                if (!Utilities.UiResources.IsPhoneNumber(Phone))
                {
                    Dialogs3.Notifier.ShowMessage("绑定手机号码无效!");
                    phoneTextBox.ScrollToEnd();
                    Imaging.ControlExtensions.FocusEnd(phoneTextBox);
                    return;
                }
            }

            #endregion

            try
            {
                this.Cursor = Cursors.Wait;

                string name = nameTextBox.Text;

                string sigain = signatureTextBox.Text;

                string user_post = positionTextBox.Text.Trim();

                // Starts from the stored hash, so a blank password box resubmits the current
                // password; otherwise the MD5 of the trimmed new text replaces it.
                string oldPassword = this.user.PasswordMD5;
                if (!string.IsNullOrEmpty(passwordTextBox.Text.Trim()))
                {
                    oldPassword = ESBasic.Security.SecurityHelper.MD5String2(passwordTextBox.Text.Trim());
                }

                // 调用服务消息发送方法
                AccountServices.ApiClient.GetInstance().UpdateUserInfo(

                    this.user.ID,
                    nameTextBox.Text.Trim(),
                    signatureTextBox.Text.Trim(),

                    oldPassword,
                    this.user.OrgID,

                    Phone,
                    user_post);

                // 判断更改者是否自已或改变运行身份
                List<string> l = null;

                // 双击保存的是自已的信息
                if (this.user.ID == Client2.AppServices.GetRapidPassiveEngine().CurrentUserID)
                {
                    // Only the phone is copied onto the cached user object, whether it is the
                    // signed-in user's own entry or another user's directory entry.
                    CydebexUser u2 = Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf();

                    u2.Phone = Phone;
                }
                else
                {
                    CydebexUser u2 = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(this.user.ID);

                    u2.Phone = Phone;
                }

                Dialogs3.Notifier.ShowMessage("个人信息设置保存成功!");
                // The result is set and the refresh calls run only after the update call returns;
                // an exception from any refresh step still lands in the catch and shows the
                // failure message.
                this.DialogResult = true;
                l = new List<string>();
                l.Add(this.user.ID);
                // The single-ID list is shared by all three refresh calls that follow.
                Login.LoginWindow.mainWin.GetCurrentUserProfile().GetNavigationPresenter().ReplaceUsers(l); // 刷新没有加载的头像,存于list

                // 通知刷新头像
                Login.LoginWindow.mainWin.GetCurrentUserProfile().GetGuestPresenter().ReloadUsersByIds(l);

                // 刷新头像和显示名称
                Login.LoginWindow.mainWin.GetCurrentUserProfile().GetSettingsHost().ReplaceGroups(l, true);

                this.Close();
            }
            catch (Exception e)
            {
                Assets.AvatarCache.GetLogger().Log(e, "变更资料", ESBasic.Loggers.ErrorLevel.High);
                Dialogs3.Notifier.ShowMessage("操作失败: " + e.Message);
            }
            finally
            {
                // Restores the cursor after both success and failure inside the try; the
                // validation returns above happen before the wait cursor is set.
                this.Cursor = Cursors.Arrow;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TitleBar_DragMove(CPF.CpfObject sender, object args) => this.DragMove();
        /// <summary>
        /// The password boxes and the phone box register their "TextInput" commands to these
        /// wrappers, which cast the untyped args to TextInputEventArgs before filtering.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PasswordTextBox_TextInput(CPF.CpfObject sender, object args)
        {
            FilterPasswordInput(sender, (CPF.Input.TextInputEventArgs)args);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RepeatPasswordTextBox_TextInput(CPF.CpfObject sender, object args)
        {
            FilterPasswordInput(sender, (CPF.Input.TextInputEventArgs)args);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PhoneTextBox_TextInput(CPF.CpfObject sender, object args)
        {
            FilterPhoneInput(sender, (CPF.Input.TextInputEventArgs)args);
        }
    }
}
