/*
 * Routes custom messages from the rapid engine into the contact directory, the signed-in user's
 * own record and the client. Attach must run first: it stores the context, the optional
 * unhandled-message manager and the session cast to a client, then subscribes three handlers. The
 * handlers are for echo messages, which carry a destination user, for ordinary messages, which
 * carry a source user, and for group broadcasts. Each handler compares the information type
 * against the context's type table in an if/else chain, decodes the payload with
 * CompactPropertySerializer or as UTF-8, and updates the directory or calls into the client. When
 * a manager is attached, chat and request notices go to it as raw bytes instead of straight to the
 * client. HandleInformation also unwraps offline messages, re-entering itself for each message in
 * a group offline batch.
 */
#pragma warning disable 1591

namespace TalkClient.Customize
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Diagnostics;
    using global::System.Globalization;
    using global::System.Runtime.CompilerServices;
    using ESPlus.Application.CustomizeInfo;
    using TalkBase;
    using ESPlus.Serialization;
    using ESFramework;
    using global::EvteMex;
    
    
    /// <summary>
    /// 定制信息处理器
    /// </summary>
    internal class TalkCustomizeHandler<TUser, TGroup, TOrgItem> :  IIntegratedCustomizeHandler
         where TUser : class,IUser,new()
         where TGroup : IGroup,new()
         where TOrgItem : IOrgItem, new()
    {
        
        /// <summary>
        /// Shared by every handler. It stays null until Attach runs, and CanHandle returns false
        /// while it is null. The event handlers read it without a check, which holds because they
        /// are only subscribed inside Attach.
        /// </summary>
        private global::TalkClient.ChatContext<TUser, TGroup, TOrgItem> context;
        
        /// <summary>
        /// May be null. Every branch that tests it chooses between pushing raw bytes to this
        /// manager and calling the client directly, so the two paths must stay equivalent when
        /// either one is changed.
        /// </summary>
        private global::UnhandledMessages.IUnhandledMessageManager unhandledMessageManager; 
		/// <summary>
		/// The same object as context.Session(), reached through a cast via object. The cast
		/// compiles for any session type and throws InvalidCastException at run time if the session
		/// is not a ClientBase.
		/// </summary>
		private global::Clients.ClientBase client;
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Attach(global::TalkClient.ChatContext<TUser, TGroup, TOrgItem> chatContext, global::UnhandledMessages.IUnhandledMessageManager messageManager)
		{
			// The fields are assigned before the subscriptions below, so a handler that fires
			// right after subscribing already sees context, manager and client. Calling Attach a
			// second time adds the handlers again, and each event would then be handled twice.
			this.context = chatContext;
			this.unhandledMessageManager = messageManager;
			this.client = (global::Clients.ClientBase)(object)this.context.Session();
			// Three subscriptions: direct messages to OnMessageReceived, echoes to
			// OnEchoMessageReceived, and group broadcasts from ContactsOutter to
			// OnBroadcastReceived. The delegate parameter orders differ; for echoes the client
			// type comes first.
			this.context.RapidEngine().MessageReceived += new global::ESBasic.CbGeneric<global::System.String, global::ESFramework.ClientType, global::System.Int32, global::System.Byte[], global::System.String>(this.OnMessageReceived);
			this.context.RapidEngine().EchoMessageReceived += new global::ESBasic.CbGeneric<global::ESFramework.ClientType, global::System.String, global::System.Int32, global::System.Byte[], global::System.String>(this.OnEchoMessageReceived);
			this.context.RapidEngine().ContactsOutter.BroadcastReceived += new global::ESBasic.CbGeneric<global::System.String, global::ESFramework.ClientType, global::System.String, global::System.Int32, global::System.Byte[], global::System.String>(this.OnBroadcastReceived);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnEchoMessageReceived(global::ESFramework.ClientType clientType, global::System.String destUserID, global::System.Int32 informationType, global::System.Byte[] info, global::System.String tag)
		{
			// The first matching type wins. Types that match no branch reach the final else, where
			// only NotDisturb and TopChat are acted on, and anything else is ignored.
			if (informationType == this.context.GetInfoType().ChangeUnitCommentName) 
			{
				// Contracts are always deserialized from offset 0 of the whole payload. Both the
				// self record and the directory's comment table are then updated with the same
				// unit ID and name.
				ChangeCommentNameContract commentNameContract = CompactPropertySerializer.Default.Deserialize<ChangeCommentNameContract>(info, 0);
				this.context.GetTalkDirectory().GetSelf().ChangeUnitCommentName(commentNameContract.UnitID, commentNameContract.CommentName);
				this.context.GetTalkDirectory().SetUnitComment(commentNameContract.UnitID, commentNameContract.CommentName);
			}
			else if (informationType == this.context.GetInfoType().RecallMessage)
			{
				// A recall payload is the bare message ID in UTF-8, and the conversation target
				// travels in tag. The true flag marks this echo path; OnMessageReceived passes
				// false for the same type.
				string messageID = Encoding.UTF8.GetString(info);
				string targetID = tag;
				this.client.RaiseChatRecallNotified(targetID, messageID, true);
			}
			else if (informationType == this.context.GetInfoType().MultMessageTransfered)
			{
				MultiMediaChatMessageTransferedContract transferedContract = CompactPropertySerializer.Default.Deserialize<MultiMediaChatMessageTransferedContract>(info, 0);
				this.client.ReceiveTransferedMultiMedia(transferedContract);
			}
			else if (informationType == this.context.GetInfoType().MediaCommunicate)
			{
				MediaCommunicateContract communicateContract = CompactPropertySerializer.Default.Deserialize<MediaCommunicateContract>(info, 0);
				// Only Request and IgnoreOnceBusy are forwarded; every other communicate type
				// arriving as an echo is dropped. isRequest is false exactly when the type is
				// IgnoreOnceBusy.
				if (communicateContract.CommunicateType == TalkBase.CommunicateType.Request || communicateContract.CommunicateType == TalkBase.CommunicateType.IgnoreOnceBusy)
				{
					bool isRequest = communicateContract.CommunicateType == TalkBase.CommunicateType.Request;
					if (communicateContract.CommunicateMediaType == TalkBase.CommunicateMediaType.Desktop)
					{
						// For desktop sessions the peer is read from tag instead of the destUserID
						// argument before the call below.
						destUserID = tag;
					}
					this.client.OnMediaCommunicateAnswerOnOtherDevice(destUserID, clientType, communicateContract.CommunicateMediaType, isRequest);
				}
			}
			else if (informationType == this.context.GetInfoType().ChangeMyBaseInfo)
			{
				ChangeUserBaseInfoContract baseInfoContract = CompactPropertySerializer.Default.Deserialize<ChangeUserBaseInfoContract>(info, 0);
				// The same update that UserBaseInfoChanged performs in HandleInformation, with
				// null as the final argument.
				this.context.GetTalkDirectory().UpdateUserInfo(baseInfoContract.UserID, baseInfoContract.Name, baseInfoContract.Signature, baseInfoContract.OrgID, baseInfoContract.Position, baseInfoContract.UserLatestVersion, null);
			}
			else if (informationType == this.context.GetInfoType().ChangeMyHeadImage)
			{
				ChangeHeadImageContract headImageContract = CompactPropertySerializer.Default.Deserialize<ChangeHeadImageContract>(info, 0);
				this.context.GetTalkDirectory().UpdateUserHeadImage(headImageContract.UserID, headImageContract.HeadImageIndex, headImageContract.HeadImage, headImageContract.UserLatestVersion);
			}
			else if (informationType == this.context.GetInfoType().MoveFriendToOtherCatalog)
			{
				MoveFriendToOtherCatalogContract moveContract = CompactPropertySerializer.Default.Deserialize<MoveFriendToOtherCatalogContract>(info, 0);
				// The self record is changed first and the directory event raised afterwards, so
				// listeners of OnFriendMoved see the new catalog. The catalog add, remove and
				// rename branches below follow the same order.
				this.context.GetTalkDirectory().GetSelf().MoveFriend(moveContract.FriendID, moveContract.OldCatalog, moveContract.NewCatalog);
				this.context.GetTalkDirectory().OnFriendMoved(moveContract.FriendID, moveContract.OldCatalog, moveContract.NewCatalog);
			}
			else if (informationType == this.context.GetInfoType().AddFriendCatalog)
			{
				string catalogName = Encoding.UTF8.GetString(info);
				// The catalog name is the whole UTF-8 payload; an empty payload yields an empty
				// catalog name.
				this.context.GetTalkDirectory().GetSelf().AddFriendCatalog(catalogName);
				this.context.GetTalkDirectory().OnFriendCatalogAdded(catalogName);
			}
			else if (informationType == this.context.GetInfoType().RemoveFriendCatalog)
			{
				string catalogName = Encoding.UTF8.GetString(info);
				this.context.GetTalkDirectory().GetSelf().RemvoeFriendCatalog(catalogName);
				this.context.GetTalkDirectory().OnFriendCatalogRemoved(catalogName);
			}
			else if (informationType == this.context.GetInfoType().ChangeFriendCatalogName)
			{
				ChangeCatalogContract catalogContract = CompactPropertySerializer.Default.Deserialize<ChangeCatalogContract>(info, 0);
				this.context.GetTalkDirectory().GetSelf().ChangeFriendCatalogName(catalogContract.OldName, catalogContract.NewName);
				this.context.GetTalkDirectory().OnFriendCatalogNameChanged(catalogContract.OldName, catalogContract.NewName);
			}
			else if (informationType == this.context.GetInfoType().HandleAddFriendRequest)
			{
				HandleAddFriendRequestContract handleFriendContract = CompactPropertySerializer.Default.Deserialize<HandleAddFriendRequestContract>(info, 0);
				this.client.OnHandleAddFriendRequestReceived(handleFriendContract);
			}
			else if (informationType == this.context.GetInfoType().HandleAddGroupRequest)
			{
				HandleAddGroupRequestContract handleGroupContract = CompactPropertySerializer.Default.Deserialize<HandleAddGroupRequestContract>(info, 0);
				// Only the requester, group and agreement flag from the contract are passed on.
				this.client.OnHandleAddGroupRequestReceived(handleGroupContract.RequesterID, handleGroupContract.GroupID, handleGroupContract.IsAgreed);
			}
			else if (informationType == this.context.GetInfoType().SnapchatRead)
			{
				SnapchatMessageRead snapchatRead = CompactPropertySerializer.Default.Deserialize<SnapchatMessageRead>(info, 0);
				// The reader is taken from the contract's SourceCreatorID here. The live
				// SnapchatRead branch in OnMessageReceived uses tag instead.
				this.client.ReadSnapchatMessage(snapchatRead.SourceCreatorID, snapchatRead);
			}
			else if (informationType == this.context.GetInfoType().QuitGroup)
			{
				string groupID = Encoding.UTF8.GetString(info);
				// QuitGroup and DeleteGroup both end in QuitGroup3 with the group ID from the
				// payload and destUserID as the second argument.
				this.context.GetTalkDirectory().QuitGroup3(groupID, destUserID);
			}
			else if (informationType == this.context.GetInfoType().DeleteGroup)
			{
				string groupID = Encoding.UTF8.GetString(info);
				this.context.GetTalkDirectory().QuitGroup3(groupID, destUserID);
			}
			else if (informationType == this.context.GetInfoType().RemoveFriend)
			{
				string friendID = Encoding.UTF8.GetString(info);
				// The user is removed from the directory before the friend entry is removed from
				// the self record, the same order FriendRemovedNotify uses in HandleInformation.
				this.context.GetTalkDirectory().DeleteUser(friendID);
				this.context.GetTalkDirectory().GetSelf().RemoveFriend(friendID);
			}
			else
			{
				// These are two separate ifs, not an else-if, so both comparisons are made. Each
				// one deserializes the same contract type and then applies IsAddOperation to
				// TargetID.
				if (informationType == this.context.GetInfoType().NotDisturb)
				{
					SetNotDisturbOrTopChatContract notDisturbContract = CompactPropertySerializer.Default.Deserialize<SetNotDisturbOrTopChatContract>(info, 0);
					this.context.GetTalkDirectory().GetSelf().SetNotDisturb(notDisturbContract.IsAddOperation, notDisturbContract.TargetID);
					// This goes through the static LoginWindow.mainWin, so it needs the main
					// window to exist once the self record has changed.
					global::Invocation.DelegateRunner.RunAction1<string>(global::Login.LoginWindow.mainWin.UpdateNotDisturb, notDisturbContract.TargetID);
				}
				if (informationType == this.context.GetInfoType().TopChat)
				{
					SetNotDisturbOrTopChatContract topChatContract = CompactPropertySerializer.Default.Deserialize<SetNotDisturbOrTopChatContract>(info, 0);
					this.context.GetTalkDirectory().GetSelf().SetTopChat(topChatContract.IsAddOperation, topChatContract.TargetID);
				    global::Invocation.DelegateRunner.RunAction1<string>(global::Login.LoginWindow.mainWin.UpdateTopChat, topChatContract.TargetID);
				}
			}
		}
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMessageReceived(global::System.String sourceUserID, global::ESFramework.ClientType clientType, global::System.Int32 informationType, global::System.Byte[] info, global::System.String tag)
        {
            // For vibration the sender is read from tag rather than sourceUserID, and the method
            // returns at once, so the Vibration branch in HandleInformation is never reached from
            // here.
            if (informationType == this.context.GetInfoType().Vibration)
            {
                sourceUserID = tag;
                this.client.RaiseUserIdNotified(sourceUserID);
                return ;
            }
            // Nine chat types share this branch. The identical list appears in HandleInformation
            // for unwrapped offline messages, and the two lists must be kept the same.
            if (informationType == this.context.GetInfoType().Chat || informationType == this.context.GetInfoType().ImageMessage || informationType == this.context.GetInfoType().AudioMessage || informationType == this.context.GetInfoType().OfflineFileMessage || informationType == this.context.GetInfoType().PersonCardMessage || informationType == this.context.GetInfoType().GroupChat || informationType == this.context.GetInfoType().GroupImageMessage || informationType == this.context.GetInfoType().GroupAudioMessage || informationType == this.context.GetInfoType().GroupOfflineFileMessage)
            {
                sourceUserID = tag;
                // The record is decoded only to read IsGroupChat2 and AudienceID. The original
                // bytes, not the record, are what get forwarded, so group or single routing
                // follows the record's flag rather than the information type.
                TalkBase.ChatMessageRecord chatRecord = CompactPropertySerializer.Default.Deserialize<TalkBase.ChatMessageRecord>(info, 0);
                if (chatRecord.IsGroupChat2)
                {
                    //引擎处理
                    if (this.unhandledMessageManager != null)
                    {
                        // For group chat, AudienceID is the group, the sender comes from tag, and
                        // the tag argument is null.
                        this.unhandledMessageManager.PushGroupMessage(sourceUserID, chatRecord.AudienceID, informationType, info, null);
                    }
                    else
                    {
                        this.client.ReceiveChatMessage(sourceUserID, chatRecord.AudienceID, info, null, true);
                    }
                }
                else
                {
                    //引擎处理
                    if (this.unhandledMessageManager != null)
                    {
                        // Only messages from other accounts are checked against the directory; the
                        // account's own messages skip the lookup and status change.
                        if (sourceUserID != this.context.AccountId())
                        {
                            TUser user = this.context.GetTalkDirectory().GetUser(sourceUserID);
                            if (user == null)
                            {
                                // A sender unknown to the directory makes the message drop
                                // silently; nothing is pushed.
                                return ;
                            }
                            // Offline and Hide are both set to Online before the push, so a hidden
                            // user appears online after sending.
                            if (user.UserStatus == TalkBase.UserStatus.OffLine || user.UserStatus == TalkBase.UserStatus.Hide)
                            {
                                //强制将其上线, 解决下列场景下用户离线的问题:
                                //用户A通过认证服务上线；
                                //A注销后，重启客户端，此时发送给用户的消息都会被认为是离线消息，引擎对于离线消息会跳过。------------------【故意如此】
                                //此处强制将其上线，解决用户无法又线的问题.
                                this.context.GetTalkDirectory().SetUserStatus(sourceUserID, TalkBase.UserStatus.Online);
                            }
                        }
                        else
                        {
                            // A message whose sender is this account is filed under the other
                            // party. For example, account u1 sending to u2 arrives with
                            // sourceUserID u1 and is pushed under u2.
                            sourceUserID = chatRecord.AudienceID;
                        }
                        this.unhandledMessageManager.PushFriendMessage(sourceUserID, clientType, informationType, info);
                    }
                    else
                    {
                        // The same mapping applies on the direct path, but without the directory
                        // lookup, the unknown-sender drop or the status change.
                        sourceUserID = sourceUserID == this.context.AccountId() ? chatRecord.AudienceID : sourceUserID;
                        this.client.ReceiveSingleChatMessage(sourceUserID, clientType, info, true);
                    }
                }
            }
            else if (informationType == this.context.GetInfoType().OrgChat)
            {
                // The tag must hold the sender and the org unit separated by a comma; "u7,o3"
                // gives senderID u7 and orgUnitID o3. A tag without a comma makes arr[1] throw
                // IndexOutOfRangeException, and a null tag throws NullReferenceException.
                var arr = tag.Split(',');
                string senderID = arr[0];
                string orgUnitID = arr[1];
                if (this.unhandledMessageManager != null)
                {
                    //引擎处理组织单元间的消息
                    this.unhandledMessageManager.PushOrgMessage(senderID, orgUnitID, informationType, info, tag);
                }
                else
                {
                    // Live org messages carry no timestamp, so null is passed. The offline path
                    // passes the wrapper's TimeTransfer instead.
                    this.client.ReceiveTextMessage(senderID, orgUnitID, info, default(System.Nullable<DateTime>), tag, true);
                }
            }
            else if (informationType == this.context.GetInfoType().RecallMessage)
            {
                string messageID = Encoding.UTF8.GetString(info);
                string targetID = tag;
                // False marks this as a received recall, not an echo.
                this.client.RaiseChatRecallNotified(targetID, messageID, false);
            }
            else if (informationType == this.context.GetInfoType().UserHeadImageChanged)
            {
                ChangeHeadImageContract headImageContract = CompactPropertySerializer.Default.Deserialize<ChangeHeadImageContract>(info, 0);
                this.context.GetTalkDirectory().UpdateUserHeadImage(headImageContract.UserID, headImageContract.HeadImageIndex, headImageContract.HeadImage, headImageContract.UserLatestVersion);
            }
            else if (informationType == this.context.GetInfoType().UserBusinessInfoChanged)
            {
                UserBusinessInfoChangedNotifyContract businessInfoContract = CompactPropertySerializer.Default.Deserialize<UserBusinessInfoChangedNotifyContract>(info, 0);
                this.context.GetTalkDirectory().UpdateUserBusinessInfo(businessInfoContract.UserID, businessInfoContract.BusinessInfo, businessInfoContract.LatestVersion);
            }
            else if (informationType == 24) //电话号
            {
                //处理来自好友的“手机号码已更改通知”
                PhoneChangedContract phoneContract = CompactPropertySerializer.Default.Deserialize<PhoneChangedContract>(info, 0);
                // Type 24 is compared as a literal rather than through GetInfoType(), so it is
                // only reached when every earlier branch has failed to match.
                this.context.GetTalkDirectory().UpdateUserPhone(phoneContract.UserID, phoneContract.NewPhone);
            }
            else if (informationType == this.context.GetInfoType().SystemMessage)
            {
                SystemMessageContract systemMessage = CompactPropertySerializer.Default.Deserialize<SystemMessageContract>(info, 0);
                // Live system messages carry no time, so null is passed; offline ones in
                // HandleInformation pass TimeTransfer.
                this.client.RaiseSystemMessage(systemMessage, default(System.Nullable<DateTime>));
            }
            else if (informationType == this.context.GetInfoType().SystemMessageInOrg)
            {
                SystemMessageInOrgContract orgSystemMessage = CompactPropertySerializer.Default.Deserialize<SystemMessageInOrgContract>(info, 0);
                this.client.RaiseSystemMessageInOrg(orgSystemMessage, default(System.Nullable<DateTime>));
            }
            else if (informationType == this.context.GetInfoType().MediaCommunicate)
            {
                // When the engine supplies no sender, tag is used instead. The message then runs
                // through HandleInformation, which does the client-type filtering and desktop
                // handling.
                sourceUserID = string.IsNullOrEmpty(sourceUserID) ? tag : sourceUserID;
                this.HandleInformation(sourceUserID, clientType, informationType, info);
            }
            else if (informationType == this.context.GetInfoType().MissMediaCall)
            {
                sourceUserID = string.IsNullOrEmpty(sourceUserID) ? tag : sourceUserID;
                // The client call takes source, destination, miss type and occurrence time from
                // the contract itself.
                MissMediaCallContract missCallContract = CompactPropertySerializer.Default.Deserialize<MissMediaCallContract>(info, 0);
                this.client.RaiseMissedMediaCall(missCallContract.SourceUserID, clientType, missCallContract.DestUserID, missCallContract.MissCallType, missCallContract.OccurrenceTime);
            }
            else if (informationType == this.context.GetInfoType().RequestAddFriend)
            {
                // The requester ID comes from tag. The manager receives the raw bytes, and only
                // the direct path deserializes the contract.
                sourceUserID = tag;
                if (this.unhandledMessageManager != null)
                {
                    this.unhandledMessageManager.PushNotifyMessage(sourceUserID, informationType, info);
                }
                else
                {
                    RequestAddFriendContract requestContract = CompactPropertySerializer.Default.Deserialize<RequestAddFriendContract>(info, 0);
                    this.client.OnAddFriendRequestReceived(requestContract.RequesterID, requestContract.Comment);
                }
            }
            else if (informationType == this.context.GetInfoType().HandleAddFriendRequest)
            {
                HandleAddFriendRequestContract handleContract = CompactPropertySerializer.Default.Deserialize<HandleAddFriendRequestContract>(info, 0);
                // Agreed results return here with no push and no display refresh; only refusals
                // continue.
                if (handleContract.IsAgreed)
                {
                    return ;
                }
                sourceUserID = tag;
                if (this.unhandledMessageManager != null)
                {
                    this.unhandledMessageManager.PushNotifyMessage(sourceUserID, informationType, info);
                }
                else
                {
                    this.client.OnHandleAddFriendRequestReceived(handleContract);
                }
                // The display refresh runs after either path and is keyed by tag, the same value
                // used as the sender above.
                global::Login.LoginWindow.mainWin.RefreshUserDisplay(tag);
            }
            else if (informationType == this.context.GetInfoType().GetAddFriendPage)
            {
                AddFriendRequestPage requestPage = CompactPropertySerializer.Default.Deserialize<AddFriendRequestPage>(info, 0);
                this.client.OnAddFriendRequestPageReceived(requestPage);
            }
            else if (informationType == this.context.GetInfoType().FriendAddedNotify)
            {
                // The payload is a whole TUser, which the new() constraint lets the serializer
                // construct.
                TUser friend = CompactPropertySerializer.Default.Deserialize<TUser>(info, 0);
                // An empty or null tag falls back to the string at index 624 of the resource table
                // as the catalog name; otherwise tag names the catalog.
                string catalogName = string.IsNullOrEmpty(tag) ? global::Resources.StringDecryptor.GetStringAt(624) : tag;
                // The friend is added to the self record, then to the directory, and only then is
                // the window asked to refresh that user's display.
                this.context.GetTalkDirectory().GetSelf().AddFriend(friend.ID, catalogName);
                this.context.GetTalkDirectory().AddUser(friend);
                global::Login.LoginWindow.mainWin.RefreshUserDisplay(friend.ID);
            }
            else if (informationType == this.context.GetInfoType().RequestAddGroup)
            {
                sourceUserID = tag;
                if (this.unhandledMessageManager != null)
                {
                    this.unhandledMessageManager.PushNotifyMessage(sourceUserID, informationType, info);
                }
                else
                {
                    RequestAddGroupContract requestContract = CompactPropertySerializer.Default.Deserialize<RequestAddGroupContract>(info, 0);
                    this.client.OnAddGroupRequestReceived(requestContract.RequesterID, requestContract.GroupID, requestContract.Comment);
                }
            }
            else if (informationType == this.context.GetInfoType().HandleAddGroupRequest)
            {
                HandleAddGroupRequestContract handleContract = CompactPropertySerializer.Default.Deserialize<HandleAddGroupRequestContract>(info, 0);
                // As with friend requests, agreed group results stop here and only refusals are
                // pushed or forwarded.
                if (handleContract.IsAgreed)
                {
                    return ;
                }
                sourceUserID = tag;
                if (this.unhandledMessageManager != null)
                {
                    this.unhandledMessageManager.PushNotifyMessage(sourceUserID, informationType, info);
                }
                else
                {
                    this.client.OnHandleAddGroupRequestReceived(handleContract.RequesterID, handleContract.GroupID, handleContract.IsAgreed);
                }
            }
            else if (informationType == this.context.GetInfoType().GetAddGroupPage)
            {
                AddGroupRequestPage requestPage = CompactPropertySerializer.Default.Deserialize<AddGroupRequestPage>(info, 0);
                this.client.OnAddGroupRequestPageReceived(requestPage);
            }
            else if (informationType == this.context.GetInfoType().GroupBan4User)
            {
                GroupBan4UserContract banContract = CompactPropertySerializer.Default.Deserialize<GroupBan4UserContract>(info, 0);
                this.client.RaiseFileTransferProgressed(banContract.OperatorID, banContract.GroupID, banContract.Minutes);
            }
            else if (informationType == this.context.GetInfoType().RemoveGroupBan4User)
            {
                RemoveGroupBan4UserContract removeBanContract = CompactPropertySerializer.Default.Deserialize<RemoveGroupBan4UserContract>(info, 0);
                this.client.RaiseGroupIdNotified(removeBanContract.GroupID);
            }
            else if (informationType == this.context.GetInfoType().SnapchatRead)
            {
                SnapchatMessageRead snapchatRead = CompactPropertySerializer.Default.Deserialize<SnapchatMessageRead>(info, 0);
                sourceUserID = tag;
                // The reader comes from tag; the offline path uses the wrapper's SourceUserID.
                this.client.ReadSnapchatMessage(sourceUserID, snapchatRead);
            }
            else if (informationType == this.context.GetInfoType().UserStateChanged)
            {
                // The tag holds the state as decimal text. A non-numeric tag throws
                // FormatException, and any integer is cast to UserState without a range check, so
                // "2" becomes (UserState)2.
                TalkBase.UserState userState = (TalkBase.UserState)int.Parse(tag);
                this.context.GetTalkDirectory().GetSelf().UserState = userState;
            }
            else if (informationType == this.context.GetInfoType().AddOrgItem)
            {
                // Added and updated org items arrive as a whole TOrgItem; a deleted item arrives
                // only as its ID in UTF-8.
                TOrgItem orgItem = CompactPropertySerializer.Default.Deserialize<TOrgItem>(info, 0);
                this.context.GetTalkDirectory().GetOrganizationManager().AddOrgItem(orgItem);
            }
            else if (informationType == this.context.GetInfoType().UpdateOrgItem)
            {
                TOrgItem orgItem = CompactPropertySerializer.Default.Deserialize<TOrgItem>(info, 0);
                this.context.GetTalkDirectory().GetOrganizationManager().UpdateOrgItem(orgItem);
            }
            else if (informationType == this.context.GetInfoType().DeleteOrgItem)
            {
                string orgItemID = Encoding.UTF8.GetString(info);
                this.context.GetTalkDirectory().GetOrganizationManager().DeleteOrgItem(orgItemID);
            }
        }
        
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void HandleInformation(global::System.String sourceUserID, global::ESFramework.ClientType clientType, global::System.Int32 informationType, global::System.Byte[] info)
		{
			// This method is reached from the interface, from OnMessageReceived for media
			// messages, and from itself for each message in a group offline batch.
			if (informationType == this.context.GetInfoType().MediaCommunicate) 
			{
				MediaCommunicateContract communicateContract = CompactPropertySerializer.Default.Deserialize<MediaCommunicateContract>(info, 0);
				// -1 in DestClientType means any client type may act on it. Otherwise the value
				// must equal this client's type; a request aimed at type 2 reaching a type 1
				// client returns here.
				if (communicateContract.DestClientType != -1 && communicateContract.DestClientType != (int)this.context.GetClientType())
				{
					return ;
				}
				// A desktop Request is dropped on this path and every other desktop type is raised
				// directly. Desktop traffic never reaches the manager.
				if (communicateContract.CommunicateMediaType == TalkBase.CommunicateMediaType.Desktop)
				{
					if (!(communicateContract.CommunicateType == TalkBase.CommunicateType.Request))
					{
						this.client.RaiseMediaCommunicateRequested(sourceUserID, clientType, communicateContract.CommunicateMediaType, communicateContract.CommunicateType, communicateContract.Tag);
					}
				}
                else
                {
                    //引擎处理
                    if (this.unhandledMessageManager != null)
                    {
                        // Non-desktop media goes to the manager keyed by sender, with the raw
                        // payload.
                        this.unhandledMessageManager.PushFriendMessage(sourceUserID, clientType, informationType, info);
                    }
                    else
                    {
                        this.client.RaiseMediaCommunicateRequested(sourceUserID, clientType, communicateContract.CommunicateMediaType, communicateContract.CommunicateType, communicateContract.Tag);
                    }
                }
			}
			else
			{
				// An offline message is a wrapper. From here on, informationType holds the inner
				// type, so every later comparison in this method tests the inner type.
				if (informationType == this.context.GetInfoType().OfflineMessage)
				{
					TalkBase.OfflineMessage offlineMessage = CompactPropertySerializer.Default.Deserialize<TalkBase.OfflineMessage>(info, 0);
					informationType = offlineMessage.InformationType;
					if (informationType == this.context.GetInfoType().Chat || informationType == this.context.GetInfoType().ImageMessage || informationType == this.context.GetInfoType().AudioMessage || informationType == this.context.GetInfoType().OfflineFileMessage || informationType == this.context.GetInfoType().PersonCardMessage || informationType == this.context.GetInfoType().GroupChat || informationType == this.context.GetInfoType().GroupImageMessage || informationType == this.context.GetInfoType().GroupAudioMessage || informationType == this.context.GetInfoType().GroupOfflineFileMessage)
					{
						// The sender comes from the wrapper, and the inner Information bytes are
						// what get decoded and forwarded in place of info.
						sourceUserID = offlineMessage.SourceUserID;
						TalkBase.ChatMessageRecord chatRecord = CompactPropertySerializer.Default.Deserialize<TalkBase.ChatMessageRecord>(offlineMessage.Information, 0);
						if (chatRecord.IsGroupChat2)
						{
                            //引擎处理
                            if (this.unhandledMessageManager != null)
                            {
                                // This mirrors the live group path in OnMessageReceived, but uses
                                // the inner bytes.
                                this.unhandledMessageManager.PushGroupMessage(sourceUserID, chatRecord.AudienceID, informationType, offlineMessage.Information, null);
                            }
                            else
                            {
                                this.client.ReceiveChatMessage(sourceUserID, chatRecord.AudienceID, offlineMessage.Information, null, true);
                            }
						}
						else
						{
                            //引擎处理
                            if (this.unhandledMessageManager != null)
                            {
								if (sourceUserID != this.context.AccountId())
								{
									TUser user = this.context.GetTalkDirectory().GetUser(sourceUserID);
									if (user == null)
									{
										// As on the live path, an unknown sender drops the
										// message.
										return ;
									}
									if (user.UserStatus == TalkBase.UserStatus.OffLine || user.UserStatus == TalkBase.UserStatus.Hide)
									{
										//强制将其上线, 解决下列场景下用户离线的问题:
										//用户A通过认证服务上线；
										//A注销后，重启客户端，此时发送给用户的消息都会被认为是离线消息，引擎对于离线消息会跳过。------------------【故意如此】
										//此处强制将其上线，解决用户无法又线的问题.
										this.context.GetTalkDirectory().SetUserStatus(sourceUserID, TalkBase.UserStatus.Online);
									}
								}
								else
								{
									sourceUserID = chatRecord.AudienceID;
								}
								this.unhandledMessageManager.PushFriendMessage(sourceUserID, clientType, informationType, offlineMessage.Information);
                            }
                            else
                            {
								// The direct path maps the account's own messages to the other
								// party, as on the live path.
								sourceUserID = sourceUserID == this.context.AccountId() ? chatRecord.AudienceID : sourceUserID;
                                this.client.ReceiveSingleChatMessage(sourceUserID, clientType, offlineMessage.Information, true);
                            }
						}
						// Returning here keeps a handled chat message from falling through into
						// the chain below.
						return ;
					}
					// On the manager path the record is first passed to OnChatRecordReceived and
					// then pushed. The wrapper's GroupID serves as the org unit, and Tag is
					// forwarded unchanged.
					if (offlineMessage.InformationType == this.context.GetInfoType().OrgChat)
					{
                        //引擎处理
                        if (this.unhandledMessageManager != null)
                        {
                            this.client.OnChatRecordReceived(offlineMessage.SourceUserID, offlineMessage.Information);
                            this.unhandledMessageManager.PushOrgMessage(offlineMessage.SourceUserID, offlineMessage.GroupID, informationType, offlineMessage.Information, offlineMessage.Tag);
                        }
                        else
                        {
                            // Unlike live org messages, the wrapper's TimeTransfer is passed as
                            // the message time.
                            this.client.ReceiveTextMessage(offlineMessage.SourceUserID, offlineMessage.GroupID, offlineMessage.Information, new System.Nullable<DateTime>(offlineMessage.TimeTransfer), offlineMessage.Tag, true);
                        }
						return ;
					}
					if (offlineMessage.InformationType == this.context.GetInfoType().SystemMessage)
					{
						SystemMessageContract systemMessage = CompactPropertySerializer.Default.Deserialize<SystemMessageContract>(offlineMessage.Information, 0);
						// The offline system message keeps its transfer time as the displayed
						// time.
						this.client.RaiseSystemMessage(systemMessage, new System.Nullable<DateTime>(offlineMessage.TimeTransfer));
						return ;
					}
					if (offlineMessage.InformationType == this.context.GetInfoType().SystemMessageInOrg)
					{
						SystemMessageInOrgContract orgSystemMessage = CompactPropertySerializer.Default.Deserialize<SystemMessageInOrgContract>(offlineMessage.Information, 0);
						this.client.RaiseSystemMessageInOrg(orgSystemMessage, default(System.Nullable<DateTime>));
						return ;
					}
					if (informationType == this.context.GetInfoType().SnapchatRead)
					{
						SnapchatMessageRead snapchatRead = CompactPropertySerializer.Default.Deserialize<SnapchatMessageRead>(offlineMessage.Information, 0);
						// The reader comes from the wrapper rather than from tag.
						sourceUserID = offlineMessage.SourceUserID;
						this.client.ReadSnapchatMessage(sourceUserID, snapchatRead);
						return ;
					}
				}
				// If no inner-type branch returned, control reaches this chain with the inner type
				// but with info still holding the outer wrapper bytes.
				if (informationType == this.context.GetInfoType().GroupOfflineMessage)
				{
					GroupOfflineMessage groupOfflineMessage = CompactPropertySerializer.Default.Deserialize<GroupOfflineMessage>(info, 0);
					// Each message in the batch is re-serialized and fed back in as an
					// OfflineMessage, so it is unwrapped above. An empty batch does nothing.
					foreach (TalkBase.OfflineMessage message in groupOfflineMessage.OfflineMessages)
					{
						this.HandleInformation(sourceUserID, clientType, this.context.GetInfoType().OfflineMessage, CompactPropertySerializer.Default.Serialize<TalkBase.OfflineMessage>(message));
					}
				}
				else if (informationType == this.context.GetInfoType().OfflineFileResultNotify)
				{
					OfflineFileResultNotifyContract fileResult = CompactPropertySerializer.Default.Deserialize<OfflineFileResultNotifyContract>(info, 0);
					// A result whose accepter is this account is ignored.
					if (fileResult.AccepterID == this.context.AccountId())
					{
						return ;
					}
                    //引擎处理
                    if (this.unhandledMessageManager != null)
                    {
                        // Results are filed under the accepter's ID with the raw payload.
                        this.unhandledMessageManager.PushFriendMessage(fileResult.AccepterID, clientType, informationType, info);
                    }
                    else
                    {
                        this.client.OnOfflineFileResultReceived(fileResult.AccepterID, fileResult.FileName, fileResult.Accept);
                    }
				}
				else if (informationType == this.context.GetInfoType().SomeoneRegisteredNotify)
				{
					TUser newUser = CompactPropertySerializer.Default.Deserialize<TUser>(info, 0);
					// The whole TUser is deserialized and registered; removal instead takes both
					// the target and the operator IDs.
					this.context.GetTalkDirectory().RegisterUser(newUser);
				}
				else if (informationType == this.context.GetInfoType().SomeoneDeletedNotify)
				{
					OperateContract operateContract = CompactPropertySerializer.Default.Deserialize<OperateContract>(info, 0);
					this.context.GetTalkDirectory().RemoveUser(operateContract.TargetUserID, operateContract.OperatorUserID);
				}
				else if (informationType == this.context.GetInfoType().InputingNotify)
				{
					// The typing notice is raised for sourceUserID as supplied, with no payload
					// decoding.
					this.client.RaiseChatIdNotified(sourceUserID);
				}
				else if (informationType == this.context.GetInfoType().FriendRemovedNotify)
				{
					// The payload is the friend's ID in UTF-8. The user is deleted from the
					// directory before the self record drops the friend.
					string friendID = Encoding.UTF8.GetString(info);
					this.context.GetTalkDirectory().DeleteUser(friendID);
					this.context.GetTalkDirectory().GetSelf().RemoveFriend(friendID);
				}
				else if (informationType == this.context.GetInfoType().UserBaseInfoChanged)
				{
					ChangeUserBaseInfoContract baseInfoContract = CompactPropertySerializer.Default.Deserialize<ChangeUserBaseInfoContract>(info, 0);
					this.context.GetTalkDirectory().UpdateUserInfo(baseInfoContract.UserID, baseInfoContract.Name, baseInfoContract.Signature, baseInfoContract.OrgID, baseInfoContract.Position, baseInfoContract.UserLatestVersion, null);
				}
				else if (informationType == this.context.GetInfoType().UserStatusChanged)
				{
					UserStatusChangedContract statusContract = CompactPropertySerializer.Default.Deserialize<UserStatusChangedContract>(info, 0);
					// NewStatus is cast to UserStatus without a range check.
					this.context.GetTalkDirectory().SetUserStatus(statusContract.UserID, (TalkBase.UserStatus)statusContract.NewStatus);
				}
				else if (informationType == this.context.GetInfoType().Vibration)
				{
					// This is only reached through the interface, because OnMessageReceived
					// returns early for Vibration.
					this.client.RaiseUserIdNotified(sourceUserID);
				}
			}
		}
        
		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] HandleQuery(global::System.String sourceUserID, global::ESFramework.ClientType clientType, global::System.Int32 informationType, global::System.Byte[] info)
		{
			// Queries are never answered; every call returns null.
			return null;
		}
		
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool CanHandle(global::System.Int32 informationType)
		{
			// Before Attach nothing is claimed. Afterwards a type is handled only if the context's
			// type table contains it.
			if (this.context == null)
			{
				return false;
			}
			return this.context.GetInfoType().Contains(informationType);
		}
        
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnBroadcastReceived(global::System.String broadcasterID, global::ESFramework.ClientType clientType, global::System.String groupID, global::System.Int32 broadcastType, global::System.Byte[] content, global::System.String tag)
		{
			// Only broadcasts that this same account sent from the same client type are skipped.
			// The same account on another client type, such as u1 on a phone while this is the
			// desktop client, is still processed.
			if (broadcasterID == this.context.AccountId() && clientType == this.context.GetClientType())
			{
				return ;
			}
			// The manager gets the raw bytes; the direct path decodes the file name as UTF-8
			// before the client call.
			if (broadcastType == this.context.GetInfoType().GroupFileUploadedNotify)
			{
                //引擎处理
                if (this.unhandledMessageManager != null)
                {
                    this.unhandledMessageManager.PushGroupMessage(broadcasterID, groupID, broadcastType, content, null);
                }
                else
                {
                    string fileName = Encoding.UTF8.GetString(content);
                    this.client.RaiseAtMemberNotified(broadcasterID, groupID, fileName);
                }
			}
			else if (broadcastType == this.context.GetInfoType().SomeoneJoinGroup)
			{
				// Join and quit broadcasts carry the member ID in UTF-8 and change membership in
				// the directory for groupID.
				string memberID = Encoding.UTF8.GetString(content);
				this.context.GetTalkDirectory().AddGroupMember(groupID, memberID);
			}
			else if (broadcastType == this.context.GetInfoType().SomeoneQuitGroup)
			{
				string memberID = Encoding.UTF8.GetString(content);
				this.context.GetTalkDirectory().RemoveGroupMember(groupID, memberID);
			}
			else if (broadcastType == this.context.GetInfoType().GroupDeleted)
			{
				string operatorID = null;
				// The payload may be null, in which case QuitGroup3 receives a null operator.
				if (content != null)
				{
					operatorID = Encoding.UTF8.GetString(content);
				}
				this.context.GetTalkDirectory().QuitGroup3(groupID, operatorID);
			}
			else if (broadcastType == this.context.GetInfoType().GroupInfoChanged)
			{
				ChangeGroupInfoContract groupInfoContract = CompactPropertySerializer.Default.Deserialize<ChangeGroupInfoContract>(content, 0);
				// The false argument is passed to GetOrLoadGroup. A null result leaves the decoded
				// contract unused and raises no event.
				TGroup group = this.context.GetTalkDirectory().GetOrLoadGroup(groupID, false);
				if (group != null)
				{
					// Announce and Name are set before OnGroupInfoChanged, so listeners read the
					// new values.
					group.Announce = groupInfoContract.Announce;
					group.Name = groupInfoContract.GroupName;
					this.context.GetTalkDirectory().OnGroupInfoChanged(groupID, groupInfoContract.OperatorID);
				}
			}
			else if (broadcastType == this.context.GetInfoType().PulledIntoGroupNotify)
			{
				ManageGroupMembersNotifyContract membersContract = CompactPropertySerializer.Default.Deserialize<ManageGroupMembersNotifyContract>(content, 0);
				// Pull-in and removal notices both carry the operator and GuestList in the same
				// contract type, applied to groupID.
				this.context.GetTalkDirectory().AddGroupMembers(groupID, membersContract.OperatorID, membersContract.GuestList);
			}
			else if (broadcastType == this.context.GetInfoType().RemovedFromGroupNotify)
			{
				ManageGroupMembersNotifyContract membersContract = CompactPropertySerializer.Default.Deserialize<ManageGroupMembersNotifyContract>(content, 0);
				this.context.GetTalkDirectory().RemoveGroupMembers(groupID, membersContract.OperatorID, membersContract.GuestList);
			}
			else if (broadcastType == this.context.GetInfoType().GroupBan4Group)
			{
				// The ban broadcast forwards tag and groupID as they arrived, without decoding the
				// content.
				this.client.RaiseGroupNotified(tag, groupID);
			}
			else if (broadcastType == this.context.GetInfoType().RemoveGroupBan4Group)
			{
				this.client.RaiseGroupDissolved(groupID);
			}
		}
	}
}
