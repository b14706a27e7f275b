// Stand-in for ESPlus's Rapid passive engine (served by no registry): logs on to the chat server
// stand-in (stubs/ChatServer) over TCP with the frames of Wire.cs, sends, queries and relays
// through it, hands what the server pushes to the ICustomizeHandler and the engine's events, and
// logs on again after the connection drops.
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ESBasic;
using ESFramework;
using ESFramework.Wire;
using ESPlus.Application.Basic;
using ESPlus.Application.Contacts;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.FileTransfering.Passive;

namespace ESPlus.Rapid
{
    public partial interface IRapidPassiveEngine
    {
        ICustomizeOutter CustomizeOutter { get; }
        IBasicOutter BasicOutter { get; }
        IContactsOutter ContactsOutter { get; }
        IFileOutter FileOutter { get; }

        /// <summary>A message relayed to me: source user, its client type, information type, body, tag.</summary>
        event CbGeneric<string, ClientType, int, byte[], string> MessageReceived;

        /// <summary>My own message sent from another device: its client type, destination, information type, body, tag.</summary>
        event CbGeneric<ClientType, string, int, byte[], string> EchoMessageReceived;

        event CbGeneric ConnectionInterrupted;

        event CbGeneric<LogonResponse> RelogonCompleted;

        /// <summary>Sends a message to a user, or to the server when the target is null.</summary>
        void SendMessage(string targetUserID, int informationType, byte[] message, string tag, bool echo, CbGeneric<bool> sentCallback);

        /// <summary>The same; the fragment size is how big a piece the sender cuts, which this stand-in sends whole.</summary>
        void SendMessage(string targetUserID, int informationType, byte[] message, string tag, int fragmentSize, bool echo, CbGeneric<bool> sentCallback);
    }

    internal class RapidPassiveEngine : IRapidPassiveEngine
    {
        private readonly object sendLock = new object();
        private readonly ConcurrentDictionary<int, TaskCompletionSource<byte[]>> pendingQueries = new ConcurrentDictionary<int, TaskCompletionSource<byte[]>>();
        private int lastQueryID;
        private TcpClient tcpClient;
        private NetworkStream stream;
        private string password;
        private string serverIP;
        private int serverPort;
        private ICustomizeHandler customizeHandler;
        private readonly RapidCustomizeOutter customizeOutter;
        private readonly RapidBasicOutter basicOutter;
        private readonly RapidContactsOutter contactsOutter;
        private readonly RapidFileOutter fileOutter;

        public RapidPassiveEngine()
        {
            this.customizeOutter = new RapidCustomizeOutter(this);
            this.basicOutter = new RapidBasicOutter(this);
            this.contactsOutter = new RapidContactsOutter(this);
            this.fileOutter = new RapidFileOutter(this);
        }

        public string CurrentUserID { get; private set; }
        public ClientType CurrentClientType { get { return ClientType.Linux; } }
        public bool Connected { get; private set; }
        public bool IsClosed { get; private set; }
        public bool SecurityLogEnabled { get; set; }
        public ICustomizeOutter CustomizeOutter { get { return this.customizeOutter; } }
        public IBasicOutter BasicOutter { get { return this.basicOutter; } }
        public IContactsOutter ContactsOutter { get { return this.contactsOutter; } }
        public IFileOutter FileOutter { get { return this.fileOutter; } }

        /// <summary>How long a query waits for its reply.</summary>
        public int QueryTimeoutSeconds { get; set; } = 30;

        public event CbGeneric<string, ClientType, int, byte[], string> MessageReceived;
        public event CbGeneric<ClientType, string, int, byte[], string> EchoMessageReceived;
        public event CbGeneric ConnectionInterrupted;
        public event CbGeneric<LogonResponse> RelogonCompleted;

        public LogonResponse Initialize(string userID, string logonPassword, string serverIPAddress, int serverPort, ICustomizeHandler customizeHandler)
        {
            this.CurrentUserID = userID;
            this.password = logonPassword;
            this.serverIP = serverIPAddress;
            this.serverPort = serverPort;
            this.customizeHandler = customizeHandler;
            this.IsClosed = false;
            bool answered;
            return this.Logon(out answered);
        }

