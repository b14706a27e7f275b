using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CPF.Threading;
using Xunit;

// The program has one CPF loop and one set of services per process: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvteMex.Tests
{
    /// <summary>
    /// Runs the program's own Main on a thread of its own, as `dotnet run` does, and hands back the
    /// login window it shows. Stop ends CPF's loop; the login window stays open, since closing it
    /// ends the process.
    /// </summary>
    internal static class ProgramHost
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private static Thread mainThread;
        private static Exception mainError;

        /// <summary>Starts Main and waits until it shows a new login window.</summary>
        public static Login.LoginWindow Start()
        {
            if (mainThread != null) throw new InvalidOperationException("Main is already running; call Stop first.");
            HashSet<CPF.Controls.Window> before = new HashSet<CPF.Controls.Window>(CPF.Platform.Application.Windows);
            mainError = null;
            mainThread = new Thread(() =>
            {
                try { Program.Main(new string[0]); }
                catch (Exception e) { mainError = e; }
            }) { IsBackground = true, Name = "EvteMex Main" };
            mainThread.Start();
            DateTime deadline = DateTime.UtcNow + Timeout;
            while (DateTime.UtcNow < deadline)
            {
                Login.LoginWindow window = CPF.Platform.Application.Windows.OfType<Login.LoginWindow>().FirstOrDefault(w => !before.Contains(w));
                if (window != null) return window;
                if (!mainThread.IsAlive) throw new Exception("Main ended before it showed the login window.", mainError);
                Thread.Sleep(20);
            }
            throw new TimeoutException("Main showed no login window within " + Timeout);
        }

        /// <summary>Runs the action on CPF's UI thread (the loop Main turns) and waits for it.</summary>
        public static void OnUi(Action action)
        {
            Dispatcher.MainThread.Invoke(action);
        }

        public static T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            OnUi(() => result = func());
            return result;
        }

        /// <summary>Ends CPF's loop and waits until Main returns.</summary>
        public static void Stop()
        {
            if (mainThread == null) return;
            if (mainThread.IsAlive)
            {
                OnUi(() => { }); // the loop turns, so Exit is not lost before Run begins
                CPF.Platform.Application.Exit();
                Assert.True(mainThread.Join(Timeout), "Main did not return after Application.Exit.");
            }
            mainThread = null;
            if (mainError != null) throw new Exception("Main failed.", mainError);
        }
    }
}
