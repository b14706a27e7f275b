using System;
using System.IO;
using System.Linq;
using Client2;
using CPF.Controls;
using ESFramework.Boost.NetworkDisk.Passive;
using EvteMex.Flat.Linux.Views;
using NetworkDiskBrowser;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// The network disk: the user's own folder that the server stand-in keeps. Nothing in the
    /// program makes NetworkDiskBrowserControl: the test makes it as its caller would, in the main
    /// window, for the user's own disk (no owner), with the engine's file outter and the main
    /// window's NetworkDiskGateway, and no download folder.
    /// </summary>
    public class NetworkDiskTests : ProgramTest, IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("ndisk-test-").FullName;

        public new void Dispose()
        {
            base.Dispose();
            Directory.Delete(this.dir, true);
        }

        private NetworkDiskBrowserControl OpenDisk(MainWindow main)
        {
            NetworkDiskBrowserControl disk = null;
            ProgramHost.OnUi(() =>
            {
                disk = new NetworkDiskBrowserControl();
                disk.SetOwnerWindow(main);
                main.Children.Add(disk);
                disk.Initialize(null, AppServices.GetRapidPassiveEngine().FileOutter, Field<INDiskOutter>(main, "NetworkDiskGateway"), null);
            });
            return disk;
        }

        /// <summary>The file or folder listed under the name (the list box's items are bound through hidden names: the test reads the list the control fills).</summary>
        private static FileBrowser.FileItem Listed(NetworkDiskBrowserControl disk, string name)
        {
            return ProgramHost.Invoke(() => Field<TagModels.TagHolder>(disk, "tagHolder").TagList.SingleOrDefault(t => t.Name == name));
        }

        private static T Shown<T>() where T : Window
        {
            T found = null;
            WaitFor(() => (found = ProgramHost.Invoke(() => CPF.Platform.Application.Windows.OfType<T>().LastOrDefault())) != null);
            return found;
        }

        [Fact]
        public void NetworkDisk_NewFolder_Upload_Rename_Download_Delete()
        {
            MainWindow main = LogIn("10001", "alice123", "10003");
            // A chat is open, as the program mostly has one: its file viewer also hears every transfer of the engine.
            OpenChat(main, "10003");
            NetworkDiskBrowserControl disk = OpenDisk(main);
            string folder = Resources.StringDecryptor.GetStringAt(39540);
            ProgramHost.OnUi(() => Field<Button>(disk, "newFolderButton").PerformClick());
            Assert.True(Directory.Exists(this.talkHandlers.DiskPath("10001", folder)));
            // An item's double click is bound on items the hidden binding never makes: the test hands its handler the listed folder.
            ProgramHost.OnUi(() => Call(disk, "FileBoxItem_DoubleClicked", Listed(disk, folder)));
            Assert.Equal(folder + "/", disk.CurrentDirectoryPath);

            // The upload button's file dialog answers that nothing was chosen: the test carries on with the upload it makes of the chosen file.
            string sent = Path.Combine(this.dir, "budget.xls");
            File.WriteAllBytes(sent, Enumerable.Range(0, 3000000).Select(i => (byte)(i * 7)).ToArray());
            Field<INDiskOutter>(main, "NetworkDiskGateway").Upload(Field<string>(disk, "ownerUserID"), disk.NetDiskID, sent, disk.CurrentDirectoryPath + "budget.xls");
            string kept = this.talkHandlers.DiskPath("10001", folder + "/budget.xls");
            WaitFor(() => File.Exists(kept) && new FileInfo(kept).Length == 3000000);
            Assert.Equal(File.ReadAllBytes(sent), File.ReadAllBytes(kept));
            // The control reloads after an upload only through its transfer list, whose filter compares the owner with a hidden string: the test refreshes.
            ProgramHost.OnUi(() => Field<Button>(disk, "refreshButton").PerformClick());
            Assert.Equal(3000000, Listed(disk, "budget.xls").Size);

            // Rename (the item's menu, on items never made: the test calls its handler) through NameEditDialog.
            ProgramHost.OnUi(() => Call(disk, "RenameItem", Listed(disk, "budget.xls")));
            NameEditDialogs.NameEditDialog rename = Shown<NameEditDialogs.NameEditDialog>();
            ProgramHost.OnUi(() =>
            {
                rename.FindPresenterByName<TextBox>("Path").Text = "budget-2.xls";
                rename.Find<Button>().Single(b => (string)b.Content == "确定").PerformClick();
            });
            WaitFor(() => Listed(disk, "budget-2.xls") != null);
            Assert.True(File.Exists(this.talkHandlers.DiskPath("10001", folder + "/budget-2.xls")));
            Assert.False(File.Exists(kept));

            // Download: the save dialog is the program's FilePickerWindow, which the test points at its folder and confirms.
            ProgramHost.OnUi(() => Call(disk, "DownloadTag", Listed(disk, "budget-2.xls")));
            FilePicker.FilePickerWindow picker = Shown<FilePicker.FilePickerWindow>();
            ProgramHost.OnUi(() =>
            {
                Call(picker, "OpenFolder", this.dir);
                Field<Button>(picker, "confirmButton").PerformClick();
            });
            string saved = Path.Combine(this.dir, "budget-2.xls");
            WaitFor(() => File.Exists(saved) && new FileInfo(saved).Length == 3000000);
            Assert.Equal(File.ReadAllBytes(sent), File.ReadAllBytes(saved));

            // Delete the selected file (the list box's items are bound through hidden names: the test binds them), after a yes.
            ProgramHost.OnUi(() =>
            {
                WrapListBoxes.WrapListBox list = Field<WrapListBoxes.WrapListBox>(disk, "fileListBox");
                list.Items = Field<TagModels.TagHolder>(disk, "tagHolder").TagList;
                list.SelectedValue = Listed(disk, "budget-2.xls");
                Field<Button>(disk, "deleteButton").PerformClick();
            });
            MessageDialogs.MessageDialog confirm = Shown<MessageDialogs.MessageDialog>();
            // Its yes button's command is bound to a hidden event name: its handler answers yes.
            ProgramHost.OnUi(() => Call(confirm, "CancelButton_Click"));
            WaitFor(() => Listed(disk, "budget-2.xls") == null);
            Assert.Empty(Directory.GetFileSystemEntries(this.talkHandlers.DiskPath("10001", folder)));

            // Up to the root, which lists the folder.
            ProgramHost.OnUi(() => Field<Button>(disk, "parentButton").PerformClick());
            Assert.Null(disk.CurrentDirectoryPath);
            Assert.NotNull(Listed(disk, folder));
        }
    }
}
