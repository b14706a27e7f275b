/*
 * Client-side chat service: it sends messages and queries through a rapid passive engine and keeps
 * a local contact store and SQLite chat-record persister in step with that traffic. Incoming
 * paths, the overridden Receive, On and Raise hooks, decrypt and deserialize payloads where
 * needed, persist the record, raise a matching event and then refresh the affected unit's
 * last-words record. Outgoing paths build a contract or ChatMessageRecord, serialize it with
 * CompactPropertySerializer, DES-encrypt chat payloads when a cipher is configured, send it, and
 * only then persist locally and update last-words. Query-style methods block on
 * CustomizeOutter.Query and decode the reply bytes directly. Most events are private fields paired
 * with Subscribe and Unsubscribe methods, which is how UI code attaches handlers.
 */
using CPF.Drawing;
using ESBasic;
using ESFramework;
using ESPlus.Serialization;
using EvteMex;
using System;
using System.Collections.Generic;
using System.Text;
using TalkBase;

namespace ChatClient
{
    /// <summary>
    /// Overrides the Receive, On and Raise hooks of Clients.ClientBase, so those overrides are
    /// where incoming traffic enters this class. TUser, TGroup and TOrgItem are the concrete
    /// contact types the replies are deserialized into, and they must have parameterless
    /// constructors.
    /// </summary>
    class TalkService<TUser, TGroup, TOrgItem> : Clients.ClientBase where TUser : class, TalkBase.IUser, new()
        where TGroup : TalkBase.IGroup, new()
        where TOrgItem : TalkBase.IOrgItem, new()
    {
        /// <summary>
        /// Local cache of users, groups and organization items. GetSelf() on it supplies the
        /// current user's identity for most outgoing contracts, and friend, group and last-words
        /// changes are written back into it.
        /// </summary>
        private TalkClient.Contacts.ContactStoreBase<TUser, TGroup, TOrgItem> contactStore;
        /// <summary>
        /// Transport for three kinds of call: SendMessage and CustomizeOutter.Send, which do not
        /// wait for a reply; CustomizeOutter.Query, which blocks for reply bytes; and CurrentUserID
        /// for the logged-in user.
        /// </summary>
        private ESPlus.Rapid.IRapidPassiveEngine rapidPassiveEngine;
        /// <summary>
        /// Local chat-record store. Received and sent records are inserted here. Recall,
        /// snapchat-read and delete remove records by GUID, and HideChatRecord only flags them as
        /// not displayed.
        /// </summary>
        private TalkBase.ISqliteChatRecordPersister chatRecordPersister;
        /// <summary>
        /// Supplies the integer message-type code for every send and query.
        /// ReceiveMultiMediaMessage also compares an incoming code against its image and audio
        /// codes to decide group versus one-to-one and image versus audio.
        /// </summary>
        private TalkBase.TalkBaseInfoTypes infoTypes;
        /// <summary>
        /// Used only by CreateGroup, to build the local TGroup after the server reports success.
        /// </summary>
        private TalkBase.ITalkBaseHelper<TGroup> talkBaseHelper;
        /// <summary>
        /// Optional DES cipher. When it is null, chat payloads go out and come in as plain
        /// serialized bytes. When it is set, outgoing chat records and snapchat-read notices are
        /// encrypted, and incoming chat buffers are decrypted before deserialization.
        /// </summary>
        private ESBasic.Security.DesEncryption desEncryption;
        /// <summary>
        /// Each private event below carries one kind of notification to UI code. Most are raised
        /// from an overridden ClientBase hook and attached through a matching Subscribe method.
        /// </summary>
        private event CbGeneric<TalkBase.SystemMessageInOrgContract, DateTime?> SystemMessageInOrgReceived;
        private event CbGeneric<TalkBase.SystemMessageContract, DateTime?> SystemMessageReceived;
        /// <summary>
        /// Raised right after some unit's LastWordsRecord has been replaced, from receive paths,
        /// send paths and forwards alike. Handlers attach through SubscribeUnitChanged.
        /// </summary>
        private event CbGeneric<TalkBase.IUnit> LastWordsRecordReceived;
        private event CbGeneric<string> UserIdNotified;
        private event CbGeneric<string> GroupIdNotified;
        /// <summary>
        /// Arguments are source ID, client type, media type, communicate type and a tag string, in
        /// the order RaiseMediaCommunicateRequested receives them.
        /// </summary>
        private event CbGeneric<string, ClientType, CommunicateMediaType, CommunicateType, string> MultiMediaCommunicateRequestReceived;
        private event CbGeneric<string> ChatIdNotified;
        /// <summary>
        /// Carries the raw buffer exactly as ReceiveTextMessage got it, so it is still ciphertext
        /// when a cipher is configured; the decoded record is not passed.
        /// </summary>
        private event CbGeneric<string, string, byte[], DateTime?, string, bool> TextMessageReceived;
        private event CbGeneric<string, string, TalkBase.ChatMessageRecord, string, bool> ChatRecordReceived;
        /// <summary>
        /// Raised for one-to-one records. ReceiveTransferedMultiMedia always passes
        /// ClientType.Mobile as the second argument.
        /// </summary>
        private event CbGeneric<string, ESFramework.ClientType, TalkBase.ChatMessageRecord, bool> SingleChatRecordReceived;
        /// <summary>
        /// Raised by ReceiveGroupChatMessage, and by ReceiveMultiMediaMessage when the message code
        /// is not one of the two group codes.
        /// </summary>
        private event CbGeneric<ESFramework.ClientType, string, TalkBase.ChatMessageRecord> GroupChatRecordReceived;
        private event CbGeneric<string, string, bool> ChatRecordDeleted;
        private event CbGeneric<string, TalkBase.SnapchatMessageRead> SnapchatMessageReadReceived;
        private event CbGeneric<string, string, bool> ChatRecallNotified;
        private event CbGeneric<string, string, string> AtMemberNotified;
        private event CbGeneric<string, ESFramework.ClientType, TalkBase.CommunicateMediaType, bool> MediaCommunicateAnswerOnOtherDeviceReceived;
        /// <summary>
        /// Arguments follow RaiseMissedMediaCall: source, client type, destination, media type and
        /// occurrence time.
        /// </summary>
        private event CbGeneric<string, ESFramework.ClientType, string, TalkBase.CommunicateMediaType, DateTime> MissMediaCallReceived;
        private event CbGeneric<string, string> AddFriendRequestReceived;
        private event CbGeneric<string, bool, bool> HandleFriendRequestReceived;
        private event CbGeneric<AddFriendRequestPage> AddFriendRequestPageUpdated;
        private event CbGeneric<string, string, string> AddGroupRequestReceived;
        private event CbGeneric<string, string, bool> HandleGroupRequestReceived;
        private event CbGeneric<AddGroupRequestPage> AddGroupRequestPageUpdated;
        private event CbGeneric<string, string, double> FileTransferProgressed;
        private event CbGeneric<string> FriendDeleteNotified;
        private event CbGeneric<string, string> GroupNotified;
        private event CbGeneric<string> GroupDissolved;
        private event CbGeneric<string, bool> GroupBanChanged;
        private event CbGeneric<string, string, bool> OfflineFileResultReceived;

        /// <summary>
        /// Only stores the collaborators and validates nothing. Passing a null encryption makes
        /// every chat payload travel and be read unencrypted.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkService(ESPlus.Rapid.IRapidPassiveEngine engine, TalkClient.Contacts.ContactStoreBase<TUser, TGroup, TOrgItem> store, TalkBase.ISqliteChatRecordPersister persister, TalkBase.TalkBaseInfoTypes types, TalkBase.ITalkBaseHelper<TGroup> helper, ESBasic.Security.DesEncryption encryption)
        {
            desEncryption = null;
            rapidPassiveEngine = engine;
            contactStore = store;
            chatRecordPersister = persister;
            infoTypes = types;
            talkBaseHelper = helper;
            desEncryption = encryption;
        }

        /// <summary>
        /// Combines the handler into the event, so a handler added twice is invoked twice per
        /// raise.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeSystemMessageInOrg(CbGeneric<TalkBase.SystemMessageInOrgContract, DateTime?> handler)
        {
            SystemMessageInOrgReceived += handler;
        }

        /// <summary>
        /// Removes the most recently added occurrence of the handler. Removing a handler that was
        /// never attached leaves the event unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeSystemMessageInOrg(CbGeneric<TalkBase.SystemMessageInOrgContract, DateTime?> handler)
        {
            SystemMessageInOrgReceived -= handler;
        }

        /// <summary>
        /// Forwards an organization-scoped system message and its optional time to subscribers.
        /// Nothing else happens, and nothing at all happens when no handler is attached.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseSystemMessageInOrg(TalkBase.SystemMessageInOrgContract contract, DateTime? occurTime)
        {
            if ((object)SystemMessageInOrgReceived != null) {
                SystemMessageInOrgReceived(contract, occurTime);
            }
        }

        /// <summary>
        /// Same combine semantics as the other Subscribe methods: duplicates are invoked once per
        /// addition.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeSystemMessage(CbGeneric<TalkBase.SystemMessageContract, DateTime?> handler)
        {
            SystemMessageReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeSystemMessage(CbGeneric<TalkBase.SystemMessageContract, DateTime?> handler)
        {
            SystemMessageReceived -= handler;
        }

        /// <summary>
        /// Pure pass-through of a system message; no persistence or contact change happens here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseSystemMessage(TalkBase.SystemMessageContract contract, DateTime? occurTime)
        {
            if ((object)SystemMessageReceived != null) {
                SystemMessageReceived(contract, occurTime);
            }
        }

        /// <summary>
        /// Attaches to LastWordsRecordReceived, which fires whenever any send or receive path sets
        /// a unit's LastWordsRecord.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeUnitChanged(CbGeneric<TalkBase.IUnit> handler)
        {
            LastWordsRecordReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeUnitChanged(CbGeneric<TalkBase.IUnit> handler)
        {
            LastWordsRecordReceived -= handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeUserIdNotified(CbGeneric<string> handler)
        {
            UserIdNotified += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeUserIdNotified(CbGeneric<string> handler)
        {
            UserIdNotified -= handler;
        }

        /// <summary>
        /// Forwards the user ID unchanged. There is no local store lookup, so the ID may name a
        /// user not yet loaded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseUserIdNotified(string userId)
        {
            if ((object)UserIdNotified != null) {
                UserIdNotified(userId);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeGroupIdNotified(CbGeneric<string> handler)
        {
            GroupIdNotified += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeGroupIdNotified(CbGeneric<string> handler)
        {
            GroupIdNotified -= handler;
        }

        /// <summary>
        /// Forwards the group ID unchanged to subscribers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseGroupIdNotified(string groupId)
        {
            if ((object)GroupIdNotified != null) {
                GroupIdNotified(groupId);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeMediaCommunicateRequested(CbGeneric<string, ClientType, CommunicateMediaType, CommunicateType, string> handler)
        {
            MultiMediaCommunicateRequestReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeMediaCommunicateRequested(CbGeneric<string, ClientType, CommunicateMediaType, CommunicateType, string> handler)
        {
            MultiMediaCommunicateRequestReceived -= handler;
        }

        /// <summary>
        /// Forwards all five arguments unchanged. Answering or ignoring the request is left to
        /// subscribers, which can reply through SendMediaCommunicate.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseMediaCommunicateRequested(string sourceId, ESFramework.ClientType clientType, TalkBase.CommunicateMediaType mediaType, TalkBase.CommunicateType commType, string tag)
        {
            if ((object)MultiMediaCommunicateRequestReceived != null) {
                MultiMediaCommunicateRequestReceived(sourceId, clientType, mediaType, commType, tag);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeChatIdNotified(CbGeneric<string> handler)
        {
            ChatIdNotified += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeChatIdNotified(CbGeneric<string> handler)
        {
            ChatIdNotified -= handler;
        }

        /// <summary>
        /// Forwards the chat ID unchanged to subscribers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseChatIdNotified(string chatId)
        {
            if ((object)ChatIdNotified != null) {
                ChatIdNotified(chatId);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeTextMessageReceived(CbGeneric<string, string, byte[], DateTime?, string, bool> handler)
        {
            TextMessageReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeTextMessageReceived(CbGeneric<string, string, byte[], DateTime?, string, bool> handler)
        {
            TextMessageReceived -= handler;
        }

        /// <summary>
        /// Handles an incoming text message in three steps. It decodes and stores the record, tells
        /// TextMessageReceived subscribers using the raw buffer, then updates last-words on an
        /// organization unit.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ReceiveTextMessage(string userid, string groupid, byte[] buff, DateTime? occurreTime, string guid, bool notifyMsg = true)
        {
            // Decrypts, deserializes, localizes media, persists and pushes the record to the main
            // window. The returned record is used below only to build the last-words entry.
            TalkBase.ChatMessageRecord chatrecord = OnChatRecordReceived(userid, buff);
            if ((object)TextMessageReceived != null) {
                TextMessageReceived(userid, groupid, buff, occurreTime, guid, notifyMsg);
            }
            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(chatrecord);
            // The lookup goes through the organization manager, not the general unit search. A
            // groupid that is not an organization unit therefore gets no last-words update and
            // raises no LastWordsRecordReceived.
            TalkBase.IUnit unit = contactStore.GetOrganizationManager().Get(groupid);
            if ((object)unit != null) {
                unit.LastWordsRecord = lw;
                if ((object)LastWordsRecordReceived != null) {
                    LastWordsRecordReceived(unit);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeChatRecordReceived(CbGeneric<string, string, TalkBase.ChatMessageRecord, string, bool> handler)
        {
            ChatRecordReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeChatRecordReceived(CbGeneric<string, string, TalkBase.ChatMessageRecord, string, bool> handler)
        {
            ChatRecordReceived -= handler;
        }

        /// <summary>
        /// Uses the same decode-and-persist path as ReceiveTextMessage, but subscribers get the
        /// decoded record instead of the raw buffer. Last-words go through
        /// OnUnitLastWordsRecordReceived, which searches all units by groupid.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ReceiveChatMessage(string userid, string groupid, byte[] buff, string guid, bool notifyMsg = true)
        {
            TalkBase.ChatMessageRecord record = OnChatRecordReceived(userid, buff);
            if ((object)ChatRecordReceived != null) {
                ChatRecordReceived(userid, groupid, record, guid, notifyMsg);
            }
            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(record);
            // groupid selects the unit whose preview changes. For a one-to-one delivery that unit
            // is whichever contact the caller passes as groupid.
            OnUnitLastWordsRecordReceived(groupid, lw);
        }

        /// <summary>
        /// Saves an incoming image or audio payload to a local file, builds and stores a record
        /// pointing at that file, raises one event and updates the speaker's last-words. The record
        /// is built locally from the contract rather than decoded from a serialized
        /// ChatMessageRecord, so no decryption step applies.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReceiveMultiMediaMessage(ESFramework.ClientType ct, int msgType, string speakerID, TalkBase.MultiMediaChatMessageContract chatRequest, string extandname)
        {
            // Only GroupAudioMessage and GroupImageMessage count as group. Any other code,
            // including codes this method does not expect, is handled as one-to-one.
            bool isgroup = msgType == infoTypes.GroupAudioMessage || msgType == infoTypes.GroupImageMessage;

            // ctype starts as 1 (image) and becomes 3 only for the two audio codes. For example,
            // GroupAudioMessage gives isgroup true and ctype 3, and ImageMessage gives isgroup
            // false and ctype 1.
            int ctype = 1;
            if (msgType == infoTypes.GroupAudioMessage || msgType == infoTypes.AudioMessage) {
                ctype = 3;
            }
            string fileName;
            string path = "";
            if (ctype == 1) {
                // The name is current user ID, a tag, the tick count and the sanitized extension.
                // With user u1, ticks 100 and extension png it is u1image100.png inside the
                // personal image folder.
                fileName = string.Format("{0}image{1}.{2}", rapidPassiveEngine.CurrentUserID, DateTime.Now.Ticks, ToFileExtension(extandname));
                path = EvteMex.Flat.Linux.SystemSettings.PersonalImageStoragePath + fileName;
            } else {
                // Audio is always saved with a .wav name, whatever extandname holds.
                fileName = string.Format("{0}audio{1}.wav", rapidPassiveEngine.CurrentUserID, DateTime.Now.Ticks);
                path = EvteMex.Flat.Linux.SystemSettings.PersonalAudioStoragePath + fileName;
            }


            // The bytes must be on disk before the record is built, because the record stores this
            // path as both its source and its thumbnail URL.
            ESBasic.Helpers.FileHelper.WriteBuffToFile(chatRequest.Info, path);
            TalkBase.ChatMessageRecord record = new TalkBase.ChatMessageRecord(rapidPassiveEngine.CurrentUserID, speakerID, isgroup, ctype, path, path);
            // Reuses the sender's GUID, which sendPicture and the audio senders copy from their
            // own record. Later recall, delete or forward by GUID can then find this local copy.
            record.GUID = chatRequest.GUID;

            chatRecordPersister.InsertChatMessageRecord(record);
            // Exactly one event fires. With isgroup true, ChatRecordReceived gets the current user
            // ID, the speaker, the record and extandname in the tag slot. Otherwise
            // GroupChatRecordReceived gets the client type, the speaker and the record.
            if (isgroup) {
                if ((object)ChatRecordReceived != null) {
                    ChatRecordReceived(rapidPassiveEngine.CurrentUserID, speakerID, record, extandname, true);
                }
            }
            if (!isgroup) {
                if ((object)GroupChatRecordReceived != null) {
                    GroupChatRecordReceived(ct, speakerID, record);
                }
            }

            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(record);
            // The last-words entry is applied to the unit named by speakerID.
            OnUnitLastWordsRecordReceived(speakerID, lw);
        }

        /// <summary>
        /// Keeps only characters that are not '/', not '\\' and not in
        /// Path.GetInvalidFileNameChars(). For example, "p/n\\g" becomes "png". Null or empty input
        /// is returned as is, so a null extension produces a saved name ending in a dot, such as
        /// u1image100.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ToFileExtension(string extendName)
        {
            if (string.IsNullOrEmpty(extendName)) {
                return extendName;
            }
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(extendName.Length);
            foreach (char c in extendName) {
                // Both slashes are tested explicitly because the invalid-name set is platform
                // dependent; on Linux it contains '/' and the NUL character but not '\\'.
                if (c != '/' && c != '\\' && Array.IndexOf(invalid, c) < 0) {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Handles a notice that someone forwarded an existing media record by reference. A local
        /// copy addressed from the current user to the accepter is recreated from the record
        /// already stored here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ReceiveTransferedMultiMedia(TalkBase.MultiMediaChatMessageTransferedContract chatRequest)
        {
            // The notice carries only the original GUID. If this client has no record under that
            // GUID, the notice is dropped and nothing is raised.
            TalkBase.ChatMessageRecord record = chatRecordPersister.GetChatMessageRecord4GUID(chatRequest.TransferedGuid);
            if (record == null) {
                return;
            }
            // The accepter's unit decides group versus one-to-one and is dereferenced without a
            // null check, so AccepterID must resolve to a unit.
            TalkBase.IUnit unit = contactStore.FindUnitAndLoad(chatRequest.AccepterID);
            TalkBase.ChatMessageRecord recordForSelf = new TalkBase.ChatMessageRecord(contactStore.GetSelf().ID, chatRequest.AccepterID, unit.UnitType == UnitType.Group, record.ChatMessageType, record.SourceFileUrl, record.ThumbnailUrl);
            // Runs the record overload, which may download the thumbnail or assign a local audio
            // path, then persists the copy and pushes it to the main window.
            OnChatRecordReceived(contactStore.GetSelf().ID, recordForSelf);
            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(recordForSelf);

            // IsGroupChat2 selects exactly one of the two events below. One-to-one subscribers
            // always see ClientType.Mobile here, whatever device sent the forward.
            if ((object)ChatRecordReceived != null && recordForSelf.IsGroupChat2) {
                ChatRecordReceived(recordForSelf.SpeakerID, recordForSelf.AudienceID, recordForSelf, "", true);
            }

            if ((object)SingleChatRecordReceived != null && !recordForSelf.IsGroupChat2) {
                SingleChatRecordReceived(recordForSelf.SpeakerID, ClientType.Mobile, recordForSelf, true);
            }

            OnUnitLastWordsRecordReceived(unit.ID, lw);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeSingleChatRecordReceived(CbGeneric<string, ESFramework.ClientType, TalkBase.ChatMessageRecord, bool> handler)
        {
            SingleChatRecordReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeSingleChatRecordReceived(CbGeneric<string, ESFramework.ClientType, TalkBase.ChatMessageRecord, bool> handler)
        {
            SingleChatRecordReceived -= handler;
        }

        /// <summary>
        /// Decodes and stores through OnChatRecordReceived, raises SingleChatRecordReceived with
        /// the sender's client type, then sets last-words on the sender's unit (userid).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ReceiveSingleChatMessage(string userid, ESFramework.ClientType ct, byte[] buff, bool notifyMsg = true)
        {
            TalkBase.ChatMessageRecord record = OnChatRecordReceived(userid, buff);
            if ((object)SingleChatRecordReceived != null) {
                SingleChatRecordReceived(userid, ct, record, notifyMsg);
            }

            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(record);
            OnUnitLastWordsRecordReceived(userid, lw);
        }

        /// <summary>
        /// Decryption must happen first: with a cipher configured, the incoming bytes are DES
        /// ciphertext and would not deserialize into a record. Deserialization starts at offset 0,
        /// so the whole buffer must be one serialized ChatMessageRecord.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override TalkBase.ChatMessageRecord OnChatRecordReceived(string myid, byte[] record)
        {
            if ((object)desEncryption != null)
            {
                // Reassigns only the local parameter. Callers that also pass their buffer to
                // events, as ReceiveTextMessage does, still hold the original bytes.
                record = desEncryption.Decrypt(record);
            }
            TalkBase.ChatMessageRecord chatrecord = CompactPropertySerializer.Default.Deserialize<TalkBase.ChatMessageRecord>(record, 0);
            return OnChatRecordReceived(myid, chatrecord);
        }

        /// <summary>
        /// Localizes media, fixes the file size, persists, then hands the record to the main
        /// window, in that order. The returned object is the same instance that was passed in,
        /// possibly with rewritten URLs or size.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChatMessageRecord OnChatRecordReceived(string myid, TalkBase.ChatMessageRecord chatrecord)
        {
            // An image (type 1) whose thumbnail URL is not an existing local file gets the
            // thumbnail downloaded into the personal image folder as a .jpeg. A URL that already
            // names a local file, as with copies built from this client's own sends, skips the
            // download.
            if (chatrecord.ChatMessageType == 1 && !string.IsNullOrEmpty(chatrecord.ThumbnailUrl) && !System.IO.File.Exists(chatrecord.ThumbnailUrl))
            {
                string picName = string.Format("{0}image{1}.jpeg", myid, DateTime.Now.Ticks);
                HttpDownload.HttpFileDownloader downloader = new HttpDownload.HttpFileDownloader(chatrecord.ThumbnailUrl, EvteMex.Flat.Linux.SystemSettings.PersonalImageStoragePath + picName);
                string thumbPic = downloader.DownloadFile();
                // A null or empty result from DownloadFile leaves the original URL in place, so a
                // failed download keeps the remote address.
                if (!string.IsNullOrEmpty(thumbPic))
                {
                    chatrecord.ThumbnailUrl = thumbPic;
                }
            }

            // For audio (type 3) with a non-empty source URL, a download runs into a new .wav path
            // in the personal audio folder, and that path is then written to SourceFileUrl.
            if (chatrecord.ChatMessageType == 3 && !string.IsNullOrEmpty(chatrecord.SourceFileUrl))
            {
                string fileName = string.Format("{0}audio{1}.wav", myid, DateTime.Now.Ticks);
                string path = EvteMex.Flat.Linux.SystemSettings.PersonalAudioStoragePath + fileName;
                HttpDownload.HttpFileDownloader filedownloader = new HttpDownload.HttpFileDownloader(chatrecord.ThumbnailUrl, path);
                filedownloader.DownloadFile();
                if (!string.IsNullOrEmpty(path))
                {
                    chatrecord.SourceFileUrl = path;
                }
            }

            // For type 2, EmotionString is parsed as a whole number of bytes. For example, "2048"
            // sets SourceFileSize to 2048, while text that is not a valid long leaves the size
            // unchanged.
            if (chatrecord.ChatMessageType == 2)
            {
                long size = 0L;
                if (long.TryParse(chatrecord.EmotionString, out size))
                {
                    chatrecord.SourceFileSize = size;
                }
            }

            // Persisting after the rewrites means the stored record points at the local copies.
            chatRecordPersister.InsertChatMessageRecord(chatrecord);
            // Login.LoginWindow.mainWin is read on every call, so whichever window it references
            // at that moment receives myid and the record through DelegateRunner.RunAction2.
            Invocation.DelegateRunner.RunAction2<string, TalkBase.ChatMessageRecord>(Login.LoginWindow.mainWin.AddChatMessage, myid, chatrecord);
            return chatrecord;
        }

        /// <summary>
        /// Flags the record as not displayed instead of deleting it, so it can still be found by
        /// GUID. Nothing is sent and no event fires.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void HideChatRecord(string recordGuid)
        {
            chatRecordPersister.SetChatRecordNoDisplay(recordGuid);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeGroupChatRecordReceived(CbGeneric<ESFramework.ClientType, string, TalkBase.ChatMessageRecord> handler)
        {
            GroupChatRecordReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeGroupChatRecordReceived(CbGeneric<ESFramework.ClientType, string, TalkBase.ChatMessageRecord> handler)
        {
            GroupChatRecordReceived -= handler;
        }

        /// <summary>
        /// Does not go through OnChatRecordReceived, so no media download, size parsing or
        /// main-window push happens. It only decrypts when configured, deserializes, persists,
        /// raises GroupChatRecordReceived and sets last-words on the unit named by userid.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReceiveGroupChatMessage(ESFramework.ClientType ct, string userid, byte[] record)
        {
            if ((object)desEncryption != null)
            {
                record = desEncryption.Decrypt(record);
            }
            TalkBase.ChatMessageRecord chatrecord = CompactPropertySerializer.Default.Deserialize<TalkBase.ChatMessageRecord>(record, 0);
            chatRecordPersister.InsertChatMessageRecord(chatrecord);

            if ((object)GroupChatRecordReceived != null)
            {
                GroupChatRecordReceived(ct, userid, chatrecord);
            }

            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(chatrecord);
            OnUnitLastWordsRecordReceived(userid, lw);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeChatRecordDeleted(CbGeneric<string, string, bool> handler)
        {
            ChatRecordDeleted += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeChatRecordDeleted(CbGeneric<string, string, bool> handler)
        {
            ChatRecordDeleted -= handler;
        }

        /// <summary>
        /// Removes the local record by GUID, then notifies subscribers. Nothing is sent to the
        /// server, and notifyMsg (false by default) is passed through unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DeleteChatRecord(string userId, string guid, bool notifyMsg = false)
        {
            chatRecordPersister.DeleteChatRecord4GUID(guid);
            if ((object)ChatRecordDeleted != null)
            {
                ChatRecordDeleted(userId, guid, notifyMsg);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeSnapchatRead(CbGeneric<string, TalkBase.SnapchatMessageRead> handler)
        {
            SnapchatMessageReadReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeSnapchatRead(CbGeneric<string, TalkBase.SnapchatMessageRead> handler)
        {
            SnapchatMessageReadReceived -= handler;
        }

        /// <summary>
        /// Deletes the local copy by GUID before raising the event, so handlers already see it gone
        /// from the persister.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ReadSnapchatMessage(string accepterId, TalkBase.SnapchatMessageRead record)
        {
            chatRecordPersister.DeleteChatRecord4GUID(record.GUID);
            if ((object)SnapchatMessageReadReceived != null)
            {
                SnapchatMessageReadReceived(accepterId, record);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeChatRecallNotified(CbGeneric<string, string, bool> handler)
        {
            ChatRecallNotified += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeChatRecallNotified(CbGeneric<string, string, bool> handler)
        {
            ChatRecallNotified -= handler;
        }

        /// <summary>
        /// Only forwards the recall notice. This method does not touch the persister, so deleting
        /// the recalled record is up to subscribers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseChatRecallNotified(string sourceId, string recordGuid, bool flag)
        {
            if ((object)ChatRecallNotified != null)
            {
                ChatRecallNotified(sourceId, recordGuid, flag);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeAtMemberNotified(CbGeneric<string, string, string> handler)
        {
            AtMemberNotified += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeAtMemberNotified(CbGeneric<string, string, string> handler)
        {
            AtMemberNotified -= handler;
        }

        /// <summary>
        /// Forwards the three strings unchanged and in order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseAtMemberNotified(string first, string second, string third)
        {
            if ((object)AtMemberNotified != null)
            {
                AtMemberNotified(first, second, third);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeMediaCommunicateAnswered(CbGeneric<string, ESFramework.ClientType, TalkBase.CommunicateMediaType, bool> handler)
        {
            MediaCommunicateAnswerOnOtherDeviceReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeMediaCommunicateAnswered(CbGeneric<string, ESFramework.ClientType, TalkBase.CommunicateMediaType, bool> handler)
        {
            MediaCommunicateAnswerOnOtherDeviceReceived -= handler;
        }

        /// <summary>
        /// Forwards the notice that a media call was answered on another device, with the client
        /// type, media type and waitAccept flag unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnMediaCommunicateAnswerOnOtherDevice(string myid, ESFramework.ClientType ct, TalkBase.CommunicateMediaType mt, bool waitAccept)
        {
            if ((object)MediaCommunicateAnswerOnOtherDeviceReceived != null) {
                MediaCommunicateAnswerOnOtherDeviceReceived(myid, ct, mt, waitAccept);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeMissedMediaCall(CbGeneric<string, ESFramework.ClientType, string, TalkBase.CommunicateMediaType, DateTime> handler)
        {
            MissMediaCallReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeMissedMediaCall(CbGeneric<string, ESFramework.ClientType, string, TalkBase.CommunicateMediaType, DateTime> handler)
        {
            MissMediaCallReceived -= handler;
        }

        /// <summary>
        /// Forwards a missed-call notice, whose fields SendMissMediaCall fills on the sending side,
        /// unchanged to subscribers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseMissedMediaCall(string source, ESFramework.ClientType ct, string dest, TalkBase.CommunicateMediaType mt, DateTime occurrTime)
        {
            if ((object)MissMediaCallReceived != null) {
                MissMediaCallReceived(source, ct, dest, mt, occurrTime);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeAddFriendRequestReceived(CbGeneric<string, string> handler)
        {
            AddFriendRequestReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeAddFriendRequestReceived(CbGeneric<string, string> handler)
        {
            AddFriendRequestReceived -= handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeAddFriendHandled(CbGeneric<string, bool, bool> handler)
        {
            HandleFriendRequestReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeAddFriendHandled(CbGeneric<string, bool, bool> handler)
        {
            HandleFriendRequestReceived -= handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeAddFriendRequestPageReceived(CbGeneric<EvteMex.AddFriendRequestPage> handler)
        {
            AddFriendRequestPageUpdated += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeAddFriendRequestPageReceived(CbGeneric<EvteMex.AddFriendRequestPage> handler)
        {
            AddFriendRequestPageUpdated -= handler;
        }

        /// <summary>
        /// Forwards an incoming friend request. The request is answered later through
        /// HandleAddFriendRequest, and no contact change happens here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnAddFriendRequestReceived(string myid, string requesterId)
        {
            if ((object)AddFriendRequestReceived != null) {
                AddFriendRequestReceived(myid, requesterId);
            }
        }

        /// <summary>
        /// Handles the answer to a friend request, from either side of it. Local contacts change
        /// only on agreement, and the event fires for both outcomes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnHandleAddFriendRequestReceived(TalkBase.HandleAddFriendRequestContract e)
        {
            bool agreed = e.IsAgreed;
            // isHandler is true when the current user sent the original request. For example, with
            // self u1, requester u1 and accepter u2, isHandler is true and the other party is u2.
            bool isHandler = e.RequesterID == contactStore.GetSelf().ID;

            string userId = isHandler ? e.AccepterID : e.RequesterID;
            if (agreed) {
                TUser user = contactStore.GetUser(userId);
                contactStore.AddUnit(user);
                // The catalog name always comes from the current user's side: RequesterCatalogName
                // when self requested, AccepterCatalogName when self accepted.
                string cataName = isHandler ? e.RequesterCatalogName : e.AccepterCatalogName;
                contactStore.GetSelf().AddFriend(userId, cataName);
                // Order matters: the user is added as a unit and to self's friend list before
                // OnFriendAccepted runs, so the store's listeners see a complete friend.
                contactStore.OnFriendAccepted(user);
            }
            if ((object)HandleFriendRequestReceived != null) {
                HandleFriendRequestReceived(userId, isHandler, agreed);
            }
        }

        /// <summary>
        /// Forwards the friend-request page to subscribers without reading it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnAddFriendRequestPageReceived(EvteMex.AddFriendRequestPage e)
        {
            if ((object)AddFriendRequestPageUpdated != null)
            {
                AddFriendRequestPageUpdated(e);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeAddGroupRequestReceived(CbGeneric<string, string, string> handler)
        {
            AddGroupRequestReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeAddGroupRequestReceived(CbGeneric<string, string, string> handler)
        {
            AddGroupRequestReceived -= handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeAddGroupRequestHandled(CbGeneric<string, string, bool> handler)
        {
            HandleGroupRequestReceived += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeAddGroupRequestHandled(CbGeneric<string, string, bool> handler)
        {
            HandleGroupRequestReceived -= handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeAddGroupRequestPageReceived(CbGeneric<EvteMex.AddGroupRequestPage> handler)
        {
            AddGroupRequestPageUpdated += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeAddGroupRequestPageReceived(CbGeneric<EvteMex.AddGroupRequestPage> handler)
        {
            AddGroupRequestPageUpdated -= handler;
        }

        /// <summary>
        /// Forwards an incoming request to join a group, with its hints text. HandleAddGroupRequest
        /// answers it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnAddGroupRequestReceived(string requesterId, string groupId, string hints)
        {
            if ((object)AddGroupRequestReceived != null)
            {
                AddGroupRequestReceived(requesterId, groupId, hints);
            }
        }

        /// <summary>
        /// On agreement the requester is added to the local copy of the group, which is loaded
        /// first if needed. The returned group is used without a null check. The event fires for
        /// refusals too.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnHandleAddGroupRequestReceived(string requesterId, string groupId, bool agreed)
        {
            if (agreed)
            {
                contactStore.GetOrLoadGroup(groupId, false).AddMember(requesterId);
            }
            if ((object)HandleGroupRequestReceived != null)
            {
                HandleGroupRequestReceived(requesterId, groupId, agreed);
            }
        }

        /// <summary>
        /// Forwards the group-request page to subscribers unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnAddGroupRequestPageReceived(EvteMex.AddGroupRequestPage e)
        {
            if ((object)AddGroupRequestPageUpdated != null) {
                AddGroupRequestPageUpdated(e);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeFileTransferProgressed(CbGeneric<string, string, double> handler)
        {
            FileTransferProgressed += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeFileTransferProgressed(CbGeneric<string, string, double> handler)
        {
            FileTransferProgressed -= handler;
        }

        /// <summary>
        /// Forwards the two strings and the progress value unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseFileTransferProgressed(string first, string second, double third)
        {
            if ((object)FileTransferProgressed != null)
            {
                FileTransferProgressed(first, second, third);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeFriendDeleteNotified(CbGeneric<string> handler)
        {
            FriendDeleteNotified += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeFriendDeleteNotified(CbGeneric<string> handler)
        {
            FriendDeleteNotified -= handler;
        }

        /// <summary>
        /// Public but not an override, so it runs only when other code calls it. It does not remove
        /// the friend from the store.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RaiseFriendDeleteNotified(string friendId)
        {
            if ((object)FriendDeleteNotified != null)
            {
                FriendDeleteNotified(friendId);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeGroupNotified(CbGeneric<string, string> handler)
        {
            GroupNotified += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeGroupNotified(CbGeneric<string, string> handler)
        {
            GroupNotified -= handler;
        }

        /// <summary>
        /// Notices whose source is the current user are dropped. For example, with self u1,
        /// RaiseGroupNotified("u1", "g1") raises nothing, so subscribers hear only about changes
        /// made by others.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseGroupNotified(string sourceId, string groupId)
        {
            if (contactStore.GetSelf().ID == sourceId) {
                return;
            }
            if ((object)GroupNotified != null) {
                GroupNotified(sourceId, groupId);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeGroupDissolved(CbGeneric<string> handler)
        {
            GroupDissolved += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeGroupDissolved(CbGeneric<string> handler)
        {
            GroupDissolved -= handler;
        }

        /// <summary>
        /// Only notifies subscribers. The group is not removed from the contact store here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void RaiseGroupDissolved(string groupId)
        {
            if ((object)GroupDissolved != null)
            {
                GroupDissolved(groupId);
            }
        }

        /// <summary>
        /// Sends a one-to-one text record, stores it, and sets the last-words preview on the target
        /// user. Returns the record that was sent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChatMessageRecord SendChatMessage(string chatterID, TalkBase.ChatBoxContent2 content, bool snapchat = false, ChatRecords.ChatInputRecord quote = null)
        {
            // false marks a one-to-one record.
            TalkBase.ChatMessageRecord cmr = new TalkBase.ChatMessageRecord(contactStore.GetSelf().ID, chatterID, content, false);
            // The flag is stored as 1 or 0, not as a bool.
            cmr.IsSnapchat = snapchat ? 1 : 0;
            if (quote != null)
            {
                // The quote is stored as its ToString() text, so the receiver gets text and not
                // the ChatInputRecord object.
                cmr.QuoteMessage = quote.ToString();
            }
            // Encryption applies only to the bytes on the wire. The persister below receives the
            // unencrypted record object.
            byte[] record = CompactPropertySerializer.Default.Serialize<TalkBase.ChatMessageRecord>(cmr);
            byte[] outPutBuffRec = record;
            if ((object)desEncryption != null)
            {
                outPutBuffRec = desEncryption.Encrypt(record);
            }
            // The record is inserted locally only after SendMessage returns, so an exception
            // thrown by the send leaves no local copy and no last-words change.
            rapidPassiveEngine.SendMessage(null, infoTypes.Chat, outPutBuffRec, chatterID, false, null);
            chatRecordPersister.InsertChatMessageRecord(cmr);
            // The preview text comes from GetTextWithPicPlaceholder, which puts a fixed
            // placeholder string where pictures are. IsSnapchat2 is copied onto the preview entry.
            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(rapidPassiveEngine.CurrentUserID, chatterID, false, cmr.GetTextWithPicPlaceholder("[图片]"));
            lw.IsSnapchat = cmr.IsSnapchat2;
            // Only a contact known as a user gets the preview update. Unlike
            // OnUnitLastWordsRecordReceived, this lookup does not search groups.
            TUser user = contactStore.GetUser(chatterID);
            if ((object)user != null)
            {
                user.LastWordsRecord = lw;
                if ((object)LastWordsRecordReceived != null)
                {
                    LastWordsRecordReceived(user);
                }
            }
            return cmr;
        }

        /// <summary>
        /// Routes each target separately. A unit whose type is Group gets SendGroupChatMessage with
        /// no @ members. Otherwise an ID starting with "Org_" gets SendOrgChatMessage, and anything
        /// else a one-to-one send. For example, [g1, Org_7, u2] with g1 a group produces one group,
        /// one organization and one one-to-one send.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForwardMessages(List<string> targetIds, TalkBase.ChatBoxContent2 content)
        {
            foreach (var userId in targetIds) {
                // FindUnitAndLoad's result is dereferenced before the prefix test, so every
                // target, organization IDs included, must resolve to a unit.
                if (contactStore.FindUnitAndLoad(userId).UnitType == UnitType.Group) {
                    SendGroupChatMessage(userId, content, string.Empty, null);
                } else if (userId.StartsWith("Org_")) {
                    SendOrgChatMessage(userId, content, null);
                } else {
                    SendChatMessage(userId, content, false, null);
                }
            }
        }

        /// <summary>
        /// Forwards a stored record to several targets, choosing how by the record's type. Any
        /// failure ends in a notice to the user instead of an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForwardChatRecordByGuid(List<string> targetIds, string recordGuid)
        {
            try
            {
                TalkBase.ChatMessageRecord record = chatRecordPersister.GetChatMessageRecord4GUID(recordGuid);
                // Type 0 records are re-sent as fresh chat content rebuilt from the stored record,
                // so each target gets a new GUID and a new last-words entry.
                if (record.ChatMessageType == 0) {
                    ForwardMessages(targetIds, record.GetChatBoxContent2());
                    return;
                }
                // Type 4 records are re-sent as person cards carrying the stored ContentString.
                if (record.ChatMessageType == 4) {
                    foreach (var userId in targetIds) {
                        SendPersonCard(userId, record.ContentString);
                    }
                    return;
                }

                // Every other type is forwarded by reference to the original GUID, and only within
                // 7 days of OccureTime. A record from 8 days ago shows a notice and sends nothing.
                if (record.OccureTime.AddDays(7) < DateTime.Now) {
                    Dialogs3.Notifier.ShowMessage("已超过7天的消息无法转发", "温馨提示");
                    return;
                }
                // This check sits after the early branches, so it guards only the by-reference
                // path; those branches iterate targetIds directly.
                if (targetIds == null || targetIds.Count == 0) {
                    return;
                }
                foreach (string userId in targetIds) {
                    sendRecordTransferedMessage(userId, record);
                }
            }
            catch (Exception ex)
            {
                // Catches anything, including a GUID with no stored record (the type test then
                // dereferences null) and failed sends. Targets already sent to before the failure
                // stay sent.
                Dialogs3.Notifier.ShowMessage("转发消息失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Sends a by-reference forward of a media record to one target and stores a local copy
        /// pointing at the original URLs. Returns null without sending when the target is empty or
        /// the record is null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private TalkBase.ChatMessageRecord sendRecordTransferedMessage(string targetId, TalkBase.ChatMessageRecord record)
        {
            if (string.IsNullOrEmpty(targetId) || record == null) {
                return null;
            }
            TalkBase.IUnit unit = contactStore.FindUnitAndLoad(targetId);
            // The group flag comes from the target's unit type, which must resolve because it is
            // dereferenced.
            TalkBase.ChatMessageRecord recordSend = new TalkBase.ChatMessageRecord(contactStore.GetSelf().ID, targetId, unit.UnitType == UnitType.Group, record.ChatMessageType, record.SourceFileUrl, record.ThumbnailUrl);
            TalkBase.MultiMediaChatMessageTransferedContract contract = new TalkBase.MultiMediaChatMessageTransferedContract(targetId, record.GUID);
            // The contract takes the new local record's GUID, so the contract and this local copy
            // share an identifier, while TransferedGuid still names the original.
            contract.GUID = recordSend.GUID;
            // The destination argument is null, so the target travels only inside the contract.
            rapidPassiveEngine.SendMessage(null, infoTypes.MultMessageTransfered, CompactPropertySerializer.Default.Serialize<TalkBase.MultiMediaChatMessageTransferedContract>(contract), null, true, null);
            chatRecordPersister.InsertChatMessageRecord(recordSend);
            // This preview uses the type-code constructor instead of text, so media forwards show
            // a type-based entry.
            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(rapidPassiveEngine.CurrentUserID, targetId, recordSend.IsGroupChat2, record.ChatMessageType);
            OnUnitLastWordsRecordReceived(targetId, lw);
            return recordSend;
        }

        /// <summary>
        /// Sends a picture from disk to one contact. Returns null when the path is empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChatMessageRecord SendImageFile(string chatterID, string filepath, bool snapchat = false, string guid = null)
        {
            if (string.IsNullOrEmpty(filepath)) {
                return null;
            }
            // All later steps use the copy in the personal image folder, so the stored record
            // keeps pointing at a file this client owns.
            filepath = BackupPicture(filepath);
            byte[] imageBuff = System.IO.File.ReadAllBytes(filepath);
            // The image is opened only to read its size and is disposed at once.
            // System.Drawing.Size just carries the two numbers.
            Image img = Image.FromFile(filepath);
            System.Drawing.Size s = new System.Drawing.Size(img.Width, img.Height);
            img.Dispose();
            return sendPicture(chatterID, filepath, imageBuff, s.Width, s.Height, false, snapchat, guid);
        }

        /// <summary>
        /// Saves the bitmap as .jpeg into the personal image folder, reads those bytes back, and
        /// takes the dimensions from the bitmap itself. Returns null for a null bitmap.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChatMessageRecord SendImageBitmap(string chatterID, Bitmap bitmap, bool snapchat = false, string guid = null)
        {
            if ((object)bitmap == null) {
                return null;
            }
            string savedPath = BackupPictureFromImage(bitmap);
            byte[] imageBuff = System.IO.File.ReadAllBytes(savedPath);
            return sendPicture(chatterID, savedPath, imageBuff, bitmap.Width, bitmap.Height, false, snapchat, guid);
        }

        /// <summary>
        /// Shared by all four picture senders: it builds a type 1 record, sends a
        /// MultiMediaChatMessageContract with the image bytes, stores the record and updates the
        /// preview. The message code is GroupImageMessage or ImageMessage depending on isGroupChat.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private TalkBase.ChatMessageRecord sendPicture(string targetId, string filepath, byte[] imageBuff, int width, int height, bool isGroupChat, bool snapchat = false, string guid = null)
        {
            // Source and thumbnail URL are the same local path, so the record overload of
            // OnChatRecordReceived never downloads a thumbnail for this record.
            TalkBase.ChatMessageRecord record = new TalkBase.ChatMessageRecord(contactStore.GetSelf().ID, targetId, isGroupChat, 1, filepath, filepath);
            record.IsSnapchat = snapchat ? 1 : 0;
            // A caller-supplied GUID replaces the generated one, so the returned record carries
            // the caller's GUID.
            if (!string.IsNullOrEmpty(guid)) {
                record.GUID = guid;
            }
            TalkBase.MultiMediaChatMessageContract contract = new TalkBase.MultiMediaChatMessageContract(targetId, imageBuff);
            contract.ImageHeight = height;
            contract.ImageWidth = width;
            // The receiver copies this GUID onto its own record in ReceiveMultiMediaMessage, so
            // both sides know the message under one GUID.
            contract.GUID = record.GUID;
            int msgType = isGroupChat ? infoTypes.GroupImageMessage : infoTypes.ImageMessage;
            // Send errors are logged through Assets.AvatarCache's logger and swallowed. The record
            // is still persisted, previewed and returned even when sending failed.
            try {
                rapidPassiveEngine.SendMessage(null, msgType, CompactPropertySerializer.Default.Serialize<TalkBase.MultiMediaChatMessageContract>(contract), ESBasic.Helpers.FileHelper.GetExtendName(filepath), 10 * 1024, false, null);
            } catch (Exception ex) {
                Assets.AvatarCache.GetLogger().Log(ex, "发送图片消息出错！", ESBasic.Loggers.ErrorLevel.Standard);
            }


            chatRecordPersister.InsertChatMessageRecord(record);
            // The preview is built with the group flag false and type code 1, and is applied to
            // targetId through the general unit lookup.
            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(rapidPassiveEngine.CurrentUserID, targetId, false, 1);
            OnUnitLastWordsRecordReceived(targetId, lw);
            return record;
        }

        /// <summary>
        /// Sends a voice message to one contact: the AudioMessage is serialized, saved locally,
        /// wrapped in a contract and sent, then stored and previewed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChatMessageRecord SendAudioMessage(string targetId, OMCS.Passive.ShortMessages.AudioMessage audio, string guid = null)
        {
            // The path is folder + "audio" + self ID + "-" + ticks + ".wav". For example, folder
            // /a/, user u1 and ticks 100 give /a/audiou1-100.wav.
            string fullPath = string.Format(@"{0}audio{1}-{2}.wav", EvteMex.Flat.Linux.SystemSettings.PersonalAudioStoragePath, contactStore.GetSelf().ID, DateTime.Now.Ticks);
            // The same serialized bytes are written to the file and sent inside the contract, so
            // the saved file holds the serialized AudioMessage.
            byte[] buff = CompactPropertySerializer.Default.Serialize<OMCS.Passive.ShortMessages.AudioMessage>(audio);
            ESBasic.Helpers.FileHelper.WriteBuffToFile(buff, fullPath);
            // false marks one-to-one, and type 3 marks audio. Both URLs point at the saved file.
            TalkBase.ChatMessageRecord record = new TalkBase.ChatMessageRecord(contactStore.GetSelf().ID, targetId, false, 3, fullPath, fullPath);
            if (!string.IsNullOrEmpty(guid)) {
                record.GUID = guid;
            }
            TalkBase.MultiMediaChatMessageContract talkBaseMessage = new TalkBase.MultiMediaChatMessageContract(targetId, buff);
            talkBaseMessage.GUID = record.GUID;
            // Sent unencrypted to targetId. The record is stored only after the send returns.
            rapidPassiveEngine.SendMessage(null, infoTypes.AudioMessage, CompactPropertySerializer.Default.Serialize<TalkBase.MultiMediaChatMessageContract>(talkBaseMessage), targetId, false, null);

            chatRecordPersister.InsertChatMessageRecord(record);
            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(rapidPassiveEngine.CurrentUserID, targetId, false, 3);
            OnUnitLastWordsRecordReceived(targetId, lw);
            return record;
        }

        /// <summary>
        /// Sends a type 4 card record carrying the given content string to a user or group. Returns
        /// null, sending nothing, when the target does not resolve to a unit.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChatMessageRecord SendPersonCard(string targetId, string addGroupContent)
        {
            TalkBase.IUnit unit = contactStore.FindUnitAndLoad(targetId);
            if ((object)unit == null) {
                return null;
            }
            TalkBase.ChatMessageRecord record = new TalkBase.ChatMessageRecord(contactStore.GetSelf().ID, targetId, unit.UnitType == UnitType.Group, 4, "", "");

            record.ContentString = addGroupContent;
            // The whole record is serialized without encryption. The destination argument is null,
            // so the target is carried inside the record as its audience.
            rapidPassiveEngine.SendMessage(null, infoTypes.PersonCardMessage, CompactPropertySerializer.Default.Serialize<TalkBase.ChatMessageRecord>(record), null, false, null);

            chatRecordPersister.InsertChatMessageRecord(record);
            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(rapidPassiveEngine.CurrentUserID, targetId, unit.UnitType == UnitType.Group, 4);
            OnUnitLastWordsRecordReceived(targetId, lw);
            return record;
        }

        /// <summary>
        /// Tells the original sender that a snapchat message was read. A null notice is ignored,
        /// and the payload is encrypted when a cipher is configured.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SendSnapchatRead(TalkBase.SnapchatMessageRead record)
        {
            if ((object)record == null) {
                return;
            }
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.SnapchatMessageRead>(record);
            if ((object)desEncryption != null)
            {
                buff = desEncryption.Encrypt(buff);
            }
            // Addressed to SourceCreatorID, the creator of the message that was read.
            rapidPassiveEngine.SendMessage(null, infoTypes.SnapchatRead, buff, record.SourceCreatorID, 1024 * 2, true, null);
        }

        /// <summary>
        /// Group counterpart of SendChatMessage: it builds a group record with @ members and an
        /// optional quote, encrypts if configured, sends to the group, stores it and updates the
        /// group's preview.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChatMessageRecord SendGroupChatMessage(string groupID, TalkBase.ChatBoxContent2 content, string atMemberIds, ChatRecords.ChatInputRecord quote = null)
        {
            TalkBase.ChatMessageRecord cmr = new TalkBase.ChatMessageRecord(contactStore.GetSelf().ID, groupID, content, true);
            // atMemberIds is stored exactly as given, one string. ForwardMessages passes an empty
            // string.
            cmr.AtMemberIDs = atMemberIds;
            if (quote != null)
            {
                cmr.QuoteMessage = quote.ToString();
            }
            byte[] record = CompactPropertySerializer.Default.Serialize<TalkBase.ChatMessageRecord>(cmr);
            byte[] outPutBuffRec = record;
            if ((object)desEncryption != null)
            {
                outPutBuffRec = desEncryption.Encrypt(record);
            }
            rapidPassiveEngine.SendMessage(null, infoTypes.GroupChat, outPutBuffRec, groupID, false, null);
            chatRecordPersister.InsertChatMessageRecord(cmr);
            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(rapidPassiveEngine.CurrentUserID, groupID, true, cmr.GetTextWithPicPlaceholder("[图片]"));
            // false is passed through unchanged. A null group skips only the preview; the message
            // has already been sent and stored.
            TGroup group = contactStore.GetOrLoadGroup(groupID, false);
            if ((object)group != null)
            {
                group.LastWordsRecord = lw;
                if ((object)LastWordsRecordReceived != null)
                {
                    LastWordsRecordReceived(group);
                }
            }

            return cmr;
        }

        /// <summary>
        /// Sends a picture file to groupID as a group picture with snapchat false. Otherwise it
        /// follows the same copy, measure and send steps as SendImageFile, and returns null for an
        /// empty path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChatMessageRecord SendSnapchatImageFile(string groupID, string filepath, string guid)
        {
            if (string.IsNullOrEmpty(filepath)) {
                return null;
            }
            filepath = BackupPicture(filepath);
            byte[] imageBuff = System.IO.File.ReadAllBytes(filepath);
            Image img = Image.FromFile(filepath);
            System.Drawing.Size s = new System.Drawing.Size(img.Width, img.Height);
            img.Dispose();

            return sendPicture(groupID, filepath, imageBuff, s.Width, s.Height, true, false, guid);
        }

        /// <summary>
        /// Group version of SendImageBitmap: it saves as .jpeg, sends as a group picture with
        /// snapchat false, and returns null for a null bitmap.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChatMessageRecord SendSnapchatImageBitmap(string groupId, Bitmap bitmap, string guid = null)
        {
            if ((object)bitmap == null) {
                return null;
            }
            string savedPath = BackupPictureFromImage(bitmap);

            return sendPicture(groupId, savedPath, System.IO.File.ReadAllBytes(savedPath), bitmap.Width, bitmap.Height, true, false, guid);
        }

        /// <summary>
        /// Group counterpart of SendAudioMessage. It returns null for a null message and marks the
        /// record as group (true) with type 3.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChatMessageRecord SendGroupAudioMessage(string groupID, OMCS.Passive.ShortMessages.AudioMessage audio, string guid = null)
        {
            if ((object)audio == null) {
                return null;
            }

            // The path follows the same pattern as SendAudioMessage, for example
            // /a/audiou1-100.wav for user u1 at ticks 100.
            string fullPath = string.Format(@"{0}audio{1}-{2}.wav", EvteMex.Flat.Linux.SystemSettings.PersonalAudioStoragePath, contactStore.GetSelf().ID, DateTime.Now.Ticks);
            byte[] buff = CompactPropertySerializer.Default.Serialize<OMCS.Passive.ShortMessages.AudioMessage>(audio);
            ESBasic.Helpers.FileHelper.WriteBuffToFile(buff, fullPath);
            TalkBase.ChatMessageRecord record = new TalkBase.ChatMessageRecord(contactStore.GetSelf().ID, groupID, true, 3, fullPath, fullPath);
            if (!string.IsNullOrEmpty(guid)) {
                record.GUID = guid;
            }
            TalkBase.MultiMediaChatMessageContract contract = new TalkBase.MultiMediaChatMessageContract(groupID, buff);
            contract.GUID = record.GUID;
            // Sent unencrypted with the GroupAudioMessage code, which the receiving side treats as
            // group audio (isgroup true, ctype 3).
            rapidPassiveEngine.SendMessage(null, infoTypes.GroupAudioMessage, CompactPropertySerializer.Default.Serialize<TalkBase.MultiMediaChatMessageContract>(contract), groupID, false, null);

            chatRecordPersister.InsertChatMessageRecord(record);
            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(rapidPassiveEngine.CurrentUserID, groupID, true, 3);
            OnUnitLastWordsRecordReceived(groupID, lw);
            return record;
        }

        /// <summary>
        /// Copies the file to folder + "image" + self ID + "-" + ticks + "." + extension,
        /// overwriting any file with that name. For example, user u1, ticks 100 and a.png give
        /// imageu1-100.png. Returns null for an empty path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string BackupPicture(string picPath)
        {
            if (string.IsNullOrEmpty(picPath)) {
                return null;
            }
            string extendName = ESBasic.Helpers.FileHelper.GetExtendName(picPath);
            string newPath = string.Format(@"{0}image{1}-{2}.{3}", EvteMex.Flat.Linux.SystemSettings.PersonalImageStoragePath, contactStore.GetSelf().ID, DateTime.Now.Ticks, extendName);
            System.IO.File.Copy(picPath, newPath, true);

            return newPath;
        }

        /// <summary>
        /// Always saves with a jpeg extension, through Imaging.ControlExtensions.SaveToFile, and
        /// returns the new path for the caller to read back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string BackupPictureFromImage(Bitmap image)
        {
            string newPath = string.Format(@"{0}image{1}-{2}.{3}", EvteMex.Flat.Linux.SystemSettings.PersonalImageStoragePath, contactStore.GetSelf().ID, DateTime.Now.Ticks, "jpeg");
            Imaging.ControlExtensions.SaveToFile(image, newPath);

            return newPath;
        }

        /// <summary>
        /// Organization counterpart of SendChatMessage. It builds a group-style record, encrypts if
        /// configured, sends with the OrgChat code, stores it and updates the organization unit's
        /// preview.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChatMessageRecord SendOrgChatMessage(string orgID, TalkBase.ChatBoxContent2 content, string atMemberIds = null)
        {
            // true marks a group-style record even though the target is an organization.
            TalkBase.ChatMessageRecord cmr = new TalkBase.ChatMessageRecord(contactStore.GetSelf().ID, orgID, content, true);

            byte[] record = CompactPropertySerializer.Default.Serialize<TalkBase.ChatMessageRecord>(cmr);
            byte[] outPutBuffRec = record;
            if ((object)desEncryption != null)
            {
                outPutBuffRec = desEncryption.Encrypt(record);
            }
            rapidPassiveEngine.SendMessage(null, infoTypes.OrgChat, outPutBuffRec, orgID, false, null);
            chatRecordPersister.InsertChatMessageRecord(cmr);
            TalkBase.LastWordsRecord lw = new TalkBase.LastWordsRecord(rapidPassiveEngine.CurrentUserID, orgID, true, cmr.GetTextWithPicPlaceholder("[图片]"));
            // The preview is set only if the organization manager knows orgID. The general unit
            // search is not used here.
            TalkBase.IUnit unit = contactStore.GetOrganizationManager().Get(orgID);
            if ((object)unit != null)
            {
                unit.LastWordsRecord = lw;
                if ((object)LastWordsRecordReceived != null)
                {
                    LastWordsRecordReceived(unit);
                }
            }
            return cmr;
        }

        /// <summary>
        /// Shared by most send and receive paths: finds the unit by ID across all contacts (loading
        /// it if needed), replaces its LastWordsRecord and raises LastWordsRecordReceived. An ID
        /// that does not resolve is ignored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnUnitLastWordsRecordReceived(string catchId, TalkBase.LastWordsRecord lw)
        {
            TalkBase.IUnit unit = contactStore.FindUnitAndLoad(catchId);
            if ((object)unit != null)
            {
                unit.LastWordsRecord = lw;
                if ((object)LastWordsRecordReceived != null)
                {
                    LastWordsRecordReceived(unit);
                }
            }
        }

        /// <summary>
        /// A null or empty recordId does nothing. Otherwise the GUID is sent as UTF-8 to
        /// receiverId, and the local record is deleted only after the send returns.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RecallMessage(string receiverId, string recordId)
        {
            if (string.IsNullOrEmpty(recordId)) {
                return;
            }
            rapidPassiveEngine.SendMessage(null, infoTypes.RecallMessage, Encoding.UTF8.GetBytes(recordId), receiverId, true, null);
            chatRecordPersister.DeleteChatRecord4GUID(recordId);
        }

        /// <summary>
        /// Sends the Vibration code with no payload to receiverId.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SendVibration(string receiverId)
        {
            rapidPassiveEngine.SendMessage(null, infoTypes.Vibration, null, receiverId, false, null);
        }

        /// <summary>
        /// Sends a typing notice with no payload through CustomizeOutter, passing
        /// ActionTypeOnChannelIsBusy.Discard as the busy-channel action.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SendInputingNotify(string receiverId)
        {
            rapidPassiveEngine.CustomizeOutter.Send(receiverId, infoTypes.InputingNotify, null, true, ActionTypeOnChannelIsBusy.Discard);
        }

        /// <summary>
        /// Blocking query for a page of 10 records exchanged with otherId, starting at startGUID.
        /// The reply is deserialized from offset 0 as a record list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TalkBase.ChatMessageRecord> GetChatRecordList4Load(string otherId, string startGUID)
        {
            TalkBase.GetChatRecordPage4LoadContract contract = new TalkBase.GetChatRecordPage4LoadContract(rapidPassiveEngine.CurrentUserID, otherId, startGUID, 10);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.GetChatRecordPage4LoadContract>(contract);
            byte[] recordBuff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetChatRecordList4Load, buff);
            return CompactPropertySerializer.Default.Deserialize<List<TalkBase.ChatMessageRecord>>(recordBuff, 0);
        }

        /// <summary>
        /// Blocking query with no payload for the first one-to-one chat records.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TalkBase.ChatMessageRecord> LoadFirstChatRecords()
        {
            byte[] recordBuff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetFirstChatRecordList, null);
            return CompactPropertySerializer.Default.Deserialize<List<TalkBase.ChatMessageRecord>>(recordBuff, 0);
        }

        /// <summary>
        /// Blocking query with no payload for the first group chat records.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TalkBase.ChatMessageRecord> LoadFirstGroupChatRecords()
        {
            byte[] recordBuff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetFirstGroupChatRecordList, null);
            return CompactPropertySerializer.Default.Deserialize<List<TalkBase.ChatMessageRecord>>(recordBuff, 0);
        }

        /// <summary>
        /// Sends a media-call signal. A missing client type is encoded as -1, otherwise as the
        /// enum's int value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SendMediaCommunicate(string receiverId, TalkBase.CommunicateMediaType mediaType, TalkBase.CommunicateType commType, string senderId, ESFramework.ClientType? ct = null)
        {
            int tmpct = -1;
            if (ct.HasValue)
            {
                tmpct = (int)ct.Value;
            }

            TalkBase.MediaCommunicateContract contract = new TalkBase.MediaCommunicateContract(mediaType, commType, senderId, tmpct);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.MediaCommunicateContract>(contract);
            // Request and IgnoreOnceBusy go through SendMessage with senderId as the destination
            // argument. Every other communicate type goes through CustomizeOutter.Send to
            // receiverId.
            if (commType == CommunicateType.Request || commType == CommunicateType.IgnoreOnceBusy)
            {
                rapidPassiveEngine.SendMessage(receiverId, infoTypes.MediaCommunicate, buff, senderId, true, null);
            }
            else
            {
                rapidPassiveEngine.CustomizeOutter.Send(receiverId, infoTypes.MediaCommunicate, buff);
            }
        }

        /// <summary>
        /// Builds a missed-call contract from self to targetUserId, stamped with this machine's
        /// DateTime.Now, and sends it. Nothing is stored locally.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SendMissMediaCall(string targetUserId, TalkBase.CommunicateMediaType mediaType, bool visible = false)
        {
            TalkBase.MissMediaCallContract e = new TalkBase.MissMediaCallContract();
            e.SourceUserID = contactStore.GetSelf().ID;
            e.DestUserID = targetUserId;
            e.MissCallType = mediaType;
            e.OccurrenceTime = DateTime.Now;

            rapidPassiveEngine.SendMessage(null, infoTypes.MissMediaCall, CompactPropertySerializer.Default.Serialize<TalkBase.MissMediaCallContract>(e), targetUserId, false, null);
        }

        /// <summary>
        /// Sends idOrName as UTF-8 (null throws ArgumentNullException from GetBytes) and reads the
        /// reply as a List&lt;TUser&gt;, which is converted to a list of IUser.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TalkBase.IUser> SearchUserList(string idOrName)
        {
            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.SearchUser, Encoding.UTF8.GetBytes(idOrName));
            return ESBasic.Collections.CollectionConverter.ConvertListUpper<TalkBase.IUser, TUser>(CompactPropertySerializer.Default.Deserialize<List<TUser>>(buff, 0));
        }

        /// <summary>
        /// Sends the filter and paging values in a GetUserPageContract. The reply is read as
        /// UserPage&lt;CydebexUser&gt;, a fixed type that does not depend on TUser.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.UserPage<CydebexUser> GetUserPage(string filterKey, int pageIndex, int pageSize)
        {
            TalkBase.GetUserPageContract contract = new TalkBase.GetUserPageContract();
            contract.UserIdOrName = filterKey;
            contract.PageIndex = pageIndex;
            contract.PageSize = pageSize;

            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetUserPage, CompactPropertySerializer.Default.Serialize<TalkBase.GetUserPageContract>(contract));
            return CompactPropertySerializer.Default.Deserialize<TalkBase.UserPage<CydebexUser>>(buff, 0);
        }

        /// <summary>
        /// A null reply returns null; otherwise the reply is read as a TUser.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.IUser GetUserInfo(string userId)
        {
            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetUserInfo, Encoding.UTF8.GetBytes(userId));
            if (buff == null) {
                return null;
            }
            return CompactPropertySerializer.Default.Deserialize<TUser>(buff, 0);
        }

        /// <summary>
        /// Sends a friend request naming self as requester, with the catalog and hints, addressed
        /// to requestId. No local change happens here; OnHandleAddFriendRequestReceived adds the
        /// friend when an agreed answer to this user's request is handled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RequestAddFriend(string requestId, string catacogName, string hints)
        {
            TalkBase.RequestAddFriendContract contract = new TalkBase.RequestAddFriendContract(contactStore.GetSelf().ID, requestId, catacogName, hints);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.RequestAddFriendContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.RequestAddFriend, buff, requestId, true, null);
        }

        /// <summary>
        /// Answers a request from accepterId, naming self as the answering side. On agreement,
        /// GetUser(accepterId) must return a user, because its ID is read without a null check
        /// before the friend is added and registered.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void HandleAddFriendRequest(string accepterId, string catacogName, bool IsAgree)
        {
            TalkBase.HandleAddFriendRequestContract contract = new TalkBase.HandleAddFriendRequestContract(accepterId, contactStore.GetSelf().ID, catacogName, IsAgree);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.HandleAddFriendRequestContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.HandleAddFriendRequest, buff, accepterId, true, null);
            if (IsAgree) {
                TUser user = contactStore.GetUser(accepterId);
                contactStore.GetSelf().AddFriend(user.ID, catacogName);
                contactStore.RegisterUser(user);
            }
        }

        /// <summary>
        /// Asks for the first page of 20 friend requests for the current user. The request is sent
        /// without waiting, so no reply is read here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetAddFriendPage()
        {
            TalkBase.GetAddFriendPageContract contract = new TalkBase.GetAddFriendPageContract(rapidPassiveEngine.CurrentUserID, 0, 20);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.GetAddFriendPageContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.GetAddFriendPage, buff, null, false, null);
        }

        /// <summary>
        /// Adds a friend directly through a blocking query. The first four reply bytes are read as
        /// an AddFriendResult, and only Success registers the user and adds it to self's friend
        /// list under catacogName.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.AddFriendResult AddFriend2(string friendId, string catacogName)
        {
            TalkBase.AddFriendContract contract = new TalkBase.AddFriendContract(friendId, catacogName);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.AddFriendContract>(contract);
            byte[] resultBuff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.AddFriend, buff);
            TalkBase.AddFriendResult result = (TalkBase.AddFriendResult)BitConverter.ToInt32(resultBuff, 0);
            if (result == AddFriendResult.Success) {
                TUser user = contactStore.GetUser(friendId);
                contactStore.RegisterUser(user);
                contactStore.GetSelf().AddFriend(user.ID, catacogName);
            }
            return result;
        }

        /// <summary>
        /// Sends the removal first, then drops the friend from self's list and deletes the user
        /// from the store. An exception from the send leaves local state unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveFriend2(string friendId)
        {
            rapidPassiveEngine.SendMessage(null, infoTypes.RemoveFriend, Encoding.UTF8.GetBytes(friendId), null, true, null);
            contactStore.GetSelf().RemoveFriend(friendId);
            contactStore.DeleteUser(friendId);
        }

        /// <summary>
        /// Sends userId and reads the first reply byte as a bool (nonzero is true). A null or empty
        /// reply throws from BitConverter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsInBlackList(string userId)
        {
            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.InHisBlackList, Encoding.UTF8.GetBytes(userId));
            return BitConverter.ToBoolean(buff, 0);
        }

        /// <summary>
        /// Sends the new comment name, then updates it both on self and on the store's unit.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ChangeUnitCommentName2(string userId, string commentName)
        {
            TalkBase.ChangeCommentNameContract contract = new TalkBase.ChangeCommentNameContract(userId, commentName);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.ChangeCommentNameContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.ChangeUnitCommentName, buff, null, true, null);
            contactStore.GetSelf().ChangeUnitCommentName(userId, commentName);
            contactStore.SetUnitComment(userId, commentName);
        }

        /// <summary>
        /// The local move happens before the send. The destination argument is an empty string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void MoveFriend2(string userId, string originalCatalog, string targetCatalog)
        {
            contactStore.GetSelf().MoveFriend(userId, originalCatalog, targetCatalog);
            TalkBase.MoveFriendToOtherCatalogContract contract = new TalkBase.MoveFriendToOtherCatalogContract(userId, originalCatalog, targetCatalog);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.MoveFriendToOtherCatalogContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.MoveFriendToOtherCatalog, buff, string.Empty, true, null);
        }

        /// <summary>
        /// The local catalog is removed before the send. The catalog name is both the UTF-8 payload
        /// and the destination argument.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveFriendCatalog(string catalogname)
        {
            contactStore.GetSelf().RemvoeFriendCatalog(catalogname);
            rapidPassiveEngine.SendMessage(null, infoTypes.RemoveFriendCatalog, Encoding.UTF8.GetBytes(catalogname), catalogname, true, null);
        }

        /// <summary>
        /// Renames the catalog locally, then sends the rename.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ChangeFriendCatalogName2(string originalCatalog, string catalogName, bool async)
        {
            contactStore.GetSelf().ChangeFriendCatalogName(originalCatalog, catalogName);
            TalkBase.ChangeCatalogContract contract = new TalkBase.ChangeCatalogContract(originalCatalog, catalogName);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.ChangeCatalogContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.ChangeFriendCatalogName, buff, null, true, null);
        }

        /// <summary>
        /// Adds the catalog locally, then sends its name as UTF-8 with an empty destination.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddFriendCatalog2(string name)
        {
            contactStore.GetSelf().AddFriendCatalog(name);
            rapidPassiveEngine.SendMessage(null, infoTypes.AddFriendCatalog, Encoding.UTF8.GetBytes(name), string.Empty, true, null);
        }

        /// <summary>
        /// Blocking query with no payload, whose reply is read as a list of group IDs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> GetAllGroupIds()
        {
            byte[] groups = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetAllGroupIDs, null);
            return CompactPropertySerializer.Default.Deserialize<List<string>>(groups, 0);
        }

        /// <summary>
        /// Sends a join request naming self as requester. OnHandleAddGroupRequestReceived adds the
        /// member locally when an agreed answer arrives.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RequestAddGroup(string groupId, string hints)
        {
            TalkBase.RequestAddGroupContract contract = new TalkBase.RequestAddGroupContract(contactStore.GetSelf().ID, groupId, hints);
            rapidPassiveEngine.SendMessage(null, infoTypes.RequestAddGroup, CompactPropertySerializer.Default.Serialize<TalkBase.RequestAddGroupContract>(contract), null, true, null);
        }

        /// <summary>
        /// Sends the answer to requesterId only; the local member list is not changed here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void HandleAddGroupRequest(string requesterId, string groupId, bool IsAgree)
        {
            TalkBase.HandleAddGroupRequestContract contract = new TalkBase.HandleAddGroupRequestContract(requesterId, groupId, IsAgree);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.HandleAddGroupRequestContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.HandleAddGroupRequest, buff, requesterId, true, null);
        }

        /// <summary>
        /// Asks for the first 1000 group requests for the current user. The request is sent without
        /// waiting.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetAddGroupPage()
        {
            TalkBase.GetAddGroupPageContract contract = new TalkBase.GetAddGroupPageContract(rapidPassiveEngine.CurrentUserID, 0, 1000);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.GetAddGroupPageContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.GetAddGroupPage, buff, null, false, null);
        }

        /// <summary>
        /// Shortcut for creating a GroupType.Normal group.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.CreateGroupResult CreateGroup(string groupId, string groupName, string announce,
            List<string> memberIds, bool ForAdmin = false)
        {
            return CreateGroup(GroupType.Normal, groupId, groupName, announce, memberIds, ForAdmin);
        }

        /// <summary>
        /// Creates a group through a blocking query, and changes local state only when the server
        /// reports success.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.CreateGroupResult CreateGroup(
            GroupType type,
            string groupId, string groupName, string announce,
            List<string> memberIds, bool ForAdmin = false)
        {
            TalkBase.CreateGroupContract contract = new TalkBase.CreateGroupContract(type, groupId, groupName, announce, memberIds, ForAdmin);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.CreateGroupContract>(contract);
            byte[] resultBuff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.CreateGroup, buff);
            // The first four reply bytes are read as the result code; a reply shorter than four
            // bytes throws from BitConverter.
            TalkBase.CreateGroupResult result = (TalkBase.CreateGroupResult)BitConverter.ToInt32(resultBuff, 0);
            // On Success, self joins the group ID, and a TGroup built by talkBaseHelper (with
            // self's ID passed first) is added to the store. Any other result leaves local state
            // untouched.
            if (result == TalkBase.CreateGroupResult.Success) {
                contactStore.GetSelf().JoinGroup(groupId);
                TGroup group = talkBaseHelper.DoCreateGroup(contactStore.GetSelf().ID, groupId, groupName, announce, memberIds, ForAdmin);
                contactStore.AddGroup(group);
            }
            return result;
        }

        /// <summary>
        /// Joins through a blocking query. On Success, self joins the group and the group is loaded
        /// into the store; otherwise nothing changes locally.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.JoinGroupResult JoinGroup2(string groupId)
        {
            byte[] resultBuff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.JoinGroup, Encoding.UTF8.GetBytes(groupId));
            TalkBase.JoinGroupResult result = (TalkBase.JoinGroupResult)BitConverter.ToInt32(resultBuff, 0);
            if (result == TalkBase.JoinGroupResult.Success) {
                contactStore.GetSelf().JoinGroup(groupId);
                contactStore.GetOrLoadGroup(groupId, false);
            }
            return result;
        }

        /// <summary>
        /// Sends the search text as UTF-8 and reads the reply as a List&lt;TGroup&gt; converted to
        /// a list of IGroup.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TalkBase.IGroup> SearchGroupList(string idOrName)
        {
            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.SearchGroup, Encoding.UTF8.GetBytes(idOrName));
            return ESBasic.Collections.CollectionConverter.ConvertListUpper<TalkBase.IGroup, TGroup>(CompactPropertySerializer.Default.Deserialize<List<TGroup>>(buff, 0));
        }

        /// <summary>
        /// filterKey is sent as the group-name filter with the paging values. The reply is read as
        /// GroupPage&lt;CydebexGroup&gt;.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.GroupPage<CydebexGroup> GetGroupPage(string filterKey, int pageIndex, int pageSize)
        {
            TalkBase.GetGroupPageContract contract = new TalkBase.GetGroupPageContract();
            contract.GroupName = filterKey;
            contract.PageIndex = pageIndex;
            contract.PageSize = pageSize;
            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetGroupPage, CompactPropertySerializer.Default.Serialize<TalkBase.GetGroupPageContract>(contract));
            return CompactPropertySerializer.Default.Deserialize<TalkBase.GroupPage<CydebexGroup>>(buff, 0);
        }

        /// <summary>
        /// Sends groupId and reads the reply directly as a TGroup.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.IGroup GetGroup(string groupId)
        {
            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetGroup, Encoding.UTF8.GetBytes(groupId));
            return CompactPropertySerializer.Default.Deserialize<TGroup>(buff, 0);
        }

        /// <summary>
        /// Sends the quit with the group ID as UTF-8, then removes the group from the store and
        /// from self's group list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void QuitGroup2(string groupId)
        {
            rapidPassiveEngine.SendMessage(null, infoTypes.QuitGroup, Encoding.UTF8.GetBytes(groupId), null, true, null);
            contactStore.RemoveGroup(groupId);
            contactStore.GetSelf().QuitGroup(groupId);
        }

        /// <summary>
        /// Same local steps as QuitGroup2, but with the DeleteGroup code.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DeleteGroup(string groupId)
        {
            rapidPassiveEngine.SendMessage(null, infoTypes.DeleteGroup, Encoding.UTF8.GetBytes(groupId), null, true, null);
            contactStore.RemoveGroup(groupId);
            contactStore.GetSelf().QuitGroup(groupId);
        }

        /// <summary>
        /// A group that cannot be loaded sends nothing. Otherwise the change is sent, the local
        /// group's name and announcement are overwritten, and OnGroupInfoChanged is called with the
        /// current user as the operator.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ChangeGroupInfo(string groupId, string groupName, string groupAnn)
        {
            TGroup group = contactStore.GetOrLoadGroup(groupId, false);
            if ((object)group == null) {
                return;
            }
            TalkBase.ChangeGroupInfoContract contract = new TalkBase.ChangeGroupInfoContract(rapidPassiveEngine.CurrentUserID, groupId, groupName, groupAnn);
            rapidPassiveEngine.CustomizeOutter.Send(infoTypes.ChangeGroupInfo, CompactPropertySerializer.Default.Serialize<TalkBase.ChangeGroupInfoContract>(contract));
            group.Name = groupName;
            group.Announce = groupAnn;
            contactStore.OnGroupInfoChanged(groupId, rapidPassiveEngine.CurrentUserID);
        }

        /// <summary>
        /// Computes both sides of the difference between the stored member list and curMemberList
        /// and sends them. For example, stored [a, b, c] and current [b, c, d] send new [d] and
        /// quit [a]. The local MemberList is not changed here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ChangeGroupMembers(string groupId, List<string> curMemberList)
        {
            TGroup group = contactStore.GetOrLoadGroup(groupId, false);
            if ((object)group == null) {
                return;
            }
            List<string> newMemberIDs = new List<string>();
            List<string> quitMemberIDs = new List<string>();

            // A duplicate in curMemberList that is not a current member appears twice in
            // newMemberIDs.
            foreach (string str in curMemberList) {
                if (!group.MemberList.Contains(str)) {
                    newMemberIDs.Add(str);
                }
            }

            foreach (string str in group.MemberList) {
                if (!curMemberList.Contains(str)) {
                    quitMemberIDs.Add(str);
                }
            }

            TalkBase.ChangeGroupMembersContract contract = new TalkBase.ChangeGroupMembersContract(groupId, newMemberIDs, quitMemberIDs);
            rapidPassiveEngine.CustomizeOutter.Send(infoTypes.ChangeGroupMembers, CompactPropertySerializer.Default.Serialize<TalkBase.ChangeGroupMembersContract>(contract));
        }

        /// <summary>
        /// Broadcasts the file name as UTF-8 to the group's members through ContactsOutter, passing
        /// ActionTypeOnChannelIsBusy.Continue.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void NotifyGroupFileUploaded(string groupId, string fileName)
        {
            rapidPassiveEngine.ContactsOutter.Broadcast(groupId, infoTypes.GroupFileUploadedNotify, Encoding.UTF8.GetBytes(fileName), null, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// An item with no OrgID gets one from StringHelper.CreateDateTimeString before
        /// serialization, so the server and the local manager see the same ID. The item must
        /// actually be a TOrgItem, or the cast throws InvalidCastException. Returns the OrgID that
        /// was used.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string AddOrgItem2(TalkBase.IOrgItem orgItem)
        {
            if (string.IsNullOrEmpty(orgItem.OrgID)) {
                orgItem.OrgID = ESBasic.Helpers.StringHelper.CreateDateTimeString();
            }
            byte[] buff = CompactPropertySerializer.Default.Serialize<TOrgItem>((TOrgItem)orgItem);
            rapidPassiveEngine.SendMessage(null, infoTypes.AddOrgItem, buff, null, false, null);
            contactStore.GetOrganizationManager().AddOrgItem((TOrgItem)orgItem);
            return orgItem.OrgID;
        }

        /// <summary>
        /// Sends the updated item, then updates it in the organization manager. The same cast rule
        /// as AddOrgItem2 applies.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateOrgItem2(TalkBase.IOrgItem orgItem)
        {
            byte[] buff = CompactPropertySerializer.Default.Serialize<TOrgItem>((TOrgItem)orgItem);
            rapidPassiveEngine.SendMessage(null, infoTypes.UpdateOrgItem, buff, null, false, null);
            contactStore.GetOrganizationManager().UpdateOrgItem((TOrgItem)orgItem);
        }

        /// <summary>
        /// Sends the ID as UTF-8, then deletes the item locally.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DeleteOrgItem2(string orgID)
        {
            byte[] buff = Encoding.UTF8.GetBytes(orgID);
            rapidPassiveEngine.SendMessage(null, infoTypes.DeleteOrgItem, buff, null, false, null);
            contactStore.GetOrganizationManager().DeleteOrgItem(orgID);
        }

        /// <summary>
        /// Wraps the arguments in a SystemMessageContract with the current user as sender and sends
        /// it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SendSystemMessage(string addServiceLocation, int serviceAssembly, byte[] content, string serviceAuthority, bool notifyAll)
        {
            TalkBase.SystemMessageContract contract = new TalkBase.SystemMessageContract(rapidPassiveEngine.CurrentUserID, addServiceLocation, serviceAssembly, content, serviceAuthority, notifyAll);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.SystemMessageContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.SystemMessage, buff, null, 1024 * 2, false, null);
        }

        /// <summary>
        /// Same as SendSystemMessage, with an isForAllOrg flag and the SystemMessageInOrg code.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SendSystemMessageInOrg(string addServiceLocation, bool isForAllOrg, int serviceAssembly, byte[] content, string serviceAuthority, bool notifyAll)
        {
            TalkBase.SystemMessageInOrgContract contract = new TalkBase.SystemMessageInOrgContract(rapidPassiveEngine.CurrentUserID, addServiceLocation, isForAllOrg, serviceAssembly, content, serviceAuthority, notifyAll);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.SystemMessageInOrgContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.SystemMessageInOrg, buff, null, 1024 * 2, false, null);
        }

        /// <summary>
        /// The store is updated first, and the value sent is read back from self's UserStatus. The
        /// server therefore gets whatever the store holds after SetUserStatus, as the BitConverter
        /// bytes of its int value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ChangeMyStatus(TalkBase.UserStatus status)
        {
            contactStore.SetUserStatus(rapidPassiveEngine.CurrentUserID, status);
            rapidPassiveEngine.CustomizeOutter.Send(infoTypes.ChangeStatus, BitConverter.GetBytes((int)contactStore.GetSelf().UserStatus));
        }

        /// <summary>
        /// The result code comes from the first four reply bytes. No local state changes, whatever
        /// the result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TalkBase.ChangePasswordResult ChangePassword(string oldPassword, string newPassword)
        {
            TalkBase.ChangePasswordContract contract = new TalkBase.ChangePasswordContract(oldPassword, newPassword);
            byte[] resultBuff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.ChangePassword, CompactPropertySerializer.Default.Serialize<TalkBase.ChangePasswordContract>(contract));
            TalkBase.ChangePasswordResult result = (TalkBase.ChangePasswordResult)BitConverter.ToInt32(resultBuff, 0);
            return result;
        }

        /// <summary>
        /// Sends the new fields, then writes them locally with self's version raised by one, for
        /// example 5 becomes 6.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ChangeMyBaseInfo(string nickName, string thinking, string email, string mobile)
        {
            TalkBase.ChangeUserBaseInfoContract contract = new TalkBase.ChangeUserBaseInfoContract(rapidPassiveEngine.CurrentUserID, nickName, thinking, email, mobile);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.ChangeUserBaseInfoContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.ChangeMyBaseInfo, buff, "", true, null);
            contactStore.UpdateUserInfo(rapidPassiveEngine.CurrentUserID, nickName, thinking, email, mobile, contactStore.GetSelf().Version + 1, null);
        }

        /// <summary>
        /// Sends the new head image, then writes it locally with the version raised by one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ChangeMyHeadImage(int imageIndex, byte[] img)
        {
            TalkBase.ChangeHeadImageContract contract = new TalkBase.ChangeHeadImageContract(rapidPassiveEngine.CurrentUserID, imageIndex, img);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.ChangeHeadImageContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.ChangeMyHeadImage, buff, null, true, null);
            contactStore.UpdateUserHeadImage(rapidPassiveEngine.CurrentUserID, imageIndex, img, contactStore.GetSelf().Version + 1);
        }

        /// <summary>
        /// Wraps one key and value into a one-entry dictionary; a null key throws
        /// ArgumentNullException from Dictionary.Add.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ChangeMyBusinessInfo(string key, string value, bool saveIntoDb, bool updateVersion)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add(key, value);
            ChangeMyBusinessInfo(dict, saveIntoDb, updateVersion);
        }

        /// <summary>
        /// The version is raised only when updateVersion is set: with Version 5, true stores 6 and
        /// false keeps 5. The message is sent before the local update.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ChangeMyBusinessInfo(Dictionary<string, string> values, bool saveIntoDb, bool updateVersion)
        {
            TalkBase.ChangeUserBusinessInfoContract contract = new TalkBase.ChangeUserBusinessInfoContract(rapidPassiveEngine.CurrentUserID, values, saveIntoDb, updateVersion);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.ChangeUserBusinessInfoContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.ChangeMyBusinessInfo, buff, null, 1024 * 2, false, null);
            int version = updateVersion ? contactStore.GetSelf().Version + 1 : contactStore.GetSelf().Version;
            contactStore.UpdateUserBusinessInfo(rapidPassiveEngine.CurrentUserID, values, version);
        }

        /// <summary>
        /// Reads the last stored one-to-one and group GUIDs from Client2.AppServices' persister
        /// (not the injected one), using "" when none exists. Each is sent as its own request. The
        /// replies are not read here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RequestOfflineMessages()
        {
            string lastRecordGUID = Client2.AppServices.GetChatContext().ChatRecordPersister().GetLastGUID4ChatRecord(false) ?? "";
            string lastGroupGUID = Client2.AppServices.GetChatContext().ChatRecordPersister().GetLastGUID4ChatRecord(true) ?? "";
            rapidPassiveEngine.CustomizeOutter.Send(infoTypes.GetOfflineMessage, Encoding.UTF8.GetBytes(lastRecordGUID));
            rapidPassiveEngine.CustomizeOutter.Send(infoTypes.GetGroupOfflineMessage, Encoding.UTF8.GetBytes(lastGroupGUID));
        }

        /// <summary>
        /// Asks for offline messages without sending a last-record GUID.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RequestOfflineMessagesWithoutRecord()
        {
            rapidPassiveEngine.CustomizeOutter.Send(infoTypes.GetOfflineMessageWithoutChatRecord, null);
        }

        /// <summary>
        /// Blocking version of the one-to-one offline request. A null list in the reply yields an
        /// empty result, and each OfflineMessage's Information bytes are deserialized from offset 0
        /// into a ChatMessageRecord. The records are not persisted here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TalkBase.ChatMessageRecord> LoadOfflineMessages()
        {
            string lastRecordGUID = Client2.AppServices.GetChatContext().ChatRecordPersister().GetLastGUID4ChatRecord(false) ?? "";
            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetOfflineMessage, Encoding.UTF8.GetBytes(lastRecordGUID));
            List<TalkBase.OfflineMessage> records = CompactPropertySerializer.Default.Deserialize<List<TalkBase.OfflineMessage>>(buff, 0);
            List<TalkBase.ChatMessageRecord> records2 = new List<TalkBase.ChatMessageRecord>();
            if (records == null) {
                return records2;
            }
            foreach (TalkBase.OfflineMessage offMsg in records) {
                TalkBase.ChatMessageRecord record = CompactPropertySerializer.Default.Deserialize<TalkBase.ChatMessageRecord>(offMsg.Information, 0);
                records2.Add(record);
            }
            return records2;
        }

        /// <summary>
        /// Same as LoadOfflineMessages for groups: the per-group lists are flattened group by group
        /// into one list. A null reply list gives an empty result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TalkBase.ChatMessageRecord> LoadGroupOfflineMessages()
        {
            string lastGroupID = Client2.AppServices.GetChatContext().ChatRecordPersister().GetLastGUID4ChatRecord(true) ?? "";
            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetGroupOfflineMessage, Encoding.UTF8.GetBytes(lastGroupID));
            List<TalkBase.GroupOfflineMessage> groups = CompactPropertySerializer.Default.Deserialize<List<TalkBase.GroupOfflineMessage>>(buff, 0);
            List<TalkBase.ChatMessageRecord> records = new List<TalkBase.ChatMessageRecord>();
            if (groups == null) {
                return records;
            }
            foreach (TalkBase.GroupOfflineMessage group in groups) {
                foreach (TalkBase.OfflineMessage offMsg in group.OfflineMessages) {
                    TalkBase.ChatMessageRecord record = CompactPropertySerializer.Default.Deserialize<TalkBase.ChatMessageRecord>(offMsg.Information, 0);
                    records.Add(record);
                }
            }
            return records;
        }

        /// <summary>
        /// Asks for offline files with no payload. Results are delivered elsewhere, not read here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RequestOfflineFiles()
        {
            rapidPassiveEngine.CustomizeOutter.Send(infoTypes.GetOfflineFile, null);
        }

        /// <summary>
        /// The first reply byte decides success. The user is removed locally only when it is true,
        /// with the current user passed as the remover.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool DeleteUser(string userId)
        {
            byte[] resultBuff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.DeleteUser, Encoding.UTF8.GetBytes(userId));
            bool result = BitConverter.ToBoolean(resultBuff, 0);
            if (result) {
                contactStore.RemoveUser(userId, rapidPassiveEngine.CurrentUserID);
            }
            return result;
        }

        /// <summary>
        /// A user not yet in the store is loaded through GetUser and nothing else happens. A known
        /// user is refreshed by sending its current version.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RefreshUser(string userId)
        {
            bool needupload = !contactStore.ContainsUser(userId);
            if (needupload) {
                contactStore.GetUser(userId);
                return;
            }

            TUser oU = contactStore.GetUser(userId);
            TalkBase.GetUserInfoNewVersionContract contract = new TalkBase.GetUserInfoNewVersionContract(userId, oU.Version);
            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetUserInfoNewVersion, CompactPropertySerializer.Default.Serialize<TalkBase.GetUserInfoNewVersionContract>(contract));
            // A null reply leaves the cached user unchanged. Otherwise the reply replaces it
            // through UpdateUser.
            if (buff == null) {
                return;
            }
            TUser u = CompactPropertySerializer.Default.Deserialize<TUser>(buff, 0);
            contactStore.UpdateUser(u);
        }

        /// <summary>
        /// Runs RefreshUser on the thread pool and returns at once. The Task is not returned, so
        /// callers cannot await it or observe its exceptions.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RefreshUserAsync(string userId)
        {
            System.Threading.Tasks.Task.Run(() => RefreshUser(userId));
        }

        /// <summary>
        /// A secTime of zero or less sends nothing. Otherwise a ban naming self as operator is
        /// sent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BanGroupUser(string groupId, string userId, string banInfo, double secTime)
        {
            if (secTime <= 0) {
                return;
            }
            TalkBase.GroupBan4UserContract contract = new TalkBase.GroupBan4UserContract(groupId, contactStore.GetSelf().ID, userId, banInfo, secTime);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.GroupBan4UserContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.GroupBan4User, buff, null, true, null);
        }

        /// <summary>
        /// Sends the removal with self's ID as the destination argument.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveGroupBanForUser(string groupId, string userId)
        {
            TalkBase.RemoveGroupBan4UserContract contract = new TalkBase.RemoveGroupBan4UserContract(groupId, userId);
            byte[] buff = CompactPropertySerializer.Default.Serialize<TalkBase.RemoveGroupBan4UserContract>(contract);
            rapidPassiveEngine.SendMessage(null, infoTypes.RemoveGroupBan4User, buff, contactStore.GetSelf().ID, true, null);
        }

        /// <summary>
        /// Sends the check with no payload and groupId as the destination argument.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CheckGroupBanForCurrentUser(string groupId)
        {
            rapidPassiveEngine.SendMessage(null, infoTypes.CheckGroupBan4CurrentUser, null, groupId, false, null);
        }

        /// <summary>
        /// Blocking query whose reply is read as the group's list of bans.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<EvteMex.GroupBan> GetGroupBans(string groupId)
        {
            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetGroupBans4Group, Encoding.UTF8.GetBytes(groupId));
            return CompactPropertySerializer.Default.Deserialize<List<EvteMex.GroupBan>>(buff, 0);
        }

        /// <summary>
        /// The first reply byte decides whether the whole group is banned; a null or empty reply
        /// throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsAllGroupBanned(string groupId)
        {
            byte[] buff = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.ExistAllGroupBan, Encoding.UTF8.GetBytes(groupId));
            return BitConverter.ToBoolean(buff, 0);
        }

        /// <summary>
        /// Sends the ban with no payload and groupId as the destination argument.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BanGroup(string groupId)
        {
            rapidPassiveEngine.SendMessage(null, infoTypes.GroupBan4Group, null, groupId, true, null);
        }

        /// <summary>
        /// Sends the ban removal with no payload and groupId as the destination argument.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveGroupBan(string groupId)
        {
            rapidPassiveEngine.SendMessage(null, infoTypes.RemoveGroupBan4Group, null, groupId, true, null);
        }

        /// <summary>
        /// The state change is sent first. The cached user is updated only if the store returns
        /// one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ChangeUserState(string userId, TalkBase.UserState userstate)
        {
            TalkBase.ChangeUserStateContract contract = new TalkBase.ChangeUserStateContract(userId, userstate);
            rapidPassiveEngine.SendMessage(null, infoTypes.ChangeUserState, CompactPropertySerializer.Default.Serialize(contract), null, false, null);
            TUser user = contactStore.GetUser(userId);
            if (user == null) return;
            user.UserState = userstate;
        }

        /// <summary>
        /// Turns do-not-disturb on for friendId.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetNotDisturb2(string friendId)
        {
            ChangeNotDisturb(true, friendId);
        }

        /// <summary>
        /// Turns do-not-disturb off for friendId.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CancelNotDisturb(string friendId)
        {
            ChangeNotDisturb(false, friendId);
        }

        /// <summary>
        /// Sends the flag and friend ID, then records the same setting on self from
        /// Client2.AppServices' talk directory rather than on contactStore.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ChangeNotDisturb(bool open, string friendId)
        {
            var contract = new TalkBase.SetNotDisturbOrTopChatContract(open, friendId);
            rapidPassiveEngine.SendMessage(null, infoTypes.NotDisturb,
                CompactPropertySerializer.Default.Serialize(contract), null, true, null);
            Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().SetNotDisturb(open, friendId);
        }


        /// <summary>
        /// Turns top-chat on for friendId.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetTopChat2(string friendId)
        {
            ChangeTopChat(true, friendId);
        }

        /// <summary>
        /// Turns top-chat off for friendId.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CancelTopChat(string friendId)
        {
            ChangeTopChat(false, friendId);
        }

        /// <summary>
        /// Same contract type as ChangeNotDisturb, but with the TopChat code and SetTopChat on
        /// self.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ChangeTopChat(bool open, string friendId)
        {
            var contract = new TalkBase.SetNotDisturbOrTopChatContract(open, friendId);
            rapidPassiveEngine.SendMessage(null, infoTypes.TopChat,
                CompactPropertySerializer.Default.Serialize(contract), null, true, null);
            Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().SetTopChat(open, friendId);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SubscribeGroupBanChanged(CbGeneric<string, bool> handler)
        {
            GroupBanChanged += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnsubscribeGroupBanChanged(CbGeneric<string, bool> handler)
        {
            GroupBanChanged -= handler;
        }

        /// <summary>
        /// Forwards the accepter's decision on an offline file, with the file name, unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnOfflineFileResultReceived(string accepterID, string fileName, bool accept)
        {
            if ((object)OfflineFileResultReceived != null)
                OfflineFileResultReceived(accepterID, fileName, accept);
        }

        /// <summary>
        /// Public, not an override, so it runs only when other code reports a ban change. It
        /// forwards the group ID and the banned flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RaiseGroupBanChanged(string groupId, bool banned)
        {
            if ((object) GroupBanChanged != null)
                GroupBanChanged(groupId, banned);
        }
    }
}
