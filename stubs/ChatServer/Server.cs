// Part of the chat server stand-in (stubs/ChatServer): accepts the client engines' connections
// on 127.0.0.1, checks each logon against the ChatStore, answers queries and takes information
// and messages through tables keyed by information type, and relays what is meant for a user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ESFramework;
using ESFramework.Wire;
using ESPlus.Application.Basic;
using Newtonsoft.Json;

namespace ChatServer
{
    /// <summary>One logged-on connection of a user.</summary>
    public class Session
    {
        private readonly object sendLock = new object();
        private readonly TcpClient client;

        internal Session(TcpClient client)
        {
            this.client = client;
        }

        public string UserID { get; internal set; }
        public ClientType ClientType { get; internal set; }

        /// <summary>Set when a newer logon of the same user and device took this one's place.</summary>
        internal bool PushedOut { get; set; }

        internal NetworkStream Stream { get { return this.client.GetStream(); } }

        public void Send(Frame frame)
        {
            try
            {
                lock (this.sendLock)
                {
                    frame.WriteTo(this.Stream);
                }
            }
            catch (Exception)
            {
                this.Close();
            }
        }

        public void Close()
        {
            this.client.Dispose();
        }
    }

    public class Server
    {
        private readonly object sessionsLock = new object();
        private readonly List<Session> sessions = new List<Session>();
        private readonly Dictionary<int, Func<Session, byte[], byte[]>> queryHandlers = new Dictionary<int, Func<Session, byte[], byte[]>>();
        private readonly Dictionary<int, Action<Session, byte[]>> informationHandlers = new Dictionary<int, Action<Session, byte[]>>();
        private readonly Dictionary<int, Action<Session, Frame>> messageHandlers = new Dictionary<int, Action<Session, Frame>>();
        private TcpListener listener;

        public Server(ChatStore store)
        {
            this.Store = store;
        }

        public ChatStore Store { get; private set; }

        /// <summary>
        /// Answers a logon whose password is a command (the client's SMS-code and password-reset
        /// logons): the text given back as the failure cause, or null for an ordinary logon.
        /// </summary>
        public Func<string, string, string> CommandLogon { get; set; }

        /// <summary>Takes the file frames meant for the server, or for a user who is offline.</summary>
        public Action<Session, Frame> FileHandler { get; set; }

        /// <summary>The port listened on (the one the system chose when started on 0).</summary>
        public int Port { get; private set; }

        /// <summary>Answers the queries (CustomizeOutter.Query) of this information type.</summary>
        public void Register(int informationType, Func<Session, byte[], byte[]> handler)
        {
            this.queryHandlers[informationType] = handler;
        }

        /// <summary>Takes the information (CustomizeOutter.Send to the server) of this type.</summary>
        public void RegisterInformation(int informationType, Action<Session, byte[]> handler)
        {
            this.informationHandlers[informationType] = handler;
        }

        /// <summary>Takes the messages (SendMessage with no target) of this type.</summary>
        public void RegisterMessage(int informationType, Action<Session, Frame> handler)
        {
            this.messageHandlers[informationType] = handler;
        }

        public void Start(int port)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            this.Port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
            new Thread(this.AcceptLoop) { IsBackground = true, Name = "ChatServer accept" }.Start();
        }

        /// <summary>Raised when the server stops, for what was started with it.</summary>
        public event Action Stopped;

