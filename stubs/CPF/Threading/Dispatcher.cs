// Stand-in for CPF's UI-thread dispatcher (CPF is a UI framework served by no registry):
// BeginInvoke queues work onto the loop that Application.Run turns; Invoke waits for it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace CPF.Threading
{
    public class Dispatcher
    {
        private static readonly Dispatcher mainThread = new Dispatcher();
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private volatile bool exit;

        public static Dispatcher MainThread { get { return mainThread; } }

        /// <summary>The thread that turns the loop.</summary>
        public Thread Thread { get; internal set; }

        public bool CheckAccess()
        {
            return Thread == null || Thread == System.Threading.Thread.CurrentThread;
        }

        public void BeginInvoke(Action callback)
        {
            queue.Add(callback);
        }

        public void Invoke(Action callback)
        {
            if (CheckAccess())
            {
                callback();
                return;
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { callback(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public T Invoke<T>(Func<T> callback)
        {
            T result = default(T);
            Invoke(() => { result = callback(); });
            return result;
        }

        /// <summary>Runs queued work on the calling thread until Exit is called.</summary>
        internal void Run()
        {
            exit = false;
            Thread = System.Threading.Thread.CurrentThread;
            while (!exit)
            {
                Action a;
                if (queue.TryTake(out a, 50)) a();
            }
        }

        internal void Exit()
        {
            exit = true;
            queue.Add(() => { });
        }
    }
}
