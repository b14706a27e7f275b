// Stand-in for the client side of ESFramework/ESPlus (served by no registry): the Rapid passive
// engine that logs on to the chat server, and the types of its logon. The connection itself
// comes with the server stand-in (stubs/ChatServer); until then Initialize reports that no
// server answered.
using System;

namespace ESFramework
{
    public enum ClientType
    {
        Windows,
        Web,
        IPhone,
        Android,
        Linux,
        Mobile,
        Mac,
    }
}

namespace ESPlus.Application.CustomizeInfo
{
    using ESFramework;

    /// <summary>Handles the custom information the server pushes to the client.</summary>
    public interface ICustomizeHandler
    {
        void HandleInformation(string sourceUserID, ClientType clientType, int informationType, byte[] info);
    }

    /// <summary>A handler that also says which types it takes and answers queries.</summary>
    public interface IIntegratedCustomizeHandler : ICustomizeHandler
    {
        bool CanHandle(int informationType);

        byte[] HandleQuery(string sourceUserID, ClientType clientType, int informationType, byte[] info);
    }
}

namespace ESPlus.Application.Basic
{
    public enum LogonResult
    {
        Succeed,
        Failure,
        VersionMismatched,
        HadLoggedOn,
    }

    public class LogonResponse
    {
        public LogonResponse() { }

        public LogonResponse(LogonResult logonResult, string failureCause)
        {
            LogonResult = logonResult;
            FailureCause = failureCause;
        }

        public LogonResult LogonResult { get; set; }

        /// <summary>Why the logon failed, or, on success, the data the server sends with it.</summary>
        public string FailureCause { get; set; }
    }
}

namespace ESPlus.Rapid
{
    using ESFramework;
    using ESPlus.Application.Basic;
    using ESPlus.Application.CustomizeInfo;

    public interface IRapidPassiveEngine
    {
        string CurrentUserID { get; }
        ClientType CurrentClientType { get; }
        bool Connected { get; }
        bool IsClosed { get; }
        bool SecurityLogEnabled { get; set; }

        LogonResponse Initialize(string userID, string logonPassword, string serverIPAddress, int serverPort, ICustomizeHandler customizeHandler);

        void Close();
    }

    public static class RapidEngineFactory
    {
        public static IRapidPassiveEngine CreatePassiveEngine()
        {
            return new RapidPassiveEngine();
        }
    }

    internal class RapidPassiveEngine : IRapidPassiveEngine
    {
        public string CurrentUserID { get; private set; }
        public ClientType CurrentClientType { get { return ClientType.Linux; } }
        public bool Connected { get; private set; }
        public bool IsClosed { get; private set; }
        public bool SecurityLogEnabled { get; set; }

        public LogonResponse Initialize(string userID, string logonPassword, string serverIPAddress, int serverPort, ICustomizeHandler customizeHandler)
        {
            throw new NotSupportedException("No chat server is reachable at " + serverIPAddress + ":" + serverPort + ".");
        }

        public void Close()
        {
            Connected = false;
            IsClosed = true;
        }
    }
}

namespace ESFramework.Boost.NetworkDisk.Passive
{
    /// <summary>Receives the network-disk files the server sends; set up once logged on.</summary>
    public class NDiskPassiveHandler
    {
    }
}

namespace ESFramework.Boost.DynamicGroup.Passive
{
    /// <summary>The client's side of the server's dynamic groups; set up once logged on.</summary>
    public class DynamicGroupOutter
    {
    }
}
