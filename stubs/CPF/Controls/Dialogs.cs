// Stand-in for CPF's system dialogs and message box (CPF is a UI framework served by no
// registry). There is no display: a file dialog answers that nothing was chosen; a message box
// is a window that waits to be closed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CPF.Controls
{
    public class FileDialogFilter
    {
        public string Name { get; set; }
        public string Extensions { get; set; }
    }

    public abstract class SystemDialog : CpfObject
    {
        public string Title { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    public abstract class FileSystemDialog : SystemDialog
    {
        public string Directory { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    public abstract class FileDialog : FileSystemDialog
    {
        public List<FileDialogFilter> Filters { get; set; } = new List<FileDialogFilter>();
        public string InitialFileName { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    public class OpenFileDialog : FileDialog
    {
        public bool AllowMultiple { get { return GetValue<bool>(); } set { SetValue(value); } }

        public Task<string[]> ShowAsync(Window parent) { return Task.FromResult<string[]>(null); }
    }

    public class SaveFileDialog : FileDialog
    {
        public Task<string> ShowAsync(Window parent) { return Task.FromResult<string>(null); }
    }

    public class OpenFolderDialog : FileSystemDialog
    {
        public Task<string> ShowAsync(Window parent) { return Task.FromResult<string>(null); }
    }

    public static class MessageBox
    {
        /// <summary>Shows a window with the message; the task completes when it is closed.</summary>
        public static Task<object> Show(string message, string title = null, Window owner = null)
        {
            Window w = new Window();
            w.Title = title;
            w.Children.Add(new TextBlock { Text = message });
            return w.ShowDialog(owner);
        }
    }
}
