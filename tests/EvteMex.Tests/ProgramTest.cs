using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using ChatServer;
using Client2;
using CPF;
using CPF.Controls;
using CPF.Input;
using ChatMentionInput;
using ChatPanels;
using DrawableSurface;
using EvteMex.Flat.Linux.Controls;
using EvteMex.Flat.Linux.Views;
using ESBasic.Security;
using ESPlus.Rapid;
using EvteMex.Flat.Linux;
using TalkBase;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// A test of the program against the server stand-in, started on a free loopback port that the
    /// program's settings are pointed at.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        protected Server server = new Server(ChatStore.Load(Path.Combine(AppContext.BaseDirectory, "data.json")));
        protected TalkHandlers talkHandlers;

        protected TalkBaseInfoTypes Types { get { return this.talkHandlers.InfoTypes; } }

        /// <summary>The user as the program's chat core holds it.</summary>
        protected static CydebexUser User(string userID)
        {
            return AppServices.GetChatContext().GetTalkDirectory().GetUser(userID);
        }

        protected ProgramTest()
        {
            this.talkHandlers = new TalkHandlers(this.server);
            this.server.Start(0);
            PointProgramAt(this.server.Port);
            if (File.Exists(SystemSettings.SystemSettingsDir + "SystemSettings.json"))
            {
                File.Delete(SystemSettings.SystemSettingsDir + "SystemSettings.json");
            }
            SystemSettings.Singleton.AutoLogin = false;
            SystemSettings.Singleton.RememberPwd = false;
            SystemSettings.Singleton.ExitWhenCloseMainForm = false;
            global::Login.LoginWindow.mainWin = null;
        }

        /// <summary>
        /// Copies the program's App.config (EvteMex.dll.config beside the tests) into the settings
        /// that the running process reads (the test host's, or ProgramProbe's), with the port of the
        /// server wherever it names the server's port (the login's, and the SMS-code and
        /// password-reset logons').
        /// </summary>
        internal static void PointProgramAt(int port)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(AppContext.BaseDirectory, "EvteMex.dll.config") };
            System.Configuration.Configuration program = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            string serverPort = program.AppSettings.Settings["Port"].Value;
            foreach (KeyValueConfigurationElement setting in program.AppSettings.Settings)
            {
                config.AppSettings.Settings.Remove(setting.Key);
                config.AppSettings.Settings.Add(setting.Key, setting.Value == serverPort ? port.ToString() : setting.Value);
            }
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        public void Dispose()
        {
            this.StopProgram();
            this.server.Stop();
        }

        protected void StopProgram()
        {
            ProgramHost.Stop();
            if (AppServices.GetRapidPassiveEngine() != null)
            {
                AppServices.GetRapidPassiveEngine().Close();
            }
        }

        /// <summary>Types the ID and password into the window and presses its login button.</summary>
        private protected static void Login(global::Login.LoginWindow window, string userID, string password)
        {
            ProgramHost.OnUi(() =>
            {
                window.FindPresenterByName<global::Controls.PlaceholderTextBox>("txb_ID").Text = userID;
                window.FindPresenterByName<global::Controls.PlaceholderTextBox>("txb_PWD").Text = password;
                window.FindPresenterByName<Button>("btn_Login").PerformClick();
            });
        }

        protected static void WaitFor(Func<bool> condition)
        {
            Peer.WaitUntil(condition);
        }

        /// <summary>Waits until the main window is shown and the user's contacts are loaded from the server.</summary>
        protected static void WaitForMainWindow(string contactID)
        {
            WaitFor(() => global::Login.LoginWindow.mainWin != null && AppServices.GetChatContext().GetTalkDirectory().ContainsUser(contactID));
            ProgramHost.OnUi(() => Assert.Equal(Visibility.Visible, global::Login.LoginWindow.mainWin.Visibility));
        }

        /// <summary>Logs the admin in and opens the organisation window as its menu item does.</summary>
        private protected AppShell.MainWindow2 OpenAdminWindow()
        {
            EvteMex.Flat.Linux.Views.MainWindow main = LogIn("10001", "alice123", "10003");
            AppShell.MainWindow2 admin = null;
            ProgramHost.OnUi(() =>
            {
                // The main window finds its friend list (which lists the users for the admin's views) by a hidden name: it gets its tree's own.
                main.SetSession(main.FindPresenterByName<FriendTree.FriendListControl>("DefaultBorder"));
                // The menu button's command is bound to a hidden event name: its handler opens the menu.
                Call(main, "ToggleFlatMenu", null, null);
                MenuItem item = Field<ContextMenu>(main, "MessageContextMenu").Items.OfType<MenuItem>().Single(i => (string)i.Header == "组织管理");
                item.RaiseEvent(new RoutedEventArgs(item), "Click");
                admin = main.GetCurrentUserProfile();
            });
            return admin;
        }

        /// <summary>Starts the program, logs the user in and waits until the main window has the user's contacts.</summary>
        private protected EvteMex.Flat.Linux.Views.MainWindow LogIn(string userID, string password, string contactID)
        {
            Login(ProgramHost.Start(), userID, password);
            WaitForMainWindow(contactID);
            // The main window's start ends when the contacts are loaded and the status is sent; what
            // it hands the UI thread before that has run once the thread answers.
            WaitFor(() => this.talkHandlers.ReportedStatus(userID) != null);
            ProgramHost.OnUi(() => { });
            return global::Login.LoginWindow.mainWin;
        }

        /// <summary>Runs the main window's search for the text and returns the list that shows what it found.</summary>
        private protected static UserListViews.UserListControl Search(MainWindow main, string text)
        {
            // The search box and the friend list are found by hidden names: the window gets its tree's own.
            main.InputTextBox = main.FindPresenterByName<TextBox>("PART_searchTextBox");
            main.SetSession(main.FindPresenterByName<FriendTree.FriendListControl>("DefaultBorder"));
            main.InputTextBox.Text = text;
            // The box's key command is bound to a hidden event name: its handler runs the search.
            Call(main, "OnKeyDown", main.InputTextBox, new KeyEventArgs(Keys.Enter));
            return main.FindPresenterByName<UserListViews.UserListControl>(Resources.StringDecryptor.GetStringAt(17766));
        }

        /// <summary>Calls a method of the program that only a hidden binding or name reaches.</summary>
        protected static object Call(object target, string method, params object[] args)
        {
            System.Reflection.MethodInfo info = target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                .Single(m => m.Name == method && m.GetParameters().Length == args.Length);
            return info.Invoke(target, args);
        }

        /// <summary>A field of the program's object that a hidden name leaves unset or that only the program reads.</summary>
        protected static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Opens a chat as the recent list does (OpenUserChat / OpenGroupChat), the window holding its
        /// tree's recent list, and puts the view into the window (ChatContainer is a hidden name named
        /// nowhere in the tree); waits until the view is ready.
        /// </summary>
        private protected static ChatPanel OpenChat(MainWindow main, string unitID)
        {
            Control view = null;
            ProgramHost.OnUi(() =>
            {
                // The recent-chat list is found by a hidden name: the window gets its tree's own list.
                main.SetMessageHistory(main.FindPresenterByName<RecentChats.RecentChatPanel>("PART_RecentAccountGrid"));
                IUnit unit = AppServices.GetChatContext().GetTalkDirectory().FindUnit(unitID);
                ChatRecords2.ChatSummary summary = new ChatInfo.Views.ChatInfoPanel().ToListItem(unit);
                if (unit.IsUser)
                {
                    main.OpenUserChat(summary, false);
                    view = main.GetChatBoxes().Get(unitID);
                }
                else
                {
                    main.OpenGroupChat(summary, false);
                    view = main.GetGroupChatBoxes().Get(unitID);
                }
                // ChatContainer is found by a hidden name and named nowhere in the tree: the view joins the window in its place.
                main.Children.Add(view);
            });
            ChatPanel panel = view is FlatChatGroupBox ? ((FlatChatGroupBox)view).filePanel : ((ChatSessions.ChatSession)view).GetChatPanel();
            WaitFor(() => Field<bool>(panel, "isReady"));
            return panel;
        }

        private protected static void Type(MentionTextBox input, string text)
        {
            foreach (char c in text)
            {
                Call(input, "OnTextInput", new TextInputEventArgs(c.ToString()));
            }
        }

        private protected static void PressEnter(MentionTextBox input)
        {
            Call(input, "OnKeyDown", new KeyEventArgs(Keys.Enter));
        }

        private protected static void Press(UIElement element)
        {
            Call(element, "OnMouseDown", new MouseButtonEventArgs(MouseButton.Left));
        }

        private protected static T Item<T>(ChatPanel panel, string guid) where T : class, ChatControlBase
        {
            T item = null;
            WaitFor(() => (item = panel.GetMessageList().OfType<T>().FirstOrDefault(i => i.Title() == guid)) != null);
            return item;
        }
    }
}
