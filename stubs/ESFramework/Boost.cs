// Stand-in for ESFramework.Boost's network disk and dynamic groups (served by no registry): the
// disk is kept by the server stand-in (stubs/ChatServer), asked through queries of the
// NDiskInfoTypes, and its files go both ways through the file outter with a Comment4NDisk comment.
using System;
using System.Collections.Generic;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.FileTransceiver;
using ESPlus.Serialization;

namespace ESFramework.Boost.NetworkDisk
{
    /// <summary>The query types of the network disk, answered by the server.</summary>
    public static class NDiskInfoTypes
    {
        public const int GetSharedDirectory = 9001;
        public const int GetNetworkDiskState = 9002;
        public const int CreateDirectory = 9003;
        public const int Rename = 9004;
        public const int Delete = 9005;
        public const int Download = 9006;
    }

    /// <summary>A network-disk request: whose disk, which one, and the path and names it is about.</summary>
    public class NDiskContract
    {
        public string OwnerID { get; set; }
        public string NetDiskID { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public string NewName { get; set; }
        public bool IsFile { get; set; }
        public List<string> FileList { get; set; }
        public List<string> DirectoryList { get; set; }

        /// <summary>Where a download goes on the asking client.</summary>
        public string LocalPath { get; set; }
    }

    /// <summary>What the comment of a network-disk transfer tells.</summary>
    public class NDiskParameters
    {
        public string OwnerID { get; set; }
        public string NetDiskID { get; set; }
        public string RemotePath { get; set; }
        public string LocalPath { get; set; }
    }

    public static class Comment4NDisk
    {
        private const string Prefix = "NDisk|";

        public static string BuildComment(string ownerID, string netDiskID, string remotePath, string localPath)
        {
            return Prefix + string.Join("|", ownerID, netDiskID, remotePath, localPath);
        }

        /// <summary>The parameters; null when the comment is no network-disk comment.</summary>
        public static NDiskParameters Parse(string comment)
        {
            if (comment == null || !comment.StartsWith(Prefix))
            {
                return null;
            }
            string[] parts = comment.Substring(Prefix.Length).Split('|', 4);
            return new NDiskParameters { OwnerID = parts[0], NetDiskID = parts[1], RemotePath = parts[2], LocalPath = parts[3] };
        }
    }

    public class SharedDirectory
    {
        public bool Valid { get; set; }

        /// <summary>Why the directory could not be read.</summary>
        public string Exception { get; set; }

        /// <summary>Null when the listing is the drive list.</summary>
        public string DirectoryPath { get; set; }
        public List<DiskDrive> DriveList { get; set; } = new List<DiskDrive>();
        public List<DirectoryDetail> SubDirectorys { get; set; } = new List<DirectoryDetail>();
        public List<FileDetail> FileList { get; set; } = new List<FileDetail>();
    }

    public class DiskDrive : IComparable<DiskDrive>
    {
        public string Name { get; set; }
        public string VolumeLabel { get; set; }
        public ulong AvailableFreeSpace { get; set; }
        public ulong TotalSize { get; set; }

        public int CompareTo(DiskDrive other)
        {
            return string.CompareOrdinal(this.Name, other == null ? null : other.Name);
        }
    }

    public class DirectoryDetail
    {
        public string Name { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public class FileDetail
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public class NetworkDiskState
    {
        public ulong TotalSize { get; set; }
        public ulong SizeUsed { get; set; }
    }

    public class OperationResult
    {
        public bool Succeed { get; set; }
        public string ErrorMessage { get; set; }
    }
}

namespace ESFramework.Boost.NetworkDisk.Passive
{
    public interface INDiskOutter
    {
        /// <summary>The listing of a directory; a null path asks for the top level.</summary>
        SharedDirectory GetSharedDirectory(string ownerID, string netDiskID, string dirPath);

        NetworkDiskState GetNetworkDiskState(string netDiskID);

        void CreateDirectory(string ownerID, string netDiskID, string parentDirPath, string newDirName);

        OperationResult Rename(string ownerID, string netDiskID, string parentDirPath, bool isFile, string oldName, string newName);

        OperationResult Delete(string ownerID, string netDiskID, string sourceParentDirPath, List<string> filesBeDeleted, List<string> directoriesBeDeleted);

        /// <summary>Sends a local file to the disk; the file outter's events follow it.</summary>
        void Upload(string ownerID, string netDiskID, string localFilePath, string remoteFilePath);

