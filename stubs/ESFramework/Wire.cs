// Stand-in for ESFramework's own network protocol (served by no registry): a wire format of this
// stand-in's own, shared by the client engine (RapidPassiveEngine) and the server stand-in
// (stubs/ChatServer). Each frame is an int32 length, then its fields in a fixed order.
using System;
using System.IO;
using System.Text;

namespace ESFramework.Wire
{
    public enum FrameKind : byte
    {
        /// <summary>Client to server: SourceUserID and Tag (the password hash). Answered by LogonReply.</summary>
        Logon = 1,
        /// <summary>Server to client: InfoType is the LogonResult, Tag the FailureCause.</summary>
        LogonReply,
        /// <summary>Custom information (CustomizeOutter.Send); TargetID null means the server.</summary>
        Information,
        /// <summary>A query that waits for the QueryReply of the same ID.</summary>
        Query,
        QueryReply,
        /// <summary>SendMessage; Flag asks for an echo to the sender's other devices.</summary>
        Message,
        /// <summary>Server to client: the user's own message sent from another device; TargetID is its destination.</summary>
        EchoMessage,
        /// <summary>A group broadcast; TargetID is the group.</summary>
        Broadcast,
        /// <summary>Server to client: a NoticeType in InfoType.</summary>
        Notice,
        /// <summary>Client to server: which devices of mine are online; the QueryReply body holds one byte each.</summary>
        GetMyDevices,
        /// <summary>A file offered to TargetID (null: to the server); Tag is the project ID, Body a FileHead.</summary>
        FileOffer,
        /// <summary>The receiver's answer to a FileOffer, to the sender; Flag tells whether it agreed.</summary>
        FileResponse,
        /// <summary>A piece of the file, in order; Flag marks the last.</summary>
        FileData,
        /// <summary>The other side stopped the transfer; InfoType is the FileTransDisrupttedType it reports.</summary>
        FileCancel,
    }

    /// <summary>What a FileOffer tells of the file.</summary>
    public class FileHead
    {
        public string ProjectName { get; set; }
        public ulong TotalSize { get; set; }
        public string Comment { get; set; }
        /// <summary>The data is a zip of the folder ProjectName.</summary>
        public bool IsFolder { get; set; }
    }

    public enum NoticeType
    {
        BeingPushedOut,
        BeingKickedOut,
        MyDeviceOnline,
        MyDeviceOffline,
        ContactsOffline,
    }

    public class Frame
    {
        public FrameKind Kind { get; set; }
        public int ID { get; set; }
        public int InfoType { get; set; }
        public ClientType ClientType { get; set; }
        public bool Flag { get; set; }
        public string SourceUserID { get; set; }
        public string TargetID { get; set; }
        public string Tag { get; set; }
        public byte[] Body { get; set; }

        /// <summary>Writes the frame whole; callers that share a stream lock around it.</summary>
        public void WriteTo(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(0);
            w.Write((byte)this.Kind);
            w.Write(this.ID);
            w.Write(this.InfoType);
            w.Write((int)this.ClientType);
            w.Write(this.Flag);
            WriteString(w, this.SourceUserID);
            WriteString(w, this.TargetID);
            WriteString(w, this.Tag);
            WriteBytes(w, this.Body);
            w.Flush();
            byte[] buffer = ms.GetBuffer();
            BitConverter.TryWriteBytes(new Span<byte>(buffer, 0, 4), (int)ms.Length - 4);
            stream.Write(buffer, 0, (int)ms.Length);
            stream.Flush();
        }

        /// <summary>Reads one frame; null when the stream ends.</summary>
        public static Frame ReadFrom(Stream stream)
        {
            byte[] head = new byte[4];
            if (!ReadExactly(stream, head))
            {
                return null;
            }
            byte[] data = new byte[BitConverter.ToInt32(head, 0)];
            if (!ReadExactly(stream, data))
            {
                return null;
            }
            BinaryReader r = new BinaryReader(new MemoryStream(data));
            Frame frame = new Frame();
            frame.Kind = (FrameKind)r.ReadByte();
            frame.ID = r.ReadInt32();
            frame.InfoType = r.ReadInt32();
            frame.ClientType = (ClientType)r.ReadInt32();
            frame.Flag = r.ReadBoolean();
            frame.SourceUserID = ReadString(r);
            frame.TargetID = ReadString(r);
            frame.Tag = ReadString(r);
            frame.Body = ReadBytes(r);
            return frame;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int n = stream.Read(buffer, offset, buffer.Length - offset);
                if (n <= 0)
                {
                    return false;
                }
                offset += n;
            }
            return true;
        }

        private static void WriteString(BinaryWriter w, string s)
        {
            WriteBytes(w, s == null ? null : Encoding.UTF8.GetBytes(s));
        }

        private static string ReadString(BinaryReader r)
        {
            byte[] b = ReadBytes(r);
            return b == null ? null : Encoding.UTF8.GetString(b);
        }

        // -1 stands for null, so a null body and an empty one stay apart.
        private static void WriteBytes(BinaryWriter w, byte[] b)
        {
            w.Write(b == null ? -1 : b.Length);
            if (b != null)
            {
                w.Write(b);
            }
        }

        private static byte[] ReadBytes(BinaryReader r)
        {
            int length = r.ReadInt32();
            return length < 0 ? null : r.ReadBytes(length);
        }
    }
}