        /// <summary>Connects and logs on; answered tells whether the server gave the response.</summary>
        private LogonResponse Logon(out bool answered)
        {
            answered = false;
            this.Disconnect();
            TcpClient client = new TcpClient();
            Frame reply;
            try
            {
                client.Connect(this.serverIP, this.serverPort);
                NetworkStream s = client.GetStream();
                new Frame { Kind = FrameKind.Logon, SourceUserID = this.CurrentUserID, Tag = this.password, ClientType = this.CurrentClientType }.WriteTo(s);
                reply = Frame.ReadFrom(s);
            }
            catch (Exception ee)
            {
                client.Dispose();
                return new LogonResponse(LogonResult.Failure, ee.Message);
            }
            if (reply == null || reply.Kind != FrameKind.LogonReply)
            {
                client.Dispose();
                return new LogonResponse(LogonResult.Failure, "The server closed the connection.");
            }
            answered = true;
            LogonResponse response = new LogonResponse((LogonResult)reply.InfoType, reply.Tag);
            if (response.LogonResult == LogonResult.Failure || response.LogonResult == LogonResult.VersionMismatched || response.LogonResult == LogonResult.HadLoggedOn)
            {
                client.Dispose();
                return response;
            }
            this.tcpClient = client;
            this.stream = client.GetStream();
            this.Connected = true;
            NetworkStream readStream = this.stream;
            new Thread(() => this.ReadLoop(readStream)) { IsBackground = true, Name = "RapidPassiveEngine " + this.CurrentUserID }.Start();
            return response;
        }

        private void ReadLoop(NetworkStream readStream)
        {
            // Replies to queries are taken here; the rest goes, in order, to a thread of its own, so
            // that a handler may itself query the server and wait for the reply.
            BlockingCollection<Frame> inbox = new BlockingCollection<Frame>();
            new Thread(() =>
            {
                foreach (Frame received in inbox.GetConsumingEnumerable())
                {
                    this.Handle(received);
                }
            }) { IsBackground = true, Name = "RapidPassiveEngine handlers " + this.CurrentUserID }.Start();
            while (true)
            {
                Frame frame;
                try
                {
                    frame = Frame.ReadFrom(readStream);
                }
                catch (Exception)
                {
                    frame = null;
                }
                if (frame == null)
                {
                    break;
                }
                if (frame.Kind == FrameKind.QueryReply)
                {
                    this.Handle(frame);
                }
                else
                {
                    inbox.Add(frame);
                }
            }
            inbox.CompleteAdding();
            if (readStream != this.stream)
            {
                return;
            }
            this.Connected = false;
            this.FailPendingQueries();
            this.fileOutter.OnDisconnected();
            if (this.IsClosed)
            {
                return;
            }
            this.ConnectionInterrupted?.Invoke();
            this.Relogon();
        }

        // Tries again every two seconds until the server answers the logon or the engine is closed.
        private void Relogon()
        {
            while (!this.IsClosed)
            {
                Thread.Sleep(2000);
                if (this.IsClosed)
                {
                    return;
                }
                bool answered;
                LogonResponse response = this.Logon(out answered);
                if (answered)
                {
                    this.RelogonCompleted?.Invoke(response);
                    return;
                }
            }
        }

        private void Handle(Frame frame)
        {
            try
            {
                this.Dispatch(frame);
            }
            catch (Exception ee)
            {
                Console.Error.WriteLine("RapidPassiveEngine: handling {0} {1} failed: {2}", frame.Kind, frame.InfoType, ee);
            }
        }

