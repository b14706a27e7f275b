using System.Collections.Generic;
using CPF.Controls;
using ESBasic;
using ESFramework;
using ESFramework.Boost.Controls;
using ESPlus.Application.FileTransfering;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.FileTransceiver;
using Invocation;

namespace FileTransferUi
{
    /// <summary>
    /// The transfer list: one TransferItemControl for each transfer its filter takes, from its
    /// start, showing its progress (and a cancel button) until it ends. The owner hears of each
    /// start, end and stop, and when the last transfer of the list has ended.
    /// </summary>
    internal class FileTransferPanel : Control, IFileTransferingViewer
    {
        private StackPanel itemsPanel;
        private IFileOutter fileOutter;
        private ESBasic.Func<ITransferingProject, bool> projectFilter;
        private Window ownerWindow;
        private readonly Dictionary<string, TransferItemControl> items = new Dictionary<string, TransferItemControl>();
        private bool initialized;
        private bool closed;

        public event CbGeneric<string, bool> FileResumedTransStarted;
        public event CbGeneric<string, bool, string, bool> FileTransCompleted;
        public event CbGeneric<string, bool, FileTransDisrupttedType, string> FileTransDisruptted;
        public event CbGeneric<string, bool> FileTransStarted;
        public event CbSimple AllTaskFinished;
        /// <summary>A transfer of the list has ended whole (the project, for the owner's notice).</summary>
        public event CbGeneric<ITransferingProject> CreatFileTransEvent;
        /// <summary>The user asked to hand a direct send over to the server (an item's accept button).</summary>
        public event CbGeneric<ITransferingProject> BeginSendFileEvent;

        public FileTransferPanel()
        {
            this.InitializeComponent();
        }

        protected override void InitializeComponent()
        {
            if (this.initialized)
            {
                return;
            }
            this.initialized = true;
            this.itemsPanel = new StackPanel { Width = 220f };
            this.Children.Add(new ScrollViewer { Size = CPF.SizeField.Fill, Content = this.itemsPanel });
        }

        public bool IsFileTransfering
        {
            get { return this.items.Count > 0; }
        }

        public List<string> GetTransferingProjectIDsInCurrentViewer()
        {
            return new List<string>(this.items.Keys);
        }

        /// <summary>The list shows the transfers of the outter that the filter takes; owner is the window its dialogs belong to.</summary>
        public void Initialize(IFileOutter outter, ESBasic.Func<ITransferingProject, bool> filter, Window owner)
        {
            this.fileOutter = outter;
            this.projectFilter = filter;
            this.ownerWindow = owner;
            foreach (IFileTransferingEvents events in new[] { this.fileOutter.FileSendingEvents, this.fileOutter.FileReceivingEvents })
            {
                events.FileTransStarted += project => this.OnUI(project, () =>
                {
                    this.AddItem((TransferingProject)project);
                    this.FileTransStarted?.Invoke(project.ProjectName, project.IsSender);
                });
                events.FileResumedTransStarted += project => this.OnUI(project, () => this.FileResumedTransStarted?.Invoke(project.ProjectName, project.IsSender));
                events.FileTransProgress += (projectID, total, transferred) => this.GetItem(projectID)?.ReportProgress(total, transferred);
                events.FileTransCompleted += project => this.OnUI(project, () =>
                {
                    TransferingProject done = (TransferingProject)project;
                    this.RemoveItem(project);
                    this.FileTransCompleted?.Invoke(done.ProjectName, done.IsSender, done.IsSender ? done.OriginPath : done.LocalSavePath, NetServer.IsServerUser(done.IsSender ? done.DestUserID : done.SenderID));
                    this.CreatFileTransEvent?.Invoke(done);
                    this.OnItemEnded();
                });
                events.FileTransDisruptted += (project, type, cause) => this.OnUI(project, () =>
                {
                    this.RemoveItem(project);
                    this.FileTransDisruptted?.Invoke(project.ProjectName, project.IsSender, type, cause);
                    this.OnItemEnded();
                });
            }
        }

        /// <summary>What the outter reports runs on the UI thread, for the projects the filter takes.</summary>
        private void OnUI(ITransferingProject project, System.Action action)
        {
            if (!this.closed && (this.projectFilter == null || this.projectFilter(project)))
            {
                DelegateRunner.RunAction(action);
            }
        }

        private TransferItemControl GetItem(string projectID)
        {
            lock (this.items)
            {
                TransferItemControl item;
                return this.items.TryGetValue(projectID, out item) ? item : null;
            }
        }

        /// <summary>A started transfer (a received one counts as accepted) with its cancel button.</summary>
        private void AddItem(TransferingProject project)
        {
            if (this.GetItem(project.ProjectID) != null)
            {
                return;
            }
            TransferItemControl item = new TransferItemControl();
            item.BindProject(project, false, true, this.ownerWindow);
            item.AddActionRequested((control, projectID, isSend) => this.fileOutter.CancelTransfering(projectID));
            item.AddAcceptRequested((sent, control) => this.BeginSendFileEvent?.Invoke(sent));
            lock (this.items)
            {
                this.items[project.ProjectID] = item;
            }
            this.itemsPanel.Children.Add(item);
        }

        /// <summary>Lists a transfer the owner has just begun (or restored), before the outter reports its start.</summary>
        public void AddFileProjectTransfering(string screenKey, string projectID, bool isHistory, bool dockToBottom)
        {
            TransferingProject project = this.fileOutter.GetTransferingProject(projectID);
            if (project != null)
            {
                this.AddItem(project);
            }
        }

        /// <summary>The owner is closing: what the outter reports is no longer shown.</summary>
        public void Close()
        {
            this.closed = true;
        }

        private void RemoveItem(ITransferingProject project)
        {
            TransferItemControl item = this.GetItem(project.ProjectID);
            if (item != null)
            {
                lock (this.items)
                {
                    this.items.Remove(project.ProjectID);
                }
                this.itemsPanel.Children.Remove(item);
            }
        }

        private void OnItemEnded()
        {
            if (this.items.Count == 0)
            {
                this.AllTaskFinished?.Invoke();
            }
        }
    }
}
