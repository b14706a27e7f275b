// Part of the chat server stand-in (stubs/ChatServer): the files a client sends to the server or
// the server sends a client, over the same connection (the frames FileOffer, FileResponse,
// FileData and FileCancel). An offline file (offered to the server with a Comment4OfflineFile
// comment, or offered to a user who is offline) is kept for its receiver, or for the members of
// its group: the receivers get its record (OfflineFileMessage / GroupOfflineFileMessage, type 2,
// its bytes served over HTTP like an image's), the group a GroupFileUploadedNotify broadcast, and
// a user who asks for GetOfflineFile gets it offered by the server; the sender hears whether it
// was taken (OfflineFileResultNotify). The network disk (queries of NDiskInfoTypes, files with a
// Comment4NDisk comment) is a folder for each user in a temporary directory of the server's own,
// removed when the server stops.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using ESFramework;
using ESFramework.Boost.NetworkDisk;
using ESFramework.Wire;
using TalkBase;

namespace ChatServer
{
    public partial class TalkHandlers
    {
        private const int FragmentSize = 16 * 1024;
        private const ulong NDiskSize = 100 * 1024 * 1024;
        private readonly Dictionary<string, ServerTransfer> transfers = new Dictionary<string, ServerTransfer>();
        private readonly Dictionary<string, List<KeptFile>> offlineFiles = new Dictionary<string, List<KeptFile>>();
        private string ndiskRoot;

        /// <summary>A file the server takes from a client (Data) or offers one (Bytes).</summary>
        private class ServerTransfer
        {
            public Session Peer;
            public FileHead Head;
            public string TargetID;
            public MemoryStream Data;
            public byte[] Bytes;
            public Action<bool> Answered;
        }

        /// <summary>An offline file kept for a user until the user takes it or refuses it.</summary>
        private class KeptFile
        {
            public string SenderID;
            public FileHead Head;
            public byte[] Bytes;
        }

        private void RegisterFiles()
        {
            this.ndiskRoot = Path.Combine(Path.GetTempPath(), "ChatServer-ndisk-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.ndiskRoot);
            this.server.Stopped += () =>
            {
                if (Directory.Exists(this.ndiskRoot))
                {
                    Directory.Delete(this.ndiskRoot, true);
                }
            };
            this.server.FileHandler = this.OnFileFrame;
            this.server.RegisterInformation(this.InfoTypes.GetOfflineFile, (s, body) => this.OfferOfflineFiles(s));
            this.server.Register(NDiskInfoTypes.GetSharedDirectory, (s, body) => this.Serialize(this.GetSharedDirectory(s.UserID, this.Deserialize<NDiskContract>(body).Path)));
            this.server.Register(NDiskInfoTypes.GetNetworkDiskState, (s, body) => this.Serialize(new NetworkDiskState { TotalSize = NDiskSize, SizeUsed = (ulong)new DirectoryInfo(this.DiskPath(s.UserID, null)).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) }));
            this.server.Register(NDiskInfoTypes.CreateDirectory, (s, body) => this.Serialize(this.OnDisk(s.UserID, this.Deserialize<NDiskContract>(body), (c, dir) => Directory.CreateDirectory(Path.Combine(dir, c.Name)))));
            this.server.Register(NDiskInfoTypes.Rename, (s, body) => this.Serialize(this.OnDisk(s.UserID, this.Deserialize<NDiskContract>(body), this.Rename)));
            this.server.Register(NDiskInfoTypes.Delete, (s, body) => this.Serialize(this.OnDisk(s.UserID, this.Deserialize<NDiskContract>(body), Delete)));
            this.server.Register(NDiskInfoTypes.Download, (s, body) => this.Serialize(this.OnDisk(s.UserID, this.Deserialize<NDiskContract>(body), (c, dir) => this.SendFromDisk(s, c))));
        }

        /// <summary>The offline files the server keeps for the user.</summary>
        public List<string> OfflineFileNames(string userID)
        {
            lock (this.locker)
            {
                List<KeptFile> kept;
                return this.offlineFiles.TryGetValue(userID, out kept) ? kept.Select(k => k.Head.ProjectName).ToList() : new List<string>();
            }
        }

        /// <summary>The user's folder of the network disk, or a path in it (relative, with either separator).</summary>
        public string DiskPath(string userID, string path)
        {
            string dir = Path.Combine(this.ndiskRoot, userID);
            Directory.CreateDirectory(dir);
            return string.IsNullOrEmpty(path) ? dir : Path.Combine(dir, path.Replace('\\', '/').Trim('/'));
        }

