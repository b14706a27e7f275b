/*
 * Drives the client program's account features on its UI thread against the test server, and
 * against a second logged-in peer where contacts must be told of a change. Helpers raise routed
 * events as a user's press would, take the newest window of a type, wait for message boxes,
 * restart the program under other credentials, and open windows from the main window's menu. A
 * change made through the windows is then checked where it lands: the peer's received message, the
 * server's store, and the program's own entry for the user. Registration and the password reset go
 * through their dialogs. The SMS codes they need are read from the test handlers' SmsCodes.
 */
using System;
using System.Linq;
using Client2;
using CPF;
using CPF.Controls;
using EvteMex.Flat.Linux;
using EvteMex.Flat.Linux.Views;
using TalkBase;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// The user's own account: personal data, head image, password, phone and settings from the
    /// main window's menu, and registration and the password reset.
    /// </summary>
    public class AccountTests : ProgramTest
    {
        /// <summary>A user's click, press or tap on the element: its handlers and the commands bound to the event's name.</summary>
        private static void Raise(UIElement element, string eventName)
        {
            // Mouse handlers read a button from their arguments, so MouseDown gets
            // MouseButtonEventArgs for the left button; any other event name gets plain
            // RoutedEventArgs built on the element.
            element.RaiseEvent(eventName == "MouseDown" ? new CPF.Input.MouseButtonEventArgs(CPF.Input.MouseButton.Left) : new RoutedEventArgs(element), eventName);
        }

        private static T Shown<T>() where T : Window
        {
            // Takes the last open window of the type, taken to be the one the action just opened;
            // if none is open, Last throws.
            return CPF.Platform.Application.Windows.OfType<T>().Last();
        }

        /// <summary>Waits for a message box with the text (others may be open too).</summary>
        private static void WaitForMessage(string text)
        {
            // The window list is read inside OnUi on the UI thread, and WaitFor repeats the check
            // until some message dialog's text block holds exactly the text.
            WaitFor(() =>
            {
                bool shown = false;
                ProgramHost.OnUi(() => shown = CPF.Platform.Application.Windows.OfType<MessageDialogs.MessageDialog>()
                    .Any(d => d.FindPresenterByName<TextBlock>(Resources.StringDecryptor.GetStringAt(20738))?.Text == text));
                return shown;
            });
        }

        /// <summary>Stops the program and logs in again from a new start.</summary>
        private void LogInAgain(string userID, string password, string contactID)
        {
            // The ID is read while the engine still holds it, so that the wait below can see this
            // user go offline on the server after the stop.
            string current = AppServices.GetRapidPassiveEngine().CurrentUserID;
            this.StopProgram();
            WaitFor(() => !this.server.IsOnline(current));
            // The stopped program's main window is dropped from the static field before the new
            // start.
            global::Login.LoginWindow.mainWin = null;
            LogIn(userID, password, contactID);
        }

        /// <summary>Opens the main window's menu (its handler, which a hidden event name binds) and clicks the item; hands back the window it opens.</summary>
        private static T OpenFromMenu<T>(MainWindow main, string header) where T : Window
        {
            // The handler is called directly with null sender and arguments to open the menu,
            // which its items need before one can be clicked.
            Call(main, "ToggleFlatMenu", null, null);
            // Single throws unless exactly one item has this header, so a renamed or doubled menu
            // item fails the test at this point.
            Raise(Field<ContextMenu>(main, "MessageContextMenu").Items.OfType<MenuItem>().Single(i => (string)i.Header == header), "Click");
            return Shown<T>();
        }

        /// <summary>
        /// A change of the user's own data is shown on the window's detail panels and its head
        /// picture, which it finds by hidden names: the window gets its tree's own.
        /// </summary>
        private static void HandOwnDataParts(MainWindow main)
        {
            main.LogoPicture = main.FindPresenterByName<Picture>("PART_PortraitPicture");
            main.ConversationListView = main.FindPresenterByName<ChatInfo.Views.ChatInfoPanel>("PART_InitRightPage");
            main.ReceivedNotices = main.FindPresenterByName<ChatInfo.Views.ChatInfoPanel>("PART_SearchRightGrid");
            main.SentNotices = main.FindPresenterByName<ChatInfo.Views.ChatInfoPanel>("PART_LoadingRightGrid");
        }

        private static Button ButtonIn(UIElement panel, string content)
        {
            // Content is compared to the given string with Equals, so only a button whose content
            // is that exact string matches; exactly one must match.
            return panel.Find<Button>().Single(b => content.Equals(b.Content));
        }

        [Fact]
        public void MyAccount_KeepsTheNewNameAndSignature_AndTellsTheContacts()
        {
            // The peer logs in as 10002 and records what the server sends it, so broadcasts about
            // 10001 can be awaited.
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ProgramHost.OnUi(() =>
                {
                    HandOwnDataParts(main);
                    SystemSetUP settings = OpenFromMenu<SystemSetUP>(main, "系统设置");
                    // The name box starts with the stored name, which shows that the settings
                    // window loaded the user's data before the edit.
                    Assert.Equal("Alice", settings.FindPresenterByName<global::Controls.PlaceholderTextBox>("userText").Text);
                    settings.FindPresenterByName<global::Controls.PlaceholderTextBox>("userText").Text = "Alicia";
                    settings.FindPresenterByName<global::Controls.PlaceholderTextBox>("signText").Text = "Back on Monday";
                    // Save is the exact-content button inside the AccountDetail panel; in the same
                    // UI call the window must already be closed.
                    Raise(ButtonIn(settings.FindPresenterByName<StackPanel>("AccountDetail"), "保存"), "Click");
                    Assert.True(settings.IsClosed);
                });
                // Waits for the UserBaseInfoChanged message about 10001. The store and the self
                // entry below then show that the server and the client both kept the new name.
                ChangeUserBaseInfoContract told = bob.WaitFor<ChangeUserBaseInfoContract>(this.Types.UserBaseInfoChanged, c => c.UserID == "10001");
                Assert.Equal("Alicia", told.Name);
                Assert.Equal("Back on Monday", told.Signature);
                Assert.Equal("Alicia", this.server.Store.GetUser("10001").Name);
                Assert.Equal("Alicia", AppServices.GetChatContext().GetTalkDirectory().GetSelf().Name);
            }
        }

        [Fact]
        public void HeadImage_TheNextOneChosen_IsKept_AndTheContactsAreTold()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                ProgramHost.OnUi(() =>
                {
                    // The account button's handler (a hidden event name binds it) stops at TogglePanels, whose
                    // footer grid a hidden name leaves null: the card is made and opened as the handler does.
                    EvteMex.Flat.Linux.Controls.Templates.UserInfoMenu card = new EvteMex.Flat.Linux.Controls.Templates.UserInfoMenu(new Contacts.MemberItem(AppServices.GetChatContext().GetTalkDirectory().GetSelf()));
                    card.IsOpen = true;
                    // MouseDown on the card's picture background opens the head image window,
                    // which is then taken as the newest of its type.
                    Raise(card.FindPresenterByName<Border>("imgBG"), "MouseDown");
                    HeadImageSelection.HeadImageWindow window = Shown<HeadImageSelection.HeadImageWindow>();
                    // The change button has no name to find it by, so its tooltip tells it apart;
                    // tapping it chooses the next image, index 1 by the checks below.
                    Raise(window.Find<Button>().Single(b => "更换头像".Equals(b.ToolTip)), "Tapped");
                    // Tapping the close button must close the window within the same UI call.
                    Raise(window.FindPresenterByName<Button>("closeBtn"), "Tapped");
                    Assert.True(window.IsClosed);
                });
                // The peer is told the new index, and the server's store and the program's own
                // entry carry the same index.
                ChangeHeadImageContract told = bob.WaitFor<ChangeHeadImageContract>(this.Types.UserHeadImageChanged, c => c.UserID == "10001");
                Assert.Equal(1, told.HeadImageIndex);
                Assert.Equal(1, this.server.Store.GetUser("10001").HeadImageIndex);
                Assert.Equal(1, AppServices.GetChatContext().GetTalkDirectory().GetSelf().HeadImageIndex);
            }
        }

        /// <summary>
        /// Opens the change-password dialog from the menu, fills in the old password, the new one
        /// and its repeat, and confirms. The outcome arrives later as a message box.
        /// </summary>
        private static void ChangePassword(MainWindow main, string oldPassword, string newPassword, string again)
        {
            ProgramHost.OnUi(() =>
            {
                Dialogs.ChangePasswordDialog dialog = OpenFromMenu<Dialogs.ChangePasswordDialog>(main, "修改密码");
                dialog.FindPresenterByName<global::Controls.PlaceholderTextBox>("tb_Password").Text = oldPassword;
                dialog.FindPresenterByName<global::Controls.PlaceholderTextBox>("tb_RetypePassword").Text = newPassword;
                dialog.FindPresenterByName<global::Controls.PlaceholderTextBox>("tb_RetypeTwoPassword").Text = again;
                Raise(ButtonIn(dialog, "确定"), "Click");
            });
        }

        [Fact]
        public void ChangePassword_TheNextLoginTakesTheNewOne()
        {
            ChangePassword(LogIn("10003", "carol123", "10001"), "carol123", "carol456", "carol456");
            WaitForMessage("修改密码成功");
            // Stops the program and logs in with the new password, which succeeds only if the
            // server stored it.
            this.LogInAgain("10003", "carol456", "10001");
        }

        [Fact]
        public void ChangePassword_TypedLettersAndDigitsGoIn_AndTheForbiddenCharactersAreRefused()
        {
            MainWindow main = LogIn("10003", "carol123", "10001");
            ProgramHost.OnUi(() =>
            {
                Dialogs.ChangePasswordDialog dialog = OpenFromMenu<Dialogs.ChangePasswordDialog>(main, "修改密码");
                global::Controls.PlaceholderTextBox box = dialog.FindPresenterByName<global::Controls.PlaceholderTextBox>("tb_RetypePassword");
                // Each character goes through OnTextInput as typed input: the quote and the
                // less-than sign are dropped and the letters and digits kept, so "carol'4<56"
                // leaves "carol456".
                foreach (char c in "carol'4<56") Call(box, "OnTextInput", new CPF.Input.TextInputEventArgs(c.ToString()));
                Assert.Equal("carol456", box.Text);
            });
        }

        [Fact]
        public void ChangePassword_WithAWrongOldPassword_IsRefused()
        {
            ChangePassword(LogIn("10003", "carol123", "10001"), "carol999", "carol456", "carol456");
            // The expected text is the failure prefix with the ChangePasswordResult value
            // appended, here OldPasswordWrong.
            WaitForMessage("修改密码失败:" + ChangePasswordResult.OldPasswordWrong);
            // CheckPassword is given the MD5String2 form of the original password; a match shows
            // that the refused change left the stored password alone.
            Assert.True(this.server.Store.CheckPassword(this.server.Store.GetUser("10003"), ESBasic.Security.SecurityHelper.MD5String2("carol123")));
        }

        [Fact]
        public void Phone_BoundWithTheCodeSentToIt_IsKept_AndTheContactsAreTold()
        {
            using (Peer bob = new Peer(this.server.Port, "10002", "bob123"))
            {
                MainWindow main = LogIn("10001", "alice123", "10003");
                SystemSetUP settings = null;
                PhoneBinding.ChangePhoneDialog dialog = null;
                ProgramHost.OnUi(() =>
                {
                    settings = OpenFromMenu<SystemSetUP>(main, "系统设置");
                    TextBlock phone = settings.FindPresenterByName<TextBlock>("phoneNumEditTb");
                    // Before anything is bound, the phone entry shows its unbound text; MouseDown
                    // on it opens the change-phone dialog.
                    Assert.Equal("未绑定手机号", phone.Text);
                    Raise(phone, "MouseDown");
                });
                ProgramHost.OnUi(() =>
                {
                    // Looked up in a second UI call, after the MouseDown handler has shown the
                    // dialog.
                    dialog = Shown<PhoneBinding.ChangePhoneDialog>();
                    Field<TextBox>(dialog, "phoneTextBox").Text = "13800138000";
                    // The code button asks for an SMS code, which the test handlers record under
                    // the phone number.
                    Field<SmsVerification.SmsCodeButton>(dialog, "smsCodeButton").PerformClick();
                });
                // Read off the UI thread from the handlers' dictionary, keyed by the number typed
                // in above.
                string code = this.talkHandlers.SmsCodes["13800138000"];
                ProgramHost.OnUi(() =>
                {
                    Field<TextBox>(dialog, "codeTextBox").Text = code;
                    // The OK button's command is bound to a hidden event name: its handler binds the phone.
                    Call(dialog, "OnOkClick", null, null);
                    Assert.True(dialog.IsClosed);
                    // Binding closes the dialog and updates the settings window's phone entry to
                    // the new number.
                    Assert.Equal("13800138000", settings.FindPresenterByName<TextBlock>("phoneNumEditTb").Text);
                });
                // The peer waits for the PhoneChangedContract about 10001; the store and the self
                // entry then show that both sides kept the number.
                PhoneChangedContract told = bob.WaitFor<PhoneChangedContract>(24, c => c.UserID == "10001");
                Assert.Equal("13800138000", told.NewPhone);
                Assert.Equal("13800138000", this.server.Store.GetUser("10001").Phone);
                Assert.Equal("13800138000", AppServices.GetChatContext().GetTalkDirectory().GetSelf().Phone);
            }
        }

        [Fact]
        public void Settings_ExitOnClose_IsSaved_AndClosingTheMainWindowThenOnlyHidesIt()
        {
            MainWindow main = LogIn("10001", "alice123", "10003");
            // Reads and parses the saved settings file on every call, so each check sees what the
            // last save wrote.
            Func<bool> savedExit = () => Newtonsoft.Json.JsonConvert.DeserializeObject<SystemSettings>(System.IO.File.ReadAllText(SystemSettings.SystemSettingsDir + "SystemSettings.json")).ExitWhenCloseMainForm;
            ProgramHost.OnUi(() =>
            {
                SystemSetUP settings = OpenFromMenu<SystemSetUP>(main, "系统设置");
                // MouseDown on the account entry switches to the page that holds the exit options,
                // which must then be visible.
                Raise(settings.FindPresenterByName<TextBlock>("myAccount"), "MouseDown");
                Grid page = settings.FindPresenterByName<Grid>("emailsetup");
                Assert.Equal(Visibility.Visible, page.Visibility);
                // Each of the two options of one group, chosen by a click and saved.
                settings.FindPresenterByName<RadioButton>("rbMenuStart").PerformClick();
                Raise(ButtonIn(page, "保存"), "Click");
                // With rbMenuStart chosen, ExitWhenCloseMainForm is saved as true; with rbStart
                // chosen below, it is saved as false.
                Assert.True(savedExit());
                settings.FindPresenterByName<RadioButton>("rbStart").PerformClick();
                Raise(ButtonIn(page, "保存"), "Click");
                Assert.False(savedExit());
            });
            ProgramHost.OnUi(() =>
            {
                // With exit-on-close saved as false, Close leaves the window open but hidden, and
                // the engine below stays connected.
                main.Close();
                Assert.False(main.IsClosed);
                Assert.Equal(Visibility.Hidden, main.Visibility);
            });
            Assert.True(AppServices.GetRapidPassiveEngine().Connected);
        }

        /// <summary>Fills the registration window that the user list's AddPerson_Click makes, and presses its OK button.</summary>
        private static Registration.RegisterWindow Register(string userID, string name, string password, string again)
        {
            Registration.RegisterWindow window = null;
            ProgramHost.OnUi(() =>
            {
                // Nothing in the program calls AddPerson_Click: the window is made and shown by it.
                Call(new UserManagement.UserListView(), "AddPerson_Click");
                window = Shown<Registration.RegisterWindow>();
                window.FindPresenterByName<global::Controls.PlaceholderTextBox>("TextBox_userName").Text = userID;
                window.FindPresenterByName<global::Controls.PlaceholderTextBox>("TextBox_NickName").Text = name;
                window.FindPresenterByName<global::Controls.PlaceholderTextBox>("TextBox_password1").Text = password;
                window.FindPresenterByName<global::Controls.PlaceholderTextBox>("TextBox_password2").Text = again;
                // This dialog's OK is pressed with MouseDown, where the other dialogs take Click.
                Raise(ButtonIn(window, "确定"), "MouseDown");
            });
            // Handed back so the caller can check, after the server's answer, whether the window
            // closed.
            return window;
        }

        [Fact]
        public void Register_TheNewUserCanLogIn()
        {
            LogIn("10001", "alice123", "10003");
            Registration.RegisterWindow window = Register("10009", "Frank", "frank123", "frank123");
            WaitForMessage("注册成功");
            Assert.True(window.IsClosed);
            // The server files the new user under organisation "01".
            Assert.Equal("01", this.server.Store.GetUser("10009").OrgID);
            // A fresh start under the new account must show its chosen name as the program's own
            // entry.
            this.LogInAgain("10009", "frank123", "10009");
            Assert.Equal("Frank", AppServices.GetChatContext().GetTalkDirectory().GetSelf().Name);
        }

        [Fact]
        public void Register_AnExistingUserID_IsRefused()
        {
            LogIn("10001", "alice123", "10003");
            Registration.RegisterWindow window = Register("10002", "Robert", "robert1", "robert1");
            WaitForMessage("该帐号已存在");
            // A refused registration leaves the window open, and the existing user's name is
            // unchanged.
            Assert.False(window.IsClosed);
            Assert.Equal("Bob", this.server.Store.GetUser("10002").Name);
        }

        [Fact]
        public void Register_MismatchedPasswords_AreRefusedBeforeAnythingIsSent()
        {
            LogIn("10001", "alice123", "10003");
            // Comparing the user count before and after shows that the mismatch is caught before
            // anything reaches the server's store.
            int users = this.server.Store.Users.Count;
            Register("10009", "Frank", "frank123", "frank124");
            WaitForMessage("两次输入的密码不一致");
            Assert.Equal(users, this.server.Store.Users.Count);
        }

        /// <summary>Opens the login window's password reset, has the SMS code sent to the phone and hands back the dialog.</summary>
        private static PasswordDialogs.PasswordResetDialog StartReset(global::Login.LoginWindow window, string phone)
        {
            PasswordDialogs.PasswordResetDialog dialog = null;
            ProgramHost.OnUi(() =>
            {
                // The forgotten-password link is the one text block with exactly this text, and
                // MouseDown on it opens the reset dialog.
                Raise(window.Find<TextBlock>().Single(t => t.Text == "忘记密码？"), "MouseDown");
                dialog = Shown<PasswordDialogs.PasswordResetDialog>();
                // The phone number goes into the account box, and the code button then asks for an
                // SMS code to that phone.
                Field<global::Controls.PlaceholderTextBox>(dialog, "accountTextBox").Text = phone;
                Field<SmsVerification.SmsCodeButton>(dialog, "smsCodeButton").PerformClick();
            });
            return dialog;
        }

        private static void SubmitReset(PasswordDialogs.PasswordResetDialog dialog, string code, string password)
        {
            ProgramHost.OnUi(() =>
            {
                Field<global::Controls.PlaceholderTextBox>(dialog, "codeTextBox").Text = code;
                Field<global::Controls.PlaceholderTextBox>(dialog, "passwordTextBox").Text = password;
                // This dialog's confirm button has English content, unlike the other dialogs'
                // buttons.
                Raise(ButtonIn(dialog, "Confirm"), "Click");
            });
        }

        [Fact]
        public void ForgottenPassword_ResetWithTheSmsCode_TheUserLogsInWithTheNewOne()
        {
            this.server.Store.GetUser("10004").Phone = "13900001111"; // Dave has bound this phone
            // Starts the program fresh and hands back its login window, without logging in.
            global::Login.LoginWindow window = ProgramHost.Start();
            PasswordDialogs.PasswordResetDialog dialog = StartReset(window, "13900001111");
            // Submits the code the handlers recorded for the phone, together with the new
            // password.
            SubmitReset(dialog, this.talkHandlers.SmsCodes["13900001111"], "dave456");
            ProgramHost.OnUi(() => Assert.True(dialog.IsClosed));
            // The dialog hands back the account's user ID, which goes into the login window's ID box.
            WaitFor(() => ProgramHostText(window, "txb_ID") == "10004");
            // Types the user ID and the new password into the login window; the main window can
            // only appear if the reset reached the server.
            Login(window, "10004", "dave456");
            WaitForMainWindow("10002");
        }

        [Fact]
        public void ForgottenPassword_WithAWrongCode_IsRefused_AndThePasswordStays()
        {
            this.server.Store.GetUser("10004").Phone = "13900001111";
            PasswordDialogs.PasswordResetDialog dialog = StartReset(ProgramHost.Start(), "13900001111");
            SubmitReset(dialog, "000000", "dave456"); // the server's codes start at 100000
            // Waits for the refusal message box, whose text comes from the string resources.
            WaitForMessage(Resources.StringDecryptor.GetStringAt(22558));
            ProgramHost.OnUi(() => Assert.False(dialog.IsClosed));
            // The original password still matches, so the wrong code changed nothing on the
            // server.
            Assert.True(this.server.Store.CheckPassword(this.server.Store.GetUser("10004"), ESBasic.Security.SecurityHelper.MD5String2("dave123")));
        }

        /// <summary>
        /// Reads the box's text on the UI thread and hands it back to the calling thread, so that
        /// WaitFor can poll it.
        /// </summary>
        private static string ProgramHostText(Window window, string name)
        {
            string text = null;
            ProgramHost.OnUi(() => text = window.FindPresenterByName<global::Controls.PlaceholderTextBox>(name).Text);
            return text;
        }
    }
}
