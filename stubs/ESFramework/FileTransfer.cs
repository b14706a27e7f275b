// Stand-in for ESPlus's file transfer and ESFramework.Boost's transfer helpers (served by no
// registry): a file or a folder (sent as a zip) offered to a user, or to the server as an offline
// file, and sent in pieces over the Rapid engine's connection to the server stand-in, with the
// frames FileOffer, FileResponse, FileData and FileCancel of Wire.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using ESBasic;
using ESFramework;
using ESFramework.Wire;
using ESPlus.Application.FileTransfering;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.FileTransceiver;
using ESPlus.Rapid;
using ESPlus.Serialization;

namespace ESFramework
{
    /// <summary>The server as a party of a transfer: the destination of an offline file.</summary>
    public static class NetServer
    {
        public const string ServerUserID = "_NetServer";

        public static bool IsServerUser(string userID)
        {
            return userID == ServerUserID;
        }
    }

    /// <summary>The kinds of chat message (ChatMessageRecord.ChatMessageType).</summary>
    public enum ChatMessageType
    {
        Text = 0,
    }
}

namespace ESPlus.FileTransceiver
{
    public enum FileTransDisrupttedType
    {
        ActiveCancel,
        DestCancel,
        DestOffline,
        SelfOffline,
        RejectAccepting,
        InnerError,
        NetworkSpeedSlow,
    }

    public interface ITransferingProject
    {
        string ProjectID { get; }
        string ProjectName { get; }
        bool IsSender { get; }
    }

    /// <summary>One file or folder being sent or received.</summary>
    public class TransferingProject : ITransferingProject
    {
        public string ProjectID { get; set; }
        public string ProjectName { get; set; }
        public string Comment { get; set; }
        public string OriginPath { get; set; }
        public string LocalSavePath { get; set; }
        public string SenderID { get; set; }
        public string DestUserID { get; set; }
        public bool IsSender { get; set; }
        public bool IsFolder { get; set; }
        public ulong TotalSize { get; set; }

        /// <summary>The data to send when it comes from a stream rather than from OriginPath.</summary>
        public Stream OriginStream { get; set; }

        /// <summary>The file whose bytes go over the wire: the file itself, or a folder's zip.</summary>
        internal string DataPath;
        internal int FragmentSize;
        internal FileStream Writing;
        internal ulong Transferred;
        internal volatile bool Stopped;
    }

    public class SendingFileParas
    {
        public SendingFileParas(int fragmentSize, int sendingSpanInMSecs)
        {
            this.FragmentSize = fragmentSize;
            this.SendingSpanInMSecs = sendingSpanInMSecs;
        }

        /// <summary>How many bytes go in one piece.</summary>
        public int FragmentSize { get; private set; }

        /// <summary>A pause between two pieces; this stand-in sends them back to back.</summary>
        public int SendingSpanInMSecs { get; private set; }
    }

    internal class FileTransferingEvents : IFileTransferingEvents
    {
        public event CbGeneric<ITransferingProject> FileTransStarted;
        public event CbGeneric<ITransferingProject> FileTransCompleted;
        public event CbGeneric<ITransferingProject, FileTransDisrupttedType, string> FileTransDisruptted;
        public event CbGeneric<string, ulong, ulong> FileTransProgress;

        // This stand-in neither pauses nor resumes a transfer.
        public event CbGeneric<ITransferingProject> FileResumedTransStarted { add { } remove { } }
        public event CbGeneric<ITransferingProject> FileTransPaused { add { } remove { } }

        internal void OnStarted(TransferingProject project)
        {
            this.FileTransStarted?.Invoke(project);
        }

        internal void OnCompleted(TransferingProject project)
        {
            this.FileTransCompleted?.Invoke(project);
        }

        internal void OnDisruptted(TransferingProject project, FileTransDisrupttedType type, string cause)
        {
            this.FileTransDisruptted?.Invoke(project, type, cause);
        }

        internal void OnProgress(TransferingProject project)
        {
            this.FileTransProgress?.Invoke(project.ProjectID, project.TotalSize, project.Transferred);
        }
    }
}

namespace ESPlus.Application.FileTransfering
{
    /// <summary>What happens to the transfers of one direction.</summary>
    public interface IFileTransferingEvents
    {
        event CbGeneric<ITransferingProject> FileTransStarted;
        event CbGeneric<ITransferingProject> FileTransCompleted;
        event CbGeneric<ITransferingProject, FileTransDisrupttedType, string> FileTransDisruptted;

