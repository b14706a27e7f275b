// Stand-in for the client side of ESFramework/ESPlus (served by no registry): the Rapid passive
// engine's interface and factory, and the types of its logon. The engine itself is in
// RapidPassiveEngine.cs, over TCP to the server stand-in (stubs/ChatServer).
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

    public partial interface IRapidPassiveEngine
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
}