        private void OnFileFrame(Session session, Frame frame)
        {
            ServerTransfer transfer;
            lock (this.locker)
            {
                this.transfers.TryGetValue(frame.Tag, out transfer);
            }
            switch (frame.Kind)
            {
                case FrameKind.FileOffer:
                    // The server takes every file offered to it, or to a user who is offline.
                    transfer = new ServerTransfer { Peer = session, Head = this.Deserialize<FileHead>(frame.Body), TargetID = frame.TargetID, Data = new MemoryStream() };
                    lock (this.locker)
                    {
                        this.transfers[frame.Tag] = transfer;
                    }
                    session.Send(new Frame { Kind = FrameKind.FileResponse, SourceUserID = frame.TargetID, Tag = frame.Tag, Flag = true });
                    break;
                case FrameKind.FileData:
                    if (transfer == null || transfer.Data == null)
                    {
                        return;
                    }
                    transfer.Data.Write(frame.Body, 0, frame.Body.Length);
                    if (frame.Flag)
                    {
                        this.Forget(frame.Tag);
                        this.Received(session, transfer);
                    }
                    break;
                case FrameKind.FileResponse:
                    if (transfer == null || transfer.Bytes == null)
                    {
                        return;
                    }
                    if (!frame.Flag)
                    {
                        this.Forget(frame.Tag);
                        transfer.Answered(false);
                        return;
                    }
                    new Thread(() => this.SendData(frame.Tag, transfer)) { IsBackground = true, Name = "ChatServer file " + transfer.Head.ProjectName }.Start();
                    break;
                case FrameKind.FileCancel:
                    this.Forget(frame.Tag);
                    break;
            }
        }

        private ServerTransfer Forget(string projectID)
        {
            lock (this.locker)
            {
                ServerTransfer transfer;
                if (projectID != null && this.transfers.TryGetValue(projectID, out transfer))
                {
                    this.transfers.Remove(projectID);
                    return transfer;
                }
                return null;
            }
        }

        /// <summary>Offers the bytes to the client as the server (no source); answered tells whether the client took them all or refused them.</summary>
        private void Offer(Session session, FileHead head, byte[] bytes, Action<bool> answered)
        {
            string projectID = Guid.NewGuid().ToString("N");
            lock (this.locker)
            {
                this.transfers[projectID] = new ServerTransfer { Peer = session, Head = head, Bytes = bytes, Answered = answered };
            }
            session.Send(new Frame { Kind = FrameKind.FileOffer, Tag = projectID, Body = this.Serialize(head) });
        }

        private void SendData(string projectID, ServerTransfer transfer)
        {
            int offset = 0;
            do
            {
                lock (this.locker)
                {
                    if (!this.transfers.ContainsKey(projectID))
                    {
                        return; // cancelled
                    }
                }
                int n = Math.Min(FragmentSize, transfer.Bytes.Length - offset);
                byte[] piece = new byte[n];
                Array.Copy(transfer.Bytes, offset, piece, 0, n);
                offset += n;
                transfer.Peer.Send(new Frame { Kind = FrameKind.FileData, Tag = projectID, Body = piece, Flag = offset >= transfer.Bytes.Length });
            }
            while (offset < transfer.Bytes.Length);
            if (this.Forget(projectID) != null)
            {
                transfer.Answered(true);
            }
        }

        /// <summary>A file has come whole: it goes to the sender's network disk, or is kept as an offline file.</summary>
        private void Received(Session session, ServerTransfer transfer)
        {
            byte[] bytes = transfer.Data.ToArray();
            NDiskParameters ndisk = Comment4NDisk.Parse(transfer.Head.Comment);
            if (ndisk != null)
            {
                string path = this.DiskPath(session.UserID, ndisk.RemotePath);
                if (transfer.Head.IsFolder)
                {
                    new ZipArchive(new MemoryStream(bytes)).ExtractToDirectory(path, true);
                }
                else
                {
                    File.WriteAllBytes(path, bytes);
                }
                return;
            }
            string accepterID = transfer.TargetID ?? Comment4OfflineFile.ParseUserID(transfer.Head.Comment);
            if (accepterID == null)
            {
                return;
            }
            string guid = Comment4OfflineFile.ParseGuID(transfer.Head.Comment);
            ChatMessageRecord record = new ChatMessageRecord(session.UserID, accepterID, false, 2, null, null);
            record.GUID = string.IsNullOrEmpty(guid) ? record.GUID : guid;
            record.ContentString = transfer.Head.ProjectName;
            record.SourceFileSize = bytes.Length;
            record.SourceFileUrl = this.FileUrl + record.GUID;
            lock (this.locker)
            {
                this.files[record.GUID] = bytes;
            }
            GroupRecord group = this.server.Store.GetGroup(accepterID);
            if (group != null)
            {
                // The members get the record as a group chat, the group the broadcast of its name.
                record.IsGroupChat = true;
                this.RelayRecord(session, this.InfoTypes.GroupOfflineFileMessage, this.Serialize(record));
                this.server.Broadcast(group.GroupID, session.UserID, session.ClientType, this.InfoTypes.GroupFileUploadedNotify, Encoding.UTF8.GetBytes(transfer.Head.ProjectName), null);
                return;
            }
            lock (this.locker)
            {
                if (!this.offlineFiles.ContainsKey(accepterID))
                {
                    this.offlineFiles[accepterID] = new List<KeptFile>();
                }
                this.offlineFiles[accepterID].Add(new KeptFile { SenderID = session.UserID, Head = transfer.Head, Bytes = bytes });
            }
            this.RelayRecord(session, this.InfoTypes.OfflineFileMessage, this.Serialize(record));
        }

