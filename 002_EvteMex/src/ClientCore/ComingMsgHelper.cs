/*
 * Routes each server push to the chat client and then tells the main window which unit got it.
 * Friend pushes are either an offline-file result, deserialized and reported, or a single chat
 * message; group pushes are either a file-upload broadcast or a group chat message; organisation
 * pushes always go in as text. Initialize must run before any push, because the client and
 * information types it sets are used unguarded. Notices skip the client and go only to
 * UnhandleNotifyMessageOccured subscribers.
 */
using CPF.Controls;
using ESBasic;
using ESFramework;
using ESPlus.Serialization;
using TalkBase;
using EvteMex.Flat.Linux.Views;

namespace ClientCore
{
    /// <summary>
    /// The main window's unhandled-message manager: what the server pushes goes through it to the
    /// chat client, and the main window hears of each unit that got a message and of each notice;
    /// its tray icon shows the user's name and status.
    /// </summary>
    internal class ComingMsgHelper : UnhandledMessages.IUnhandledMessageManager
    {
        /// <summary>
        /// Created with the helper but only made visible in Initialize; ChangeText and
        /// ChangeMyStatus set its text and icon.
        /// </summary>
        private NotifyIcon notifyIcon = new NotifyIcon();
        private MainWindow mainWindow;
        private Clients.ClientBase client;
        private TalkBaseInfoTypes infoTypes;

        public event CbGeneric<string, UnitType> UnhandleMessageOccured;

        public event CbGeneric<string, UnitType> UnhandleMessagePickedOut;

        public event CbGeneric<string, int, byte[]> UnhandleNotifyMessageOccured;

        public event CbGeneric UnhandleNotifyMessagePickedOut;

        public NotifyIcon GetNotifyIcon()
        {
            return this.notifyIcon;
        }

        public void Initialize(MainWindow window, Clients.ClientBase clientBase, TalkBaseInfoTypes types)
        {
            this.mainWindow = window;
            this.client = clientBase;
            this.infoTypes = types;
            this.notifyIcon.Visible = true;
        }

        /// <summary>
        /// Both branches end in OnMessageOccured with the sender's ID, so an offline-file result
        /// also marks that user as having an unhandled message.
        /// </summary>
        public void PushFriendMessage(string userID, ClientType clientType, int informationType, byte[] info)
        {
            if (informationType == this.infoTypes.OfflineFileResultNotify)
            {
                // The contract is read from the start of the buffer (offset 0).
                OfflineFileResultNotifyContract fileResult = CompactPropertySerializer.Default.Deserialize<OfflineFileResultNotifyContract>(info, 0);
                this.client.OnOfflineFileResultReceived(fileResult.AccepterID, fileResult.FileName, fileResult.Accept);
            }
            else
            {
                this.client.ReceiveSingleChatMessage(userID, clientType, info, true);
            }
            this.OnMessageOccured(userID, UnitType.User);
        }

        /// <summary>
        /// The group's ID, not the sender's, is what OnMessageOccured reports.
        /// </summary>
        public void PushGroupMessage(string userID, string groupID, int informationType, byte[] info, string tag)
        {
            if (informationType == this.infoTypes.GroupFileUploadedNotify)
            {
                // The broadcast carries the uploaded file's name, not a chat record.
                this.client.RaiseAtMemberNotified(userID, groupID, System.Text.Encoding.UTF8.GetString(info));
            }
            else
            {
                this.client.ReceiveChatMessage(userID, groupID, info, tag, true);
            }
            this.OnMessageOccured(groupID, UnitType.Group);
        }

        public void PushOrgMessage(string userID, string orgID, int informationType, byte[] info, string tag)
        {
            // The occurrence time is passed as null, and informationType is not looked at.
            this.client.ReceiveTextMessage(userID, orgID, info, null, tag, true);
            this.OnMessageOccured(orgID, UnitType.Organization);
        }

        /// <summary>
        /// Unlike the other pushes, a notice neither reaches the client nor raises
        /// UnhandleMessageOccured.
        /// </summary>
        public void PushNotifyMessage(string userID, int informationType, byte[] info)
        {
            if (this.UnhandleNotifyMessageOccured != null)
            {
                this.UnhandleNotifyMessageOccured(userID, informationType, info);
            }
        }

        public void ChangeText(string text)
        {
            this.notifyIcon.Text = text;
        }

        public void ChangeMyStatus(UserStatus status)
        {
            this.notifyIcon.Icon = Assets.AvatarCache.GetStatusImage(status);
        }

        /// <summary>
        /// The null check keeps a push with no subscriber from throwing.
        /// </summary>
        private void OnMessageOccured(string unitID, UnitType unitType)
        {
            if (this.UnhandleMessageOccured != null)
            {
                this.UnhandleMessageOccured(unitID, unitType);
            }
        }
    }
}
