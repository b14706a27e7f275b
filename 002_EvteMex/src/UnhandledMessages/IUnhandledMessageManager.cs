using ESBasic;
using ESFramework;
using TalkBase;

namespace UnhandledMessages
{
    /// <summary>
    /// Holds the messages the server pushes until a chat window picks them out; the customize
    /// handler pushes into it, the main window listens to it and shows its text and status.
    /// </summary>
    internal interface IUnhandledMessageManager
    {
        event CbGeneric<string, UnitType> UnhandleMessageOccured;

        event CbGeneric<string, UnitType> UnhandleMessagePickedOut;

        event CbGeneric<string, int, byte[]> UnhandleNotifyMessageOccured;

        event CbGeneric UnhandleNotifyMessagePickedOut;

        void Initialize(EvteMex.Flat.Linux.Views.MainWindow mainWindow, Clients.ClientBase client, TalkBaseInfoTypes infoTypes);

        void PushFriendMessage(string userID, ClientType clientType, int informationType, byte[] info);

        void PushGroupMessage(string userID, string groupID, int informationType, byte[] info, string tag);

        void PushOrgMessage(string userID, string orgID, int informationType, byte[] info, string tag);

        void PushNotifyMessage(string userID, int informationType, byte[] info);

        void ChangeText(string text);

        void ChangeMyStatus(UserStatus status);
    }
}