        /// <summary>Project ID, total size, bytes transferred so far.</summary>
        event CbGeneric<string, ulong, ulong> FileTransProgress;
        event CbGeneric<ITransferingProject> FileResumedTransStarted;
        event CbGeneric<ITransferingProject> FileTransPaused;
    }
}

namespace ESPlus.Application.FileTransfering.Passive
{
    public interface IFileOutter
    {
        IFileTransferingEvents FileSendingEvents { get; }
        IFileTransferingEvents FileReceivingEvents { get; }

        /// <summary>The receiver agreed to take a file I offered, or refused it.</summary>
        event CbGeneric<ITransferingProject, bool> FileResponseReceived;

        /// <summary>A file was offered to me; it waits for BeginReceiveFile or RejectFile.</summary>
        event CbGeneric<TransferingProject> FileRequestReceived;

        /// <summary>Offers a file or folder to a user (null: to the server, as an offline file).</summary>
        void BeginSendFile(string accepterID, string filePath, string comment, SendingFileParas paras, out string projectID);

        /// <summary>Takes an offered file into savePath: a directory (the file keeps its name) or the file's own path.</summary>
        void BeginReceiveFile(string projectID, string savePath);

        void RejectFile(string projectID);

        void CancelTransfering(string projectID);

        void CancelTransfering(string projectID, string cause);

        /// <summary>Cancels every transfer with the user.</summary>
        void CancelTransferingAbout(string userID);

        /// <summary>The project, while it is offered or transferring; else null.</summary>
        TransferingProject GetTransferingProject(string projectID);
    }
}

namespace ESPlus.Rapid
{
    internal class RapidFileOutter : IFileOutter
    {
        private const int DefaultFragmentSize = 16 * 1024;
        private readonly RapidPassiveEngine engine;
        private readonly ConcurrentDictionary<string, TransferingProject> projects = new ConcurrentDictionary<string, TransferingProject>();
        private readonly FileTransferingEvents sendingEvents = new FileTransferingEvents();
        private readonly FileTransferingEvents receivingEvents = new FileTransferingEvents();

        internal RapidFileOutter(RapidPassiveEngine engine)
        {
            this.engine = engine;
        }

        public IFileTransferingEvents FileSendingEvents { get { return this.sendingEvents; } }
        public IFileTransferingEvents FileReceivingEvents { get { return this.receivingEvents; } }

        public event CbGeneric<ITransferingProject, bool> FileResponseReceived;
        public event CbGeneric<TransferingProject> FileRequestReceived;

        public void BeginSendFile(string accepterID, string filePath, string comment, SendingFileParas paras, out string projectID)
        {
            TransferingProject project = new TransferingProject
            {
                ProjectID = Guid.NewGuid().ToString("N"),
                ProjectName = Path.GetFileName(filePath.TrimEnd(Path.DirectorySeparatorChar)),
                Comment = comment,
                OriginPath = filePath,
                SenderID = this.engine.CurrentUserID,
                DestUserID = accepterID ?? NetServer.ServerUserID,
                IsSender = true,
                IsFolder = Directory.Exists(filePath),
                DataPath = filePath,
                FragmentSize = paras != null && paras.FragmentSize > 0 ? paras.FragmentSize : DefaultFragmentSize,
            };
            if (project.IsFolder)
            {
                project.DataPath = Path.Combine(Path.GetTempPath(), project.ProjectID + ".zip");
                ZipFile.CreateFromDirectory(filePath, project.DataPath);
            }
            project.TotalSize = (ulong)new FileInfo(project.DataPath).Length;
            projectID = project.ProjectID;
            this.projects[projectID] = project;
            FileHead head = new FileHead { ProjectName = project.ProjectName, TotalSize = project.TotalSize, Comment = comment, IsFolder = project.IsFolder };
            this.engine.Send(new Frame { Kind = FrameKind.FileOffer, TargetID = accepterID, Tag = projectID, Body = CompactPropertySerializer.Default.Serialize(head) });
        }

