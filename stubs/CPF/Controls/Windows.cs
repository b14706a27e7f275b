// Stand-in for CPF's windows (CPF is a UI framework and renderer served by no registry): a
// window is the root of its tree; Show builds it, ShowDialog completes on close with the
// DialogResult, Close asks Closing (which may cancel) and then raises Closed. No window is drawn.
using System;
using System.Threading.Tasks;
using CPF.Drawing;
using CPF.Platform;

namespace CPF.Controls
{
    /// <summary>
    /// Show marks the window open, makes it visible, registers it with Application and builds its
    /// tree. ShowDialog does the same and returns a task that completes with DialogResult once
    /// Close succeeds. Close does nothing while a close is running or once the window is closed,
    /// and a Closing handler can cancel it. Setting DialogResult on an open dialog closes it.
    /// </summary>
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized,
    }

    public class ClosingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public abstract class View : Control
    {

        public PixelPoint Position { get { return GetValue<PixelPoint>(); } set { SetValue(value); } }

        internal UIElement FocusedElement;

        /// <summary>Styling does nothing more; a missing style file is normal.</summary>
        public void LoadStyleFile(string path, bool append = false) { }
    }

    public class Window : View
    {
        private TaskCompletionSource<object> dialog;
        private bool closing;

        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler Closed;

        public string Title { get { return GetValue<string>(); } set { SetValue(value); } }
        public Image Icon { get { return GetValue<Image>(); } set { SetValue(value); } }
        public WindowState WindowState { get { return GetValue<WindowState>(); } set { SetValue(value); } }
        public bool TopMost { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsFullScreen { get { return GetValue<bool>(); } set { SetValue(value); } }
        [PropertyMetadata(true)]
        public bool CanResize { get { return GetValue<bool>(); } set { SetValue(value); } }
        [PropertyMetadata(true)]
        public bool ShowInTaskbar { get { return GetValue<bool>(); } set { SetValue(value); } }
        public Screen Screen { get { return Screen.Primary; } }

        /// <summary>Set on a dialog, it closes the dialog with this result.</summary>
        public object DialogResult
        {
            get { return GetValue<object>(); }
            set
            {
                SetValue(value);
                if (dialog != null && !closing) Close();
            }
        }

        public bool IsClosed { get; private set; }

        public void Show()
        {
            IsClosed = false;
            Visibility = Visibility.Visible;
            Application.Open(this);
            InitializeTree();
        }

        public Task<object> ShowDialog(Window owner = null)
        {
            dialog = new TaskCompletionSource<object>();
            Task<object> task = dialog.Task;
            Show();
            return task;
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }

        public void Close()
        {
            if (IsClosed || closing) return;
            closing = true;
            try
            {
                ClosingEventArgs e = new ClosingEventArgs();
                OnClosing(e);
                if (e.Cancel) return;
                IsClosed = true;
                Visibility = Visibility.Collapsed;
                Application.Remove(this);
                OnClosed(EventArgs.Empty);
                TaskCompletionSource<object> d = dialog;
                dialog = null;
                if (d != null) d.TrySetResult(DialogResult);
            }
            finally
            {
                closing = false;
            }
        }

        public void DragMove() { }

        protected virtual void OnClosing(ClosingEventArgs e)
        {
            EventHandler<ClosingEventArgs> h = Closing;
            if (h != null) h(this, e);
        }

        protected virtual void OnClosed(EventArgs e)
        {
            EventHandler h = Closed;
            if (h != null) h(this, e);
        }
    }
}

namespace CPF
{
    public struct PixelPoint
    {
        public PixelPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
    }
}
