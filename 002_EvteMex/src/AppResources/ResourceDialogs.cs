/*
 * Wraps the CPF resource manager and its file dialogs in static helpers that catch any exception
 * and fall back to null or a default value, logging through AvatarCache.LogCaller in most cases.
 * The bitmap and stream loaders build a resource path, fetch the item through ResourceManager, and
 * receive it in a callback that copies it into a local variable. The open-file helpers all end in
 * ShowFilteredOpenDialog, which sets at most one extension filter. The folder and save dialogs use
 * CPF dialogs on Windows and a FilePickerWindow on other platforms. GetImageKind classifies a file
 * name by its extension, and LoadKindIcon turns that kind into an icon from the emoji bitmap set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CPF.Controls;
using CPF.Drawing;
using ESBasic.Helpers;
using CPF.Styling;
using Assets;
using FilePicker;

namespace AppResources {
    /// <summary>
    /// Has only static members, so the only shared value is PathSeparator, chosen once per process:
    /// a backslash on Windows and a slash elsewhere.
    /// </summary>
    internal class ResourceDialogs {
        //根据 Linux 替换的路径分隔符
        public static readonly char PathSeparator = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? '\\' : '/';
        /// <summary>
        /// Loads an image by its full resource path and wraps it in a Bitmap. If the image is still
        /// null when the Bitmap is built, any exception that follows is logged and the method
        /// returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bitmap LoadBitmap(string path) {
            try {
                Image loadedImage = null;
                // The lambda stores the image in a captured local, and the next line reads that
                // local only after GetImage has returned, so the image is used only if the
                // callback has already run by then.
                ResourceManager.GetImage(path, img => { loadedImage = img; });
                return new Bitmap(loadedImage);
            } catch (Exception ex) {
                AvatarCache.LogCaller(ex);
                return null;
            }
        }
        /// <summary>
        /// Works like LoadBitmap but takes a short name: the path is a format string filled with a
        /// lookup string and the name. A null image returns null before any Bitmap is built.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bitmap LoadResourceBitmap(string name) {
            try {
                string resourcePath = string.Format(Resources.StringDecryptor.GetStringAt(29492), Resources.StringDecryptor.GetStringAt(3834), name);
                Image namedImage = null;
                ResourceManager.GetImage(resourcePath, img => { namedImage = img; });

                if (namedImage == null) {
                    return null;
                }

                return new Bitmap(namedImage);
            } catch (Exception ex) {
                AvatarCache.LogCaller(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns a named resource stream by calling ReadResourceStream and capturing what its
        /// callback receives. ReadResourceStream logs its own errors and then skips the callback,
        /// so a failed lookup returns null here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Stream LoadStream(string name) {
            try {
                string resourcePath = string.Format(Resources.StringDecryptor.GetStringAt(29492), Resources.StringDecryptor.GetStringAt(3834), name);
                Stream resourceStream = null;
                ReadResourceStream(name, (Stream str) => { resourceStream = str; });
                return resourceStream;
            } catch (Exception ex) {
                AvatarCache.LogCaller(ex);
            }

            return null;
        }

        /// <summary>
        /// Builds the same formatted path as the bitmap loaders. Reading Result blocks until the
        /// GetStream task finishes, so the callback runs on the calling thread before this method
        /// returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReadResourceStream(string name, Action<Stream> callback) {
            try {
                string resourcePath = string.Format(Resources.StringDecryptor.GetStringAt(29492), Resources.StringDecryptor.GetStringAt(3834), name);
                Task<Stream> streamTask = ResourceManager.GetStream(resourcePath);
                streamTask.ConfigureAwait(true);
                // A null callback is skipped by the null-conditional call. A faulted task throws
                // from Result, and that exception is logged below.
                callback?.Invoke(streamTask.Result);
            } catch (Exception ex) {
                AvatarCache.LogCaller(ex);
            }
        }

        ///打开文件
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async void OpenFilesAsync(Window parent, string title, bool allowMultiple, Action<string[]> action) {
            try {
                // The dialog has no extension filter. If ShowFilteredOpenDialog failed and
                // returned null, awaiting it throws, and the catch below logs the error.
                Task<string[]> task = ShowOpenDialog(parent, title, allowMultiple);
                // ConfigureAwait(false) lets the continuation, and so the action, run off the
                // caller's context. An action that touches controls may need to switch back to the
                // UI thread.
                await task.ConfigureAwait(false);
                // The action runs only when the dialog yields a non-null array.
                if (task.Result != null) {
                    action?.Invoke(task.Result);
                }
            } catch (Exception ex) {
                AvatarCache.LogCaller(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async void OpenFilteredFilesAsync(Window parent, string title, string[] extensions, bool allowMultiple, Action<string[]> action) {
            try {
                // Writes a timestamped log line before the dialog opens and another one, with the
                // result appended, after a non-null result.
                AvatarCache.GetLogger().LogWithTime(Resources.StringDecryptor.GetStringAt(51830));
                Task<string[]> task = ShowFilteredOpenDialog(parent, title, extensions, allowMultiple);
                await task.ConfigureAwait(false);
                if (task.Result != null) {
                    AvatarCache.GetLogger().LogWithTime(Resources.StringDecryptor.GetStringAt(51852) + task.Result?.ToString());
                    action?.Invoke(task.Result);
                }
            } catch (Exception ex) {
                AvatarCache.LogCaller(ex);
            }
        }

        /// <summary>
        /// Always allows multiple selection and passes the chosen paths to func. The array that
        /// func returns is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async void ProcessFilesAsync(Window parent, string title, Func<string[], string[]> func) {
            try {
                Task<string[]> task = ShowOpenDialog(parent, title, true);
                await task.ConfigureAwait(false);
                if (task.Result != null) {
                    func?.Invoke(task.Result);
                }
            } catch (Exception ex) {
                AvatarCache.LogCaller(ex);
            }
        }

        /// <summary>
        /// Returns the dialog's own task without awaiting it. The catch below only sees exceptions
        /// thrown while the dialog is built or started; later failures surface to whoever awaits
        /// the task.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Task<string[]> ShowFilteredOpenDialog(Window parent, string title, string[] extensions, bool allowMultiple = false) {
            try {
                OpenFileDialog dialog = new OpenFileDialog {
                    AllowMultiple = allowMultiple
                };

                // With null extensions the dialog keeps its default filters. Otherwise a single
                // named filter gets an Extensions value built by StringHelper.ContactString from a
                // lookup string and the array.
                if (extensions != null) {
                    FileDialogFilter filter = new FileDialogFilter {
                        Name = Resources.StringDecryptor.GetStringAt(724)
                    };
                    var joined = StringHelper.ContactString(Resources.StringDecryptor.GetStringAt(1068), extensions);
                    filter.Extensions = joined;
                    dialog.Filters = new List<FileDialogFilter> { filter };
                }

                // A null or empty title leaves the dialog's default title in place.
                if (!string.IsNullOrEmpty(title)) {
                    dialog.Title = title;
                }

                return dialog.ShowAsync(parent);
            } catch (Exception ex) {
                AvatarCache.LogCaller(ex);
            }

            return null;
        }

        /// <summary>
        /// Passes null extensions, so no filter is applied.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Task<string[]> ShowOpenDialog(Window parent, string title, bool allowMultiple = false) {
            return ShowFilteredOpenDialog(parent, title, null, allowMultiple);
        }

        ///选择文件夹
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Task<string> ShowFolderDialog(Window parent, string title) {
            // On Windows the CPF OpenFolderDialog is shown. Elsewhere a FilePickerWindow built
            // with the title chooses the folder, and that window gets the title even when it is
            // null or empty.
            try {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                    OpenFolderDialog dialog = new OpenFolderDialog();
                    if (!string.IsNullOrEmpty(title)) {
                        dialog.Title = title;
                    }

                    var folderTask = dialog.ShowAsync(parent);
                    return folderTask;
                } else {
                    FilePickerWindow picker = new FilePickerWindow(title);
                    return picker.SelectFolderAsync(parent);
                }
            } catch (Exception ex) {
                AvatarCache.LogCaller(ex);
            }

            return null;
        }
        ///保存文件
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Task<string> ShowSaveFileDialog(Window parent, string title, string fileName = null) {
            // The same platform split as ShowFolderDialog, with the file name handled differently
            // per branch.
            try {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                    //windows 可以直接调用CPF
                    SaveFileDialog dialog = new SaveFileDialog();
                    if (!string.IsNullOrEmpty(title)) {
                        dialog.Title = title;
                    }
                    // Only the Windows branch passes fileName through FileHelper.GetFileNameNoPath
                    // before using it as InitialFileName. The FilePickerWindow branch receives
                    // fileName exactly as the caller gave it.
                    if (!string.IsNullOrEmpty(fileName)) {
                        fileName = FileHelper.GetFileNameNoPath(fileName);
                        dialog.InitialFileName = fileName;
                    }
                    var saveTask = dialog.ShowAsync(parent);
                    return saveTask;
                } else {
                    FilePickerWindow picker = new FilePickerWindow(title);
                    return picker.SelectSavePathAsync(parent, fileName);
                }
            } catch (Exception ex) {
                AvatarCache.LogCaller(ex);
            }

            return null;
        }


        ///根据一个文件名称找出其对应的文件类型
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static VsqvFsevN4jbqdc1kdH.ImageKind GetImageKind(string fileName) {
            // Takes the text after the last dot, lowercases it, and compares it with groups of
            // lookup strings, one group per kind. The first matching group returns its kind, and
            // no match gives Unknown.
            try {
                // With no dot, LastIndexOf returns -1 and Substring(0) keeps the whole name. For
                // example, "README" is compared as "readme".
                string extension = fileName.Substring(fileName.LastIndexOf('.') + 1);
                string s = extension.ToLower();

                // The checks run top to bottom, so if a string appeared in two groups, the earlier
                // group would win.
                if (s == Resources.StringDecryptor.GetStringAt(29542)) {
                    return VsqvFsevN4jbqdc1kdH.ImageKind.Text;
                }
                if (s == Resources.StringDecryptor.GetStringAt(29552)
                    || s == Resources.StringDecryptor.GetStringAt(29562)) {
                    return VsqvFsevN4jbqdc1kdH.ImageKind.Word;
                }
                if (s == Resources.StringDecryptor.GetStringAt(29574)
                    || s == Resources.StringDecryptor.GetStringAt(29584)) {
                    return VsqvFsevN4jbqdc1kdH.ImageKind.Excel;
                }
                if (s == Resources.StringDecryptor.GetStringAt(29596)
                    || s == Resources.StringDecryptor.GetStringAt(29606)) {
                    return VsqvFsevN4jbqdc1kdH.ImageKind.PowerPoint;
                }
                if (s == Resources.StringDecryptor.GetStringAt(29618)) {
                    return VsqvFsevN4jbqdc1kdH.ImageKind.Pdf;
                }
                if (s == Resources.StringDecryptor.GetStringAt(29628)
                    || s == Resources.StringDecryptor.GetStringAt(29638)) {
                    return VsqvFsevN4jbqdc1kdH.ImageKind.Archive;
                }
                if (s == Resources.StringDecryptor.GetStringAt(29648)) {
                    return VsqvFsevN4jbqdc1kdH.ImageKind.Executable;
                }
                if (s == Resources.StringDecryptor.GetStringAt(29658)
                    || s == Resources.StringDecryptor.GetStringAt(29668)
                    || s == Resources.StringDecryptor.GetStringAt(29678)
                    || s == Resources.StringDecryptor.GetStringAt(29690)
                    || s == Resources.StringDecryptor.GetStringAt(29700)
                    || s == Resources.StringDecryptor.GetStringAt(29710)
                    || s == Resources.StringDecryptor.GetStringAt(29720)
                    || s == Resources.StringDecryptor.GetStringAt(29730)) {
                    return VsqvFsevN4jbqdc1kdH.ImageKind.Image;
                }
                if (s == Resources.StringDecryptor.GetStringAt(29742)
                    || s == Resources.StringDecryptor.GetStringAt(29752)
                    || s == Resources.StringDecryptor.GetStringAt(29762)
                    || s == Resources.StringDecryptor.GetStringAt(29772)
                    || s == Resources.StringDecryptor.GetStringAt(29782)
                    || s == Resources.StringDecryptor.GetStringAt(29794)
                    || s == Resources.StringDecryptor.GetStringAt(29802)
                    || s == Resources.StringDecryptor.GetStringAt(29812)
                    || s == Resources.StringDecryptor.GetStringAt(29822)) {
                    return VsqvFsevN4jbqdc1kdH.ImageKind.Video;
                }
                if (s == Resources.StringDecryptor.GetStringAt(29832)
                    || s == Resources.StringDecryptor.GetStringAt(29842)
                    || s == Resources.StringDecryptor.GetStringAt(29852)
                    || s == Resources.StringDecryptor.GetStringAt(29862)
                    || s == Resources.StringDecryptor.GetStringAt(29874)
                    || s == Resources.StringDecryptor.GetStringAt(29882)
                    || s == Resources.StringDecryptor.GetStringAt(29892)
                    || s == Resources.StringDecryptor.GetStringAt(29902)
                    || s == Resources.StringDecryptor.GetStringAt(29914)
                    || s == Resources.StringDecryptor.GetStringAt(29924)
                    || s == Resources.StringDecryptor.GetStringAt(29934)) {
                    return VsqvFsevN4jbqdc1kdH.ImageKind.Audio;
                }
                // An extension that matches no group falls through to Unknown.
                return VsqvFsevN4jbqdc1kdH.ImageKind.Unknown;
            } catch (Exception) {
                // Any exception, such as a null fileName failing at LastIndexOf, returns Invalid
                // instead of Unknown. This lets LoadKindIcon show a separate icon for bad input.
                return VsqvFsevN4jbqdc1kdH.ImageKind.Invalid;
            }
        }

        ///根据一个文件名获取其对应的icon
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bitmap LoadKindIcon(string fileName) {
            // Errors here are swallowed and return null without logging, unlike the resource
            // loaders above.
            try {
                VsqvFsevN4jbqdc1kdH.ImageKind kind = GetImageKind(fileName);
                // Starts from the same icon name the Unknown case uses. Kinds with no case below,
                // such as Executable, keep that default.
                string iconName = Resources.StringDecryptor.GetStringAt(29944);

                switch (kind) {
                    case VsqvFsevN4jbqdc1kdH.ImageKind.Audio:
                        iconName = Resources.StringDecryptor.GetStringAt(29990);
                        break;
                    case VsqvFsevN4jbqdc1kdH.ImageKind.Video:
                        iconName = Resources.StringDecryptor.GetStringAt(30032);
                        break;
                    case VsqvFsevN4jbqdc1kdH.ImageKind.Archive:
                        iconName = Resources.StringDecryptor.GetStringAt(30074);
                        break;
                    case VsqvFsevN4jbqdc1kdH.ImageKind.PowerPoint:
                        iconName = Resources.StringDecryptor.GetStringAt(30112);
                        break;
                    case VsqvFsevN4jbqdc1kdH.ImageKind.Excel:
                        iconName = Resources.StringDecryptor.GetStringAt(30150);
                        break;
                    case VsqvFsevN4jbqdc1kdH.ImageKind.Word:
                        iconName = Resources.StringDecryptor.GetStringAt(30190);
                        break;
                    case VsqvFsevN4jbqdc1kdH.ImageKind.Text:
                        iconName = Resources.StringDecryptor.GetStringAt(30232);
                        break;
                    case VsqvFsevN4jbqdc1kdH.ImageKind.Pdf:
                        iconName = Resources.StringDecryptor.GetStringAt(30270);
                        break;
                    case VsqvFsevN4jbqdc1kdH.ImageKind.Image:
                        iconName = Resources.StringDecryptor.GetStringAt(30308);
                        break;
                    case VsqvFsevN4jbqdc1kdH.ImageKind.Unknown:
                        iconName = Resources.StringDecryptor.GetStringAt(29944);
                        break;
                    case VsqvFsevN4jbqdc1kdH.ImageKind.Invalid:
                        iconName = Resources.StringDecryptor.GetStringAt(30350);
                        break;
                }

                // Looks up the chosen name in the bitmap set returned by
                // AvatarCache.GetEmojiBitmaps, so each icon name must exist as a key there.
                return AvatarCache.GetEmojiBitmaps().Get(iconName);
            } catch (Exception) {
                return null;
            }
        }
    }
}