        private void Dispatch(Frame frame)
        {
            switch (frame.Kind)
            {
                case FrameKind.QueryReply:
                    TaskCompletionSource<byte[]> waiting;
                    if (this.pendingQueries.TryRemove(frame.ID, out waiting))
                    {
                        waiting.TrySetResult(frame.Body);
                    }
                    break;
                case FrameKind.Query:
                    IIntegratedCustomizeHandler integrated = this.customizeHandler as IIntegratedCustomizeHandler;
                    byte[] answer = integrated == null ? null : integrated.HandleQuery(frame.SourceUserID, frame.ClientType, frame.InfoType, frame.Body);
                    this.Send(new Frame { Kind = FrameKind.QueryReply, ID = frame.ID, InfoType = frame.InfoType, Body = answer });
                    break;
                case FrameKind.Information:
                    this.customizeHandler?.HandleInformation(frame.SourceUserID, frame.ClientType, frame.InfoType, frame.Body);
                    break;
                case FrameKind.Message:
                    this.MessageReceived?.Invoke(frame.SourceUserID, frame.ClientType, frame.InfoType, frame.Body, frame.Tag);
                    break;
                case FrameKind.EchoMessage:
                    this.EchoMessageReceived?.Invoke(frame.ClientType, frame.TargetID, frame.InfoType, frame.Body, frame.Tag);
                    break;
                case FrameKind.Broadcast:
                    this.contactsOutter.OnBroadcastReceived(frame);
                    break;
                case FrameKind.FileOffer:
                case FrameKind.FileResponse:
                case FrameKind.FileData:
                case FrameKind.FileCancel:
                    this.fileOutter.OnFrame(frame);
                    break;
                case FrameKind.Notice:
                    if (frame.InfoType == (int)NoticeType.ContactsOffline)
                    {
                        this.contactsOutter.OnContactsOffline(frame.SourceUserID);
                    }
                    else
                    {
                        if (frame.InfoType == (int)NoticeType.BeingPushedOut || frame.InfoType == (int)NoticeType.BeingKickedOut)
                        {
                            // The server closes this connection next; logging on again would push the other device out in turn.
                            this.IsClosed = true;
                        }
                        this.basicOutter.OnNotice((NoticeType)frame.InfoType, frame.ClientType);
                    }
                    break;
            }
        }

        internal void Send(Frame frame)
        {
            NetworkStream s = this.stream;
            if (s == null || !this.Connected)
            {
                throw new InvalidOperationException("The engine is not connected to the server.");
            }
            lock (this.sendLock)
            {
                frame.WriteTo(s);
            }
        }

        /// <summary>Sends the frame with a new ID and waits for the reply that carries the same ID.</summary>
        internal byte[] Query(Frame frame)
        {
            frame.ID = Interlocked.Increment(ref this.lastQueryID);
            TaskCompletionSource<byte[]> waiting = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            this.pendingQueries[frame.ID] = waiting;
            try
            {
                this.Send(frame);
                if (!waiting.Task.Wait(TimeSpan.FromSeconds(this.QueryTimeoutSeconds)))
                {
                    throw new TimeoutException("The server did not answer query " + frame.InfoType + ".");
                }
                return waiting.Task.Result;
            }
            finally
            {
                this.pendingQueries.TryRemove(frame.ID, out waiting);
            }
        }

        private void FailPendingQueries()
        {
            foreach (int id in this.pendingQueries.Keys)
            {
                TaskCompletionSource<byte[]> waiting;
                if (this.pendingQueries.TryRemove(id, out waiting))
                {
                    waiting.TrySetException(new InvalidOperationException("The connection to the server was lost."));
                }
            }
        }

        public void SendMessage(string targetUserID, int informationType, byte[] message, string tag, bool echo, CbGeneric<bool> sentCallback)
        {
            bool sent = true;
            try
            {
                this.Send(new Frame { Kind = FrameKind.Message, TargetID = targetUserID, InfoType = informationType, Body = message, Tag = tag, Flag = echo });
            }
            catch (Exception) when (sentCallback != null)
            {
                sent = false;
            }
            sentCallback?.Invoke(sent);
        }

        public void SendMessage(string targetUserID, int informationType, byte[] message, string tag, int fragmentSize, bool echo, CbGeneric<bool> sentCallback)
        {
            this.SendMessage(targetUserID, informationType, message, tag, echo, sentCallback);
        }

        public void Close()
        {
            this.IsClosed = true;
            this.Disconnect();
            this.fileOutter.OnDisconnected();
        }

        private void Disconnect()
        {
            this.Connected = false;
            TcpClient client = this.tcpClient;
            this.tcpClient = null;
            this.stream = null;
            client?.Dispose();
            this.FailPendingQueries();
        }
    }
}
