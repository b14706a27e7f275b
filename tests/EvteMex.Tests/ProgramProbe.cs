using System;
using System.Threading;
using CPF.Controls;
using EvteMex.Flat.Linux;
using EvteMex.Flat.Linux.Views;

namespace EvteMex.Tests
{
    /// <summary>
    /// The program in a process of its own, for the jobs that end the process (the main window's
    /// closing kills it): `dotnet EvteMex.Tests.dll PORT USER PASSWORD close|wait` logs the user in
    /// through the login window, hands the main window the recent-chat panel its tree made (its
    /// hidden name leaves the field empty, and closing saves from it), prints "ready", and then
    /// presses the window's close button (the handler a hidden event name binds) or waits.
    /// </summary>
    public static class ProgramProbe
    {
        public static int Main(string[] args)
        {
            ProgramTest.PointProgramAt(int.Parse(args[0]));
            SystemSettings.Singleton.AutoLogin = false;
            SystemSettings.Singleton.ExitWhenCloseMainForm = args[3] == "close";
            Login.LoginWindow window = ProgramHost.Start();
            ProgramHost.OnUi(() =>
            {
                window.FindPresenterByName<global::Controls.PlaceholderTextBox>("txb_ID").Text = args[1];
                window.FindPresenterByName<global::Controls.PlaceholderTextBox>("txb_PWD").Text = args[2];
                window.FindPresenterByName<Button>("btn_Login").PerformClick();
            });
            while (Login.LoginWindow.mainWin == null || !ProgramHost.Invoke(() => Login.LoginWindow.mainWin.Visibility == CPF.Visibility.Visible))
            {
                Thread.Sleep(20);
            }
            MainWindow main = Login.LoginWindow.mainWin;
            ProgramHost.OnUi(() => main.SetMessageHistory(main.FindPresenterByName<RecentChats.RecentChatPanel>("PART_RecentAccountGrid")));
            Console.WriteLine("ready");
            if (args[3] == "close")
            {
                ProgramHost.OnUi(() => typeof(MainWindow).GetMethod("HandleCloseClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(main, new object[] { null, null }));
            }
            Thread.Sleep(ProgramHost.Timeout);
            return 1;
        }
    }
}
