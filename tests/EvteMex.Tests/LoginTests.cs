/*
 * Drives the program's real login window against an in-process chat server and checks the outcome
 * on both sides: the program's windows and chat core, and the server's record of who is online.
 * Each test starts the program with ProgramHost.Start and types credentials through Login. Because
 * logon and server pushes arrive asynchronously, results are polled with WaitFor or
 * WaitForMainWindow, and window state is read through ProgramHost.OnUi. The inherited server and
 * talkHandlers fields are shared by all tests, and the last test replaces both mid-test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ChatServer;
using Client2;
using CPF;
using CPF.Controls;
using ESBasic.Security;
using ESPlus.Rapid;
using EvteMex.Flat.Linux;
using TalkBase;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// Logging in through the program's own login window against the server stand-in.
    /// </summary>
    public class LoginTests : ProgramTest
    {
        [Fact]
        public void GoodPassword_OpensTheMainWindowForThatUser_AndTheServersPushesReachItsChatCore()
        {
            global::Login.LoginWindow window = ProgramHost.Start();
            Login(window, "10001", "alice123");

            WaitForMainWindow("10003");
            // The login window is only required to be no longer visible; it is not required to be
            // closed.
            ProgramHost.OnUi(() => Assert.NotEqual(Visibility.Visible, window.Visibility));
            Assert.Equal("Alice", AppServices.GetChatContext().GetTalkDirectory().GetSelf().Name);
            Assert.Equal(new[] { "G001" }, AppServices.GetChatContext().GetTalkDirectory().GetAllGroups().Select(g => g.ID));

            // A friend changes status: the server's push goes through the program's handler to its contacts.
            IRapidPassiveEngine bob = RapidEngineFactory.CreatePassiveEngine();
            // The second peer logs on with the MD5 form of its password, the same form the program
            // saves, and uses the port of the current server.
            bob.Initialize("10002", SecurityHelper.MD5String2("bob123"), "127.0.0.1", this.server.Port, null);
            // The new status travels as the four bytes of its int value.
            bob.CustomizeOutter.Send(this.talkHandlers.InfoTypes.ChangeStatus, BitConverter.GetBytes((int)UserStatus.Busy));
            // The push reaches the contacts asynchronously, so this polls until that user's status
            // changes rather than asserting once.
            WaitFor(() => AppServices.GetChatContext().GetTalkDirectory().GetUser("10002").UserStatus == UserStatus.Busy);
            bob.Close();
        }

        [Fact]
        public void WrongPassword_ShowsTheServersFailureText_AndOpensNothing()
        {
            global::Login.LoginWindow window = ProgramHost.Start();
            // This snapshot lets Except drop dialogs that were already open, so only windows
            // opened by this login attempt are searched.
            Window[] before = CPF.Platform.Application.Windows.ToArray();
            Login(window, "10002", "alice123");

            // Other message boxes may open too (errors the start logs); the server's text is in one of them.
            Window dialog = null;
            WaitFor(() =>
            {
                // Matching is by text rather than by dialog type, because other message dialogs
                // can appear at the same time.
                ProgramHost.OnUi(() => dialog = CPF.Platform.Application.Windows.OfType<MessageDialogs.MessageDialog>().Except(before)
                    .FirstOrDefault(d => d.FindPresenterByName<TextBlock>(Resources.StringDecryptor.GetStringAt(20738))?.Text == "Wrong user ID or password."));
                return dialog != null;
            });
            ProgramHost.OnUi(() =>
            {
                Assert.Equal(Visibility.Visible, window.Visibility);
                dialog.Close();
            });
            // The static mainWin stays null because no main window was ever created.
            Assert.Null(global::Login.LoginWindow.mainWin);
            Assert.False(this.server.IsOnline("10002"));
        }

        [Fact]
        public void EmptyID_IsRefusedBeforeAnythingIsSent()
        {
            global::Login.LoginWindow window = ProgramHost.Start();
            Login(window, "  ", "alice123");

            // These checks run at once with no wait, so a blank ID must be refused synchronously,
            // leaving the engine unconnected.
            ProgramHost.OnUi(() => Assert.Equal(Visibility.Visible, window.Visibility));
            Assert.False(AppServices.GetRapidPassiveEngine().Connected);
            Assert.Null(global::Login.LoginWindow.mainWin);
        }

        [Fact]
        public void RememberPasswordAndAutoLogin_AreSaved_AndTheNextStartLogsInByItself()
        {
            global::Login.LoginWindow window = ProgramHost.Start();
            ProgramHost.OnUi(() => window.FindPresenterByName<CheckBox>("cb_AutoLogin").IsChecked = true);
            Login(window, "10003", "carol123");
            WaitForMainWindow("10001");

            // The settings are read from disk, which proves they were written to the file and not
            // just kept in memory.
            SystemSettings saved = Newtonsoft.Json.JsonConvert.DeserializeObject<SystemSettings>(File.ReadAllText(SystemSettings.SystemSettingsDir + "SystemSettings.json"));
            Assert.Equal("10003", saved.LastLoginUserID);
            // Only the password's MD5 is stored, never the plain text.
            Assert.Equal(SecurityHelper.MD5String2("carol123"), saved.LastLoginPwdMD5);
            Assert.True(saved.RememberPwd);
            Assert.True(saved.AutoLogin);

            this.StopProgram();
            WaitFor(() => !this.server.IsOnline("10003"));
            // mainWin is static and outlives the stopped program, so it is cleared to let the
            // second start create a fresh main window.
            global::Login.LoginWindow.mainWin = null;
            // No Login call follows, so reaching the main window here can only come from the saved
            // auto-login settings.
            ProgramHost.Start();
            WaitForMainWindow("10001");
            Assert.True(this.server.IsOnline("10003"));
        }
    
        [Fact]
        public void ServerGoneAway_LeavesTheProgramRunningOffline_AndItsRelogonTellsTheServerAgain()
        {
            global::Login.LoginWindow window = ProgramHost.Start();
            Login(window, "10001", "alice123");
            WaitForMainWindow("10003");

            // The server stops: the main window's connection-lost handler shows the user offline.
            this.server.Stop();
            WaitFor(() => !AppServices.GetRapidPassiveEngine().Connected);
            Thread.Sleep(200);
            // Added after the main window's relogon handler, this one runs when that handler is done.
            ManualResetEventSlim relogged = new ManualResetEventSlim();
            AppServices.GetRapidPassiveEngine().RelogonCompleted += response => relogged.Set();

            // A new server on the same port: the engine logs on again and the relogon handler sends the status chosen at login.
            int port = this.server.Port;
            // The replacement server reloads the same data file, so the program's user still
            // exists, and talkHandlers is rebuilt so its message types belong to the new server.
            this.server = new Server(ChatStore.Load(Path.Combine(AppContext.BaseDirectory, "data.json")));
            this.talkHandlers = new TalkHandlers(this.server);
            this.server.Start(port);
            using (Peer bob = new Peer(port, "10002", "bob123"))
            {
                // Seeing this peer receive the user's Online status proves the relogon handler
                // resent the status to the new server.
                UserStatusChangedContract changed = bob.WaitFor<UserStatusChangedContract>(this.talkHandlers.InfoTypes.UserStatusChanged, c => c.UserID == "10001");
                Assert.Equal((int)UserStatus.Online, changed.NewStatus);
            }
            Assert.True(this.server.IsOnline("10001"));
            ProgramHost.OnUi(() => Assert.Equal(Visibility.Visible, global::Login.LoginWindow.mainWin.Visibility));
            // Wait returns false if the timeout passes without the relogon completing.
            Assert.True(relogged.Wait(ProgramHost.Timeout));
        }
    }
}