        public void Stop()
        {
            this.listener.Stop();
            lock (this.sessionsLock)
            {
                foreach (Session session in this.sessions)
                {
                    session.Close();
                }
            }
            this.Stopped?.Invoke();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Session session = new Session(client);
                new Thread(() => this.Serve(session)) { IsBackground = true, Name = "ChatServer session" }.Start();
            }
        }

        private void Serve(Session session)
        {
            try
            {
                Frame logon = Frame.ReadFrom(session.Stream);
                if (logon == null || logon.Kind != FrameKind.Logon || !this.Logon(session, logon))
                {
                    return;
                }
                Frame frame;
                while ((frame = Frame.ReadFrom(session.Stream)) != null)
                {
                    this.Handle(session, frame);
                }
            }
            catch (Exception)
            {
                // The connection dropped.
            }
            finally
            {
                session.Close();
                this.OnSessionEnded(session);
            }
        }

        private bool Logon(Session session, Frame logon)
        {
            string answer = this.CommandLogon == null ? null : this.CommandLogon(logon.SourceUserID, logon.Tag);
            if (answer != null)
            {
                session.Send(new Frame { Kind = FrameKind.LogonReply, InfoType = (int)LogonResult.Failure, Tag = answer });
                return false;
            }
            UserRecord user = this.Store.GetUser(logon.SourceUserID);
            if (!this.Store.CheckPassword(user, logon.Tag))
            {
                session.Send(new Frame { Kind = FrameKind.LogonReply, InfoType = (int)LogonResult.Failure, Tag = "Wrong user ID or password." });
                return false;
            }
            if (user.State == TalkBase.UserState.Inactive || user.State == TalkBase.UserState.IsHidden)
            {
                session.Send(new Frame { Kind = FrameKind.LogonReply, InfoType = (int)LogonResult.Failure, Tag = "This account is disabled." });
                return false;
            }
            session.UserID = user.UserID;
            session.ClientType = logon.ClientType;
            List<Session> others;
            lock (this.sessionsLock)
            {
                others = this.sessions.Where(s => s.UserID == user.UserID).ToList();
                foreach (Session old in others.Where(s => s.ClientType == session.ClientType))
                {
                    old.PushedOut = true;
                    this.sessions.Remove(old);
                }
                this.sessions.Add(session);
            }
            string options = JsonConvert.SerializeObject(new { IsAdmin = user.IsAdmin, OrgEnabled = user.OrgEnabled });
            session.Send(new Frame { Kind = FrameKind.LogonReply, InfoType = (int)LogonResult.Succeed, Tag = options });
            foreach (Session other in others)
            {
                if (other.PushedOut)
                {
                    // A second logon on the same kind of device takes the place of the first.
                    other.Send(new Frame { Kind = FrameKind.Notice, InfoType = (int)NoticeType.BeingPushedOut });
                    other.Close();
                }
                else
                {
                    other.Send(new Frame { Kind = FrameKind.Notice, InfoType = (int)NoticeType.MyDeviceOnline, ClientType = session.ClientType });
                }
            }
            Console.WriteLine("{0} logged on ({1}).", user.UserID, session.ClientType);
            return true;
        }

        private void OnSessionEnded(Session session)
        {
            if (session.UserID == null || session.PushedOut)
            {
                return;
            }
            List<Session> mine;
            lock (this.sessionsLock)
            {
                this.sessions.Remove(session);
                mine = this.GetSessions(session.UserID);
            }
            Console.WriteLine("{0} went offline ({1}).", session.UserID, session.ClientType);
            foreach (Session other in mine)
            {
                other.Send(new Frame { Kind = FrameKind.Notice, InfoType = (int)NoticeType.MyDeviceOffline, ClientType = session.ClientType });
            }
            if (mine.Count == 0)
            {
                foreach (string contact in this.Store.GetContacts(session.UserID))
                {
                    this.SendTo(contact, null, new Frame { Kind = FrameKind.Notice, InfoType = (int)NoticeType.ContactsOffline, SourceUserID = session.UserID });
                }
            }
        }

        private void Handle(Session session, Frame frame)
        {
            switch (frame.Kind)
            {
                case FrameKind.Query:
                    // Queries run beside each other; the client matches each reply by its ID.
                    Task.Run(() => session.Send(new Frame { Kind = FrameKind.QueryReply, ID = frame.ID, InfoType = frame.InfoType, Body = this.Answer(session, frame) }));
                    break;
                case FrameKind.GetMyDevices:
                    byte[] devices = this.GetSessions(session.UserID).Select(s => (byte)s.ClientType).ToArray();
                    session.Send(new Frame { Kind = FrameKind.QueryReply, ID = frame.ID, Body = devices });
                    break;
                case FrameKind.Information:
                    if (frame.TargetID != null)
                    {
                        this.SendInformation(frame.TargetID, session.UserID, session.ClientType, frame.InfoType, frame.Body);
                    }
                    else
                    {
                        this.Call(this.informationHandlers, frame, h => h(session, frame.Body));
                    }
                    break;
                case FrameKind.Message:
                    if (frame.TargetID != null)
                    {
                        this.SendMessage(frame.TargetID, session.UserID, session.ClientType, frame.InfoType, frame.Body, frame.Tag);
                    }
                    else
                    {
                        this.Call(this.messageHandlers, frame, h => h(session, frame));
                    }
                    if (frame.Flag)
                    {
                        this.SendTo(session.UserID, session, new Frame { Kind = FrameKind.EchoMessage, ClientType = session.ClientType, TargetID = frame.TargetID, InfoType = frame.InfoType, Body = frame.Body, Tag = frame.Tag });
                    }
                    break;
                case FrameKind.Broadcast:
                    this.Broadcast(frame.TargetID, session.UserID, session.ClientType, frame.InfoType, frame.Body, frame.Tag);
                    break;
                case FrameKind.FileOffer:
                case FrameKind.FileResponse:
                case FrameKind.FileData:
                case FrameKind.FileCancel:
                    // A transfer between two online users goes through as it is; the rest (offline files,
                    // the network disk, a file for a user who is offline) is the FileHandler's.
                    if (frame.TargetID != null && this.IsOnline(frame.TargetID))
                    {
                        frame.SourceUserID = session.UserID;
                        frame.ClientType = session.ClientType;
                        this.SendTo(frame.TargetID, null, frame);
                    }
                    else
                    {
                        this.FileHandler?.Invoke(session, frame);
                    }
                    break;
            }
        }

        private byte[] Answer(Session session, Frame frame)
        {
            Func<Session, byte[], byte[]> handler;
            if (!this.queryHandlers.TryGetValue(frame.InfoType, out handler))
            {
                Console.WriteLine("No handler for query {0} from {1}.", frame.InfoType, session.UserID);
                return null;
            }
            try
            {
                return handler(session, frame.Body);
            }
            catch (Exception ee)
            {
                Console.WriteLine("Query {0} from {1} failed: {2}", frame.InfoType, session.UserID, ee);
                return null;
            }
        }

        private void Call<T>(Dictionary<int, T> handlers, Frame frame, Action<T> call) where T : class
        {
            T handler;
            if (!handlers.TryGetValue(frame.InfoType, out handler))
            {
                Console.WriteLine("No handler for {0} {1}.", frame.Kind, frame.InfoType);
                return;
            }
            try
            {
                call(handler);
            }
            catch (Exception ee)
            {
                Console.WriteLine("{0} {1} failed: {2}", frame.Kind, frame.InfoType, ee);
            }
        }

        /// <summary>The user's logged-on sessions.</summary>
        public List<Session> GetSessions(string userID)
        {
            lock (this.sessionsLock)
            {
                return this.sessions.Where(s => s.UserID == userID).ToList();
            }
        }

        public bool IsOnline(string userID)
        {
            return this.GetSessions(userID).Count > 0;
        }

        /// <summary>Pushes custom information to the user's devices (the client's ICustomizeHandler); a null source is the server.</summary>
        public void SendInformation(string targetUserID, string sourceUserID, ClientType sourceType, int informationType, byte[] info)
        {
            this.SendTo(targetUserID, null, new Frame { Kind = FrameKind.Information, SourceUserID = sourceUserID, ClientType = sourceType, InfoType = informationType, Body = info });
        }

        /// <summary>Delivers a message to the user's devices (the engine's MessageReceived).</summary>
        public void SendMessage(string targetUserID, string sourceUserID, ClientType sourceType, int informationType, byte[] message, string tag)
        {
            this.SendTo(targetUserID, null, new Frame { Kind = FrameKind.Message, SourceUserID = sourceUserID, ClientType = sourceType, InfoType = informationType, Body = message, Tag = tag });
        }

        /// <summary>Sends to every online member of the group (ContactsOutter.BroadcastReceived).</summary>
        public void Broadcast(string groupID, string broadcasterID, ClientType broadcasterType, int broadcastType, byte[] content, string tag)
        {
            GroupRecord group = this.Store.GetGroup(groupID);
            if (group == null)
            {
                return;
            }
            foreach (string member in group.Members.ToList())
            {
                this.SendTo(member, null, new Frame { Kind = FrameKind.Broadcast, SourceUserID = broadcasterID, ClientType = broadcasterType, TargetID = groupID, InfoType = broadcastType, Body = content, Tag = tag });
            }
        }

        private void SendTo(string userID, Session except, Frame frame)
        {
            foreach (Session session in this.GetSessions(userID))
            {
                if (session != except)
                {
                    session.Send(frame);
                }
            }
        }
    }
}