        public void BeginReceiveFile(string projectID, string savePath)
        {
            TransferingProject project = this.GetTransferingProject(projectID);
            if (project == null || project.IsSender || project.Writing != null)
            {
                return;
            }
            bool isDir = Directory.Exists(savePath) || savePath.EndsWith(Path.DirectorySeparatorChar.ToString());
            project.LocalSavePath = isDir ? Path.Combine(savePath, project.ProjectName) : savePath;
            project.DataPath = project.IsFolder ? Path.Combine(Path.GetTempPath(), project.ProjectID + "-in.zip") : project.LocalSavePath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(project.DataPath)));
            project.Writing = new FileStream(project.DataPath, FileMode.Create, FileAccess.Write);
            this.engine.Send(new Frame { Kind = FrameKind.FileResponse, TargetID = OtherParty(project), Tag = projectID, Flag = true });
            this.receivingEvents.OnStarted(project);
        }

        public void RejectFile(string projectID)
        {
            TransferingProject project;
            if (this.projects.TryRemove(projectID, out project))
            {
                this.engine.Send(new Frame { Kind = FrameKind.FileResponse, TargetID = OtherParty(project), Tag = projectID, Flag = false });
                this.receivingEvents.OnDisruptted(project, FileTransDisrupttedType.RejectAccepting, null);
            }
        }

        public void CancelTransfering(string projectID)
        {
            this.CancelTransfering(projectID, null);
        }

        public void CancelTransfering(string projectID, string cause)
        {
            TransferingProject project = this.Stop(projectID);
            if (project == null)
            {
                return;
            }
            if (this.engine.Connected)
            {
                this.engine.Send(new Frame { Kind = FrameKind.FileCancel, TargetID = OtherParty(project), Tag = projectID, InfoType = (int)FileTransDisrupttedType.DestCancel, Body = cause == null ? null : Encoding.UTF8.GetBytes(cause) });
            }
            this.EventsOf(project).OnDisruptted(project, FileTransDisrupttedType.ActiveCancel, cause);
        }

        public void CancelTransferingAbout(string userID)
        {
            foreach (TransferingProject project in this.projects.Values)
            {
                if ((project.IsSender ? project.DestUserID : project.SenderID) == userID)
                {
                    this.CancelTransfering(project.ProjectID);
                }
            }
        }

        public TransferingProject GetTransferingProject(string projectID)
        {
            TransferingProject project;
            return projectID != null && this.projects.TryGetValue(projectID, out project) ? project : null;
        }

        /// <summary>Takes a file frame the server relayed.</summary>
        internal void OnFrame(Frame frame)
        {
            TransferingProject project = this.GetTransferingProject(frame.Tag);
            switch (frame.Kind)
            {
                case FrameKind.FileOffer:
                    FileHead head = CompactPropertySerializer.Default.Deserialize<FileHead>(frame.Body, 0);
                    project = new TransferingProject
                    {
                        ProjectID = frame.Tag,
                        ProjectName = head.ProjectName,
                        Comment = head.Comment,
                        SenderID = frame.SourceUserID ?? NetServer.ServerUserID,
                        DestUserID = this.engine.CurrentUserID,
                        IsFolder = head.IsFolder,
                        TotalSize = head.TotalSize,
                    };
                    this.projects[project.ProjectID] = project;
                    this.FileRequestReceived?.Invoke(project);
                    break;
                case FrameKind.FileResponse:
                    if (project == null || !project.IsSender)
                    {
                        return;
                    }
                    this.FileResponseReceived?.Invoke(project, frame.Flag);
                    if (!frame.Flag)
                    {
                        this.Stop(project.ProjectID);
                        this.sendingEvents.OnDisruptted(project, FileTransDisrupttedType.RejectAccepting, null);
                        return;
                    }
                    this.sendingEvents.OnStarted(project);
                    new Thread(() => this.SendData(project)) { IsBackground = true, Name = "File " + project.ProjectName }.Start();
                    break;
                case FrameKind.FileData:
                    if (project == null || project.Writing == null)
                    {
                        return;
                    }
                    project.Writing.Write(frame.Body, 0, frame.Body.Length);
                    project.Transferred += (ulong)frame.Body.Length;
                    this.receivingEvents.OnProgress(project);
                    if (frame.Flag)
                    {
                        this.Stop(project.ProjectID);
                        if (project.IsFolder)
                        {
                            ZipFile.ExtractToDirectory(project.DataPath, project.LocalSavePath, true);
                            File.Delete(project.DataPath);
                        }
                        this.receivingEvents.OnCompleted(project);
                    }
                    break;
                case FrameKind.FileCancel:
                    if (this.Stop(frame.Tag) != null)
                    {
                        this.EventsOf(project).OnDisruptted(project, (FileTransDisrupttedType)frame.InfoType, frame.Body == null ? null : Encoding.UTF8.GetString(frame.Body));
                    }
                    break;
            }
        }

        /// <summary>The connection is gone: every transfer stops.</summary>
        internal void OnDisconnected()
        {
            foreach (string projectID in this.projects.Keys)
            {
                TransferingProject project = this.Stop(projectID);
                if (project != null)
                {
                    this.EventsOf(project).OnDisruptted(project, FileTransDisrupttedType.SelfOffline, null);
                }
            }
        }

        private void SendData(TransferingProject project)
        {
            try
            {
                using (Stream source = project.OriginStream ?? File.OpenRead(project.DataPath))
                {
                    byte[] buffer = new byte[project.FragmentSize];
                    while (!project.Stopped)
                    {
                        int n = source.Read(buffer, 0, buffer.Length);
                        byte[] piece = new byte[n];
                        Array.Copy(buffer, piece, n);
                        project.Transferred += (ulong)n;
                        bool last = project.Transferred >= project.TotalSize || n == 0;
                        this.engine.Send(new Frame { Kind = FrameKind.FileData, TargetID = OtherParty(project), Tag = project.ProjectID, Body = piece, Flag = last });
                        this.sendingEvents.OnProgress(project);
                        if (last)
                        {
                            this.Stop(project.ProjectID);
                            this.sendingEvents.OnCompleted(project);
                            return;
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                if (this.Stop(project.ProjectID) != null)
                {
                    this.sendingEvents.OnDisruptted(project, FileTransDisrupttedType.InnerError, ee.Message);
                }
            }
        }

        /// <summary>Forgets the project and closes what it holds; null when it was already stopped.</summary>
        private TransferingProject Stop(string projectID)
        {
            TransferingProject project;
            if (projectID == null || !this.projects.TryRemove(projectID, out project))
            {
                return null;
            }
            project.Stopped = true;
            project.Writing?.Dispose();
            if (project.IsFolder && project.DataPath != null && project.IsSender)
            {
                File.Delete(project.DataPath);
            }
            return project;
        }

        private FileTransferingEvents EventsOf(TransferingProject project)
        {
            return project.IsSender ? this.sendingEvents : this.receivingEvents;
        }

        /// <summary>Whom the frames of the project go to: the other user, or null for the server.</summary>
        private static string OtherParty(TransferingProject project)
        {
            string other = project.IsSender ? project.DestUserID : project.SenderID;
            return NetServer.IsServerUser(other) ? null : other;
        }
    }
}

namespace ESFramework.Boost
{
    public static class FileTransHelper
    {
        /// <summary>What to tell the user when a transfer stops.</summary>
        public static string GetTipMessage4FileTransDisruptted(bool isSender, FileTransDisrupttedType disrupttedType, bool cancelledByMe)
        {
            switch (disrupttedType)
            {
                case FileTransDisrupttedType.ActiveCancel: return isSender ? "您取消了文件的发送。" : "您取消了文件的接收。";
                case FileTransDisrupttedType.DestCancel: return isSender ? "对方取消了文件的接收。" : "对方取消了文件的发送。";
                case FileTransDisrupttedType.DestOffline: return "对方已掉线，文件传输中断。";
                case FileTransDisrupttedType.SelfOffline: return "您已掉线，文件传输中断。";
                case FileTransDisrupttedType.RejectAccepting: return isSender ? "对方拒绝接收文件。" : "您拒绝接收文件。";
                case FileTransDisrupttedType.NetworkSpeedSlow: return "网络速度过慢，文件传输中断。";
                default: return "文件传输出错，已中断。";
            }
        }

        public static string GetTipMessage4FileTransDisruptted(string projectID, bool isSender, FileTransDisrupttedType disrupttedType, bool cancelledByMe)
        {
            return GetTipMessage4FileTransDisruptted(isSender, disrupttedType, cancelledByMe);
        }
    }
}

namespace ESFramework.Boost.Controls
{
    /// <summary>A view of file transfers.</summary>
    public interface IFileTransferingViewer
    {
        event CbGeneric<string, bool> FileResumedTransStarted;
        event CbGeneric<string, bool, string, bool> FileTransCompleted;
        event CbGeneric<string, bool, FileTransDisrupttedType, string> FileTransDisruptted;
        event CbGeneric<string, bool> FileTransStarted;
        event CbSimple AllTaskFinished;

        bool IsFileTransfering { get; }

        List<string> GetTransferingProjectIDsInCurrentViewer();
    }
}