        /// <summary>Asks the server to send a file or folder of the disk, which the NDiskPassiveHandler takes.</summary>
        OperationResult Download(string ownerID, string netDiskID, string remotePath, string localSavePath, bool isFile);
    }

    public class NDiskOutter : INDiskOutter
    {
        private readonly IFileOutter fileOutter;
        private readonly ICustomizeOutter customizeOutter;

        public NDiskOutter(IFileOutter fileOutter, ICustomizeOutter customizeOutter)
        {
            this.fileOutter = fileOutter;
            this.customizeOutter = customizeOutter;
        }

        public SharedDirectory GetSharedDirectory(string ownerID, string netDiskID, string dirPath)
        {
            return this.Query<SharedDirectory>(NDiskInfoTypes.GetSharedDirectory, new NDiskContract { OwnerID = ownerID, NetDiskID = netDiskID, Path = dirPath });
        }

        public NetworkDiskState GetNetworkDiskState(string netDiskID)
        {
            return this.Query<NetworkDiskState>(NDiskInfoTypes.GetNetworkDiskState, new NDiskContract { NetDiskID = netDiskID });
        }

        public void CreateDirectory(string ownerID, string netDiskID, string parentDirPath, string newDirName)
        {
            this.Query<OperationResult>(NDiskInfoTypes.CreateDirectory, new NDiskContract { OwnerID = ownerID, NetDiskID = netDiskID, Path = parentDirPath, Name = newDirName });
        }

        public OperationResult Rename(string ownerID, string netDiskID, string parentDirPath, bool isFile, string oldName, string newName)
        {
            return this.Query<OperationResult>(NDiskInfoTypes.Rename, new NDiskContract { OwnerID = ownerID, NetDiskID = netDiskID, Path = parentDirPath, IsFile = isFile, Name = oldName, NewName = newName });
        }

        public OperationResult Delete(string ownerID, string netDiskID, string sourceParentDirPath, List<string> filesBeDeleted, List<string> directoriesBeDeleted)
        {
            return this.Query<OperationResult>(NDiskInfoTypes.Delete, new NDiskContract { OwnerID = ownerID, NetDiskID = netDiskID, Path = sourceParentDirPath, FileList = filesBeDeleted, DirectoryList = directoriesBeDeleted });
        }

        public void Upload(string ownerID, string netDiskID, string localFilePath, string remoteFilePath)
        {
            string projectID;
            this.fileOutter.BeginSendFile(null, localFilePath, Comment4NDisk.BuildComment(ownerID, netDiskID, remoteFilePath, localFilePath), null, out projectID);
        }

        public OperationResult Download(string ownerID, string netDiskID, string remotePath, string localSavePath, bool isFile)
        {
            return this.Query<OperationResult>(NDiskInfoTypes.Download, new NDiskContract { OwnerID = ownerID, NetDiskID = netDiskID, Path = remotePath, IsFile = isFile, LocalPath = localSavePath });
        }

        private T Query<T>(int informationType, NDiskContract contract)
        {
            byte[] reply = this.customizeOutter.Query(informationType, CompactPropertySerializer.Default.Serialize(contract));
            return CompactPropertySerializer.Default.Deserialize<T>(reply, 0);
        }
    }

    /// <summary>A browser of a network disk (the client's control implements it); nothing calls it through this interface.</summary>
    public interface INDiskBrowser
    {
    }

    /// <summary>Takes the network-disk files the server sends (downloads) into the local path their comment names.</summary>
    public class NDiskPassiveHandler
    {
        private IFileOutter fileOutter;

        /// <summary>The second argument is the local folder others may browse; this stand-in shares none.</summary>
        public void Initialize(IFileOutter fileOutter, string sharedRootPath)
        {
            this.fileOutter = fileOutter;
            fileOutter.FileRequestReceived += this.OnFileRequestReceived;
        }

        private void OnFileRequestReceived(TransferingProject project)
        {
            NDiskParameters parameters = Comment4NDisk.Parse(project.Comment);
            if (parameters != null && !string.IsNullOrEmpty(parameters.LocalPath))
            {
                this.fileOutter.BeginReceiveFile(project.ProjectID, parameters.LocalPath);
            }
        }
    }
}

namespace ESFramework.Boost.DynamicGroup.Passive
{
    /// <summary>The client's side of the server's dynamic groups; set up once logged on.</summary>
    public class DynamicGroupOutter
    {
        public string CurrentUserID { get; private set; }

        public void Initialize(string currentUserID)
        {
            this.CurrentUserID = currentUserID;
        }
    }
}