        /// <summary>Offers the user each offline file kept for it; taken or refused, it is no more kept and its sender is told.</summary>
        private void OfferOfflineFiles(Session session)
        {
            List<KeptFile> kept;
            lock (this.locker)
            {
                if (!this.offlineFiles.TryGetValue(session.UserID, out kept))
                {
                    return;
                }
                kept = kept.ToList();
            }
            foreach (KeptFile file in kept)
            {
                this.Offer(session, file.Head, file.Bytes, accepted =>
                {
                    lock (this.locker)
                    {
                        this.offlineFiles[session.UserID].Remove(file);
                    }
                    OfflineFileResultNotifyContract result = new OfflineFileResultNotifyContract(session.UserID, file.Head.ProjectName, accepted);
                    this.server.SendInformation(file.SenderID, null, ClientType.Windows, this.InfoTypes.OfflineFileResultNotify, this.Serialize(result));
                });
            }
        }

        /// <summary>Does the network-disk request in the user's folder at its path; a failure is the answer's message.</summary>
        private OperationResult OnDisk(string userID, NDiskContract contract, Action<NDiskContract, string> action)
        {
            try
            {
                action(contract, this.DiskPath(userID, contract.Path));
                return new OperationResult { Succeed = true };
            }
            catch (Exception ee)
            {
                return new OperationResult { Succeed = false, ErrorMessage = ee.Message };
            }
        }

        private SharedDirectory GetSharedDirectory(string userID, string path)
        {
            DirectoryInfo dir = new DirectoryInfo(this.DiskPath(userID, path));
            if (!dir.Exists)
            {
                return new SharedDirectory { Valid = false, Exception = "No such directory: " + path };
            }
            return new SharedDirectory
            {
                Valid = true,
                DirectoryPath = path ?? "",
                SubDirectorys = dir.GetDirectories().OrderBy(d => d.Name).Select(d => new DirectoryDetail { Name = d.Name, CreateTime = d.CreationTime }).ToList(),
                FileList = dir.GetFiles().OrderBy(f => f.Name).Select(f => new FileDetail { Name = f.Name, Size = f.Length, CreateTime = f.CreationTime }).ToList(),
            };
        }

        private void Rename(NDiskContract contract, string dir)
        {
            if (contract.IsFile)
            {
                File.Move(Path.Combine(dir, contract.Name), Path.Combine(dir, contract.NewName));
            }
            else
            {
                Directory.Move(Path.Combine(dir, contract.Name), Path.Combine(dir, contract.NewName));
            }
        }

        private static void Delete(NDiskContract contract, string dir)
        {
            foreach (string name in contract.FileList ?? new List<string>())
            {
                File.Delete(Path.Combine(dir, name));
            }
            foreach (string name in contract.DirectoryList ?? new List<string>())
            {
                Directory.Delete(Path.Combine(dir, name), true);
            }
        }

        /// <summary>Offers the file or folder (as a zip) at the path to the client, which its NDiskPassiveHandler takes into LocalPath.</summary>
        private void SendFromDisk(Session session, NDiskContract contract)
        {
            string path = this.DiskPath(session.UserID, contract.Path);
            byte[] bytes;
            if (contract.IsFile)
            {
                bytes = File.ReadAllBytes(path);
            }
            else
            {
                MemoryStream zip = new MemoryStream();
                ZipFile.CreateFromDirectory(path, zip);
                bytes = zip.ToArray();
            }
            FileHead head = new FileHead { ProjectName = Path.GetFileName(path), TotalSize = (ulong)bytes.Length, IsFolder = !contract.IsFile, Comment = Comment4NDisk.BuildComment(contract.OwnerID, contract.NetDiskID, contract.Path, contract.LocalPath) };
            this.Offer(session, head, bytes, accepted => { });
        }
    }
}
