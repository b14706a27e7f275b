using System;
using System.Threading.Tasks;
using AsyncDialogs;
using CPF.Controls;
using DialogResults;
using MessageDialogs;
using Utilities;

namespace Dialogs3
{
    /// <summary>
    /// The client's message boxes: a notice, a notice under a given title, and a yes/no question
    /// answered through a task.
    /// </summary>
    internal static class Notifier
    {
        /// <summary>
        /// Raised by <see cref="Publish"/> with the name of what happened.
        /// </summary>
        public static event Action<string> Published;

        public static void ShowMessage(string msg, string title = "系统提示")
        {
            UiResources.ShowMessage(msg, title);
        }

        public static void ShowTip(string title, string msg)
        {
            UiResources.ShowMessage(msg, title);
        }

        public static Task<ConfirmResult> ConfirmAsync(string msg)
        {
            return ConfirmAsync(null, msg);
        }

        public static Task<ConfirmResult> ConfirmAsync(Window owner, string msg)
        {
            IDialog<ConfirmResult> dialog = new MessageDialog("系统提示", msg, DialogKind.yesNo);
            return dialog.ShowDialog(owner);
        }

        public static void Publish(string name)
        {
            Published?.Invoke(name);
        }
    }
}
