// Stand-in for CPF's application and platform layer (CPF is a UI framework and renderer served
// by no registry): the open windows, one screen, and the loop. There is no display.
using System;
using System.Collections.Generic;
using CPF.Controls;
using CPF.Drawing;
using CPF.Threading;

namespace CPF.Platform
{
    public static class Application
    {
        private static readonly List<Window> windows = new List<Window>();

        /// <summary>Sets the framework up on the calling thread, which becomes the UI thread.</summary>
        public static void Initialize()
        {
            Dispatcher.MainThread.Thread = System.Threading.Thread.CurrentThread;
        }

        /// <summary>The windows shown and not yet closed.</summary>
        public static IReadOnlyList<Window> Windows
        {
            get { lock (windows) return windows.ToArray(); }
        }

        /// <summary>Turns the UI loop on the calling thread until Exit.</summary>
        public static void Run()
        {
            Dispatcher.MainThread.Run();
        }

        public static void Exit()
        {
            Dispatcher.MainThread.Exit();
        }

        internal static void Open(Window w)
        {
            lock (windows)
            {
                if (!windows.Contains(w)) windows.Add(w);
            }
        }

        internal static void Remove(Window w)
        {
            lock (windows) windows.Remove(w);
        }
    }

    public class Screen
    {
        internal static readonly Screen Primary = new Screen();

        public Rect Bounds { get { return new Rect(0, 0, 1920, 1080); } }
        public Rect WorkingArea { get { return new Rect(0, 0, 1920, 1040); } }

        public Bitmap Screenshot()
        {
            return new Bitmap(1920, 1080);
        }
    }
}
