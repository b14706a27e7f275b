// Stand-in for ESPlus's outters (served by no registry): custom information and queries, the
// user's own devices and notices, and group broadcasts; the engine's implementations are thin
// faces over the RapidPassiveEngine's connection to the server stand-in (stubs/ChatServer).
using System.Collections.Generic;
using ESBasic;
using ESFramework;
using ESFramework.Wire;
using ESPlus.Application.Basic;
using ESPlus.Application.Contacts;
using ESPlus.Application.CustomizeInfo;

namespace ESFramework
{
    /// <summary>What a send does when the connection is busy: drop the message or go on.</summary>
    public enum ActionTypeOnChannelIsBusy
    {
        Continue,
        Discard,
    }
}

namespace ESPlus.Application.CustomizeInfo
{
    public interface ICustomizeOutter
    {
        /// <summary>Sends custom information to the server.</summary>
        void Send(int informationType, byte[] info);

        /// <summary>Sends custom information to a user, through the server.</summary>
        void Send(string targetUserID, int informationType, byte[] info);

        void Send(string targetUserID, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action);

        /// <summary>Asks the server and waits for its answer.</summary>
        byte[] Query(int informationType, byte[] info);
    }
}

namespace ESPlus.Application.Basic
{
    public interface IBasicOutter
    {
        /// <summary>A newer logon of this user on the same kind of device took this one's place.</summary>
        event CbGeneric BeingPushedOut;
        event CbGeneric BeingKickedOut;
        event CbGeneric<ClientType> MyDeviceOffline;
        event CbGeneric<ClientType> MyDeviceOnline;

        /// <summary>The kinds of device this user is logged on with now, this one included.</summary>
        List<ClientType> GetMyOnlineDevice();
    }
}

namespace ESPlus.Application.Contacts
{
    public interface IContactsOutter
    {
        /// <summary>A broadcast to a group: broadcaster, its client type, group, broadcast type, content, tag.</summary>
        event CbGeneric<string, ClientType, string, int, byte[], string> BroadcastReceived;

        /// <summary>A contact's last device went offline.</summary>
        event CbGeneric<string> ContactsOffline;

        void Broadcast(string groupID, int broadcastType, byte[] broadcastContent, string tag, ActionTypeOnChannelIsBusy action);
    }
}

namespace ESPlus.Rapid
{
    internal class RapidCustomizeOutter : ICustomizeOutter
    {
        private readonly RapidPassiveEngine engine;

        internal RapidCustomizeOutter(RapidPassiveEngine engine)
        {
            this.engine = engine;
        }

        public void Send(int informationType, byte[] info)
        {
            this.Send(null, informationType, info);
        }

        public void Send(string targetUserID, int informationType, byte[] info)
        {
            this.engine.Send(new Frame { Kind = FrameKind.Information, TargetID = targetUserID, InfoType = informationType, Body = info });
        }

        // This stand-in always sends at once, so the busy action has nothing to choose.
        public void Send(string targetUserID, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action)
        {
            this.Send(targetUserID, informationType, info);
        }

        public byte[] Query(int informationType, byte[] info)
        {
            return this.engine.Query(new Frame { Kind = FrameKind.Query, InfoType = informationType, Body = info });
        }
    }

    internal class RapidBasicOutter : IBasicOutter
    {
        private readonly RapidPassiveEngine engine;

        internal RapidBasicOutter(RapidPassiveEngine engine)
        {
            this.engine = engine;
        }

        public event CbGeneric BeingPushedOut;
        public event CbGeneric BeingKickedOut;
        public event CbGeneric<ClientType> MyDeviceOffline;
        public event CbGeneric<ClientType> MyDeviceOnline;

        public List<ClientType> GetMyOnlineDevice()
        {
            byte[] reply = this.engine.Query(new Frame { Kind = FrameKind.GetMyDevices });
            List<ClientType> devices = new List<ClientType>();
            foreach (byte b in reply ?? new byte[0])
            {
                devices.Add((ClientType)b);
            }
            return devices;
        }

        internal void OnNotice(NoticeType notice, ClientType clientType)
        {
            switch (notice)
            {
                case NoticeType.BeingPushedOut:
                    this.BeingPushedOut?.Invoke();
                    break;
                case NoticeType.BeingKickedOut:
                    this.BeingKickedOut?.Invoke();
                    break;
                case NoticeType.MyDeviceOnline:
                    this.MyDeviceOnline?.Invoke(clientType);
                    break;
                case NoticeType.MyDeviceOffline:
                    this.MyDeviceOffline?.Invoke(clientType);
                    break;
            }
        }
    }

    internal class RapidContactsOutter : IContactsOutter
    {
        private readonly RapidPassiveEngine engine;

        internal RapidContactsOutter(RapidPassiveEngine engine)
        {
            this.engine = engine;
        }

        public event CbGeneric<string, ClientType, string, int, byte[], string> BroadcastReceived;
        public event CbGeneric<string> ContactsOffline;

        /// <summary>Sends the content to every online member of the group, the sender's own devices included.</summary>
        public void Broadcast(string groupID, int broadcastType, byte[] broadcastContent, string tag, ActionTypeOnChannelIsBusy action)
        {
            this.engine.Send(new Frame { Kind = FrameKind.Broadcast, TargetID = groupID, InfoType = broadcastType, Body = broadcastContent, Tag = tag });
        }

        internal void OnBroadcastReceived(Frame frame)
        {
            this.BroadcastReceived?.Invoke(frame.SourceUserID, frame.ClientType, frame.TargetID, frame.InfoType, frame.Body, frame.Tag);
        }

        internal void OnContactsOffline(string userID)
        {
            this.ContactsOffline?.Invoke(userID);
        }
    }
}
