/*
 * Abstract callbacks through which the chat client takes in what the server pushes: requests and
 * their answers, notices keyed by user, group or chat ID, chat records, recalls, system messages
 * and media calls. ComingMsgHelper calls five of them: OnOfflineFileResultReceived,
 * ReceiveSingleChatMessage, RaiseAtMemberNotified, ReceiveChatMessage and ReceiveTextMessage.
 */
using System;
using ESFramework;
using TalkBase;

namespace Clients
{
    /// <summary>
    /// What the customize handler hands to the chat client when the server pushes a message:
    /// the client (ChatClient.TalkService) raises each one to the windows that subscribed.
    /// </summary>
    internal abstract class ClientBase
    {
        public abstract void OnHandleAddFriendRequestReceived(HandleAddFriendRequestContract e);

        public abstract void OnHandleAddGroupRequestReceived(string requesterId, string groupId, bool agreed);

        public abstract void OnAddFriendRequestReceived(string myid, string requesterId);

        public abstract void OnAddFriendRequestPageReceived(EvteMex.AddFriendRequestPage e);

        public abstract void OnAddGroupRequestReceived(string requesterId, string groupId, string hints);

        public abstract void OnAddGroupRequestPageReceived(EvteMex.AddGroupRequestPage e);

        public abstract void OnMediaCommunicateAnswerOnOtherDevice(string myid, ClientType ct, CommunicateMediaType mt, bool waitAccept);

        public abstract void ReadSnapchatMessage(string accepterId, SnapchatMessageRead record);

        public abstract void RaiseUserIdNotified(string userId);

        public abstract void RaiseGroupIdNotified(string groupId);

        public abstract void RaiseChatIdNotified(string chatId);

        public abstract void RaiseGroupDissolved(string groupId);

        public abstract void RaiseGroupNotified(string sourceId, string groupId);

        /// <summary>
        /// ComingMsgHelper passes the sender's ID, the group's ID and the uploaded file's name,
        /// decoded from the push as UTF-8.
        /// </summary>
        public abstract void RaiseAtMemberNotified(string first, string second, string third);

        public abstract void RaiseFileTransferProgressed(string first, string second, double third);

        /// <summary>
        /// ComingMsgHelper passes the push's tag as guid and true for notifyMsg.
        /// </summary>
        public abstract void ReceiveChatMessage(string userid, string groupid, byte[] buff, string guid, bool notifyMsg = true);

        public abstract void ReceiveSingleChatMessage(string userid, ClientType ct, byte[] buff, bool notifyMsg = true);

        /// <summary>
        /// ComingMsgHelper sends organisation messages here with a null occurreTime and the
        /// organisation's ID as groupid.
        /// </summary>
        public abstract void ReceiveTextMessage(string userid, string groupid, byte[] buff, DateTime? occurreTime, string guid, bool notifyMsg = true);

        public abstract void ReceiveTransferedMultiMedia(MultiMediaChatMessageTransferedContract chatRequest);

        /// <summary>
        /// The only member that returns a value: the record built from the raw bytes.
        /// </summary>
        public abstract ChatMessageRecord OnChatRecordReceived(string myid, byte[] record);

        public abstract void RaiseChatRecallNotified(string sourceId, string recordGuid, bool flag);

        public abstract void RaiseSystemMessage(SystemMessageContract contract, DateTime? occurTime);

        public abstract void RaiseSystemMessageInOrg(SystemMessageInOrgContract contract, DateTime? occurTime);

        public abstract void RaiseMissedMediaCall(string source, ClientType ct, string dest, CommunicateMediaType mt, DateTime occurrTime);

        public abstract void RaiseMediaCommunicateRequested(string sourceId, ClientType clientType, CommunicateMediaType mediaType, CommunicateType commType, string tag);

        /// <summary>
        /// ComingMsgHelper raises this for a friend push of the offline-file-result type, with the
        /// accepter, file name and answer from the deserialized contract.
        /// </summary>
        public abstract void OnOfflineFileResultReceived(string accepterID, string fileName, bool accept);
    }
}
