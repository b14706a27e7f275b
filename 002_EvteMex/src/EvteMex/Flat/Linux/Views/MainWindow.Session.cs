using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using ESBasic;
using TalkBase;
using System.Collections.Generic;
using System.Linq;
using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;
using EvteMex.Flat.Linux;
using EvteMex.Flat.Linux.Controls;
using ESFramework.Boost.NetworkDisk.Passive;
using ESFramework;
using ESPlus.Application.Basic;
using Client2;
using ChatRecords2;
using Contacts;
using Invocation;
using Assets;
using Utilities;
using Resources;
using e2KfFTeZx89GM2qPQ4b;
using ClientCore;
using TalkBridge;
using TalkPresentation;
using EvteMexWindows;
using ContactDisplay;
namespace EvteMex.Flat.Linux.Views
{
    public partial class MainWindow : Window, IContactDisplayProvider
    {
        private void InitializeUserSession(UserStatus status)
        {
            // Per-user paths are built from the settings folder plus the current user ID, so each
            // account keeps its own cache and configuration.
            string target = SystemSettings.SystemSettingsDir + AppServices.GetRapidPassiveEngine().CurrentUserID + StringDecryptor.GetStringAt(19630);
            string systemURL = SystemSettings.SystemSettingsDir 
                + AppServices.GetRapidPassiveEngine().CurrentUserID + StringDecryptor.GetStringAt(19648);
            // The user's folder is created before the resource center is initialized with paths
            // inside it.
            SystemSettings.Singleton.CreatePersonDirectory(AppServices.GetRapidPassiveEngine().CurrentUserID);

            ComingMsgHelper cHelper = new ComingMsgHelper();
            // Clicking the tray icon brings the window back only once a session is active.
            cHelper.GetNotifyIcon().Click += new EventHandler(ShowWindowIfAllowed);
            TrayIcon = cHelper.GetNotifyIcon();
            statusBar = cHelper;

            AppServices.GetChatContext().Initialize(
                AppServices.GetRapidPassiveEngine(),
                new TalkBaseHelper(),
                new TalkBaseInfoTypes(1000), systemURL, target, AvatarCache.GetLogger(), statusBar);

            // Cache callbacks are registered before StartLoading so that no progress, change or
            // loaded event is missed.
            AppServices.GetChatContext().GetTalkDirectory().AddServerVersionChangedHandler(new CbGeneric<int, int>(OnDownloadProgress));
            AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus = status;
            AppServices.GetChatContext().GetTalkDirectory().AddUserInfoChangedHandler(new CbGeneric<CydebexUser>(OnUserChanged));
            AppServices.GetChatContext().GetTalkDirectory().AddUserDeletedHandler(new CbGeneric<string>(RunAsync));
            AppServices.GetChatContext().GetTalkDirectory().AddGroupMemberChangedHandler(new CbGeneric<CydebexGroup, GroupChangedType, string, string>(HandleGroupChangeAsync));

            // The status bar is initialized only after the resource center, because it needs the
            // client outter and info types created there.
            statusBar.Initialize(this, (Clients.ClientBase)(object)AppServices.GetChatContext().Session(), AppServices.GetChatContext().GetInfoType());

            statusBar.UnhandleMessageOccured += new CbGeneric<string, UnitType>(AcceptRequest);
            statusBar.UnhandleMessagePickedOut += new CbGeneric<string, UnitType>(DenyRequest);
            statusBar.UnhandleNotifyMessageOccured += new CbGeneric<string, int, byte[]>(HandleRequestNotification);
            statusBar.UnhandleNotifyMessagePickedOut += new CbGeneric(ScheduleRefresh);

            AppServices.GetChatContext().GetTalkDirectory().AddDataRefreshedHandler(new CbGeneric(LoadChatSession));
            AppServices.GetChatContext().GetTalkDirectory().AddSelfInfoChangedHandler(new CbGeneric(ReloadUserProfile));
            AppServices.GetChatContext().GetTalkDirectory().AddSelfStatusChangedHandler(new CbGeneric(CacheUserStatus));
            // Loading starts last; LoadChatSession runs from the cache-loaded callback registered
            // just above.
            AppServices.GetChatContext().GetTalkDirectory().StartSync();

            SharedThemeSet = new CydebexWindowRegistry(AppServices.GetChatContext());
            OrgDirectory = new TalkPresenter<CydebexUser, CydebexGroup, CydebexOrganization>(AppServices.GetChatContext());

            AppServices.GetRapidPassiveEngine().ConnectionInterrupted += new CbGeneric(InvokeStatusUpdate);
            AppServices.GetRapidPassiveEngine().BasicOutter.BeingPushedOut += new CbGeneric(ShowWarning);
            AppServices.GetRapidPassiveEngine().BasicOutter.BeingKickedOut += new CbGeneric(ShowNotice);
            AppServices.GetRapidPassiveEngine().BasicOutter.MyDeviceOffline += new CbGeneric<ClientType>(OnClientOffline);
            AppServices.GetRapidPassiveEngine().BasicOutter.MyDeviceOnline += new CbGeneric<ClientType>(OnClientOnline);
            AppServices.GetRapidPassiveEngine().RelogonCompleted += new CbGeneric<LogonResponse>(OnLogonResponse);

            //网络硬盘
            NetworkDiskGateway = new NDiskOutter(AppServices.GetChatContext().RapidEngine().FileOutter, AppServices.GetChatContext().RapidEngine().CustomizeOutter);

            // Null is passed as the second argument here, unlike the gateway above, which receives
            // both outters.
            NetworkDiskHandler.Initialize(AppServices.GetRapidPassiveEngine().FileOutter, null);
            DynamicGroupGateway.Initialize(AppServices.GetRapidPassiveEngine().CurrentUserID);

            RefreshUserProfile();
        }

        private void OnDownloadProgress(int total, int done)
        {
            // Progress arrives from the cache loader's thread; DelegateRunner moves the text
            // update onto the UI thread.
            DelegateRunner.RunAction3<string, int, int>(new Action<string, int, int>(ShowProgressText), StringDecryptor.GetStringAt(19660), total, done);
        }

        internal void NotifyProgress(int total, int done)
        {
            DelegateRunner.RunAction3<string, int, int>(new Action<string, int, int>(ShowProgressText), StringDecryptor.GetStringAt(19676), total, done);
        }

        private void ShowProgressText(string caption, int total, int done)
        {
            // Integer percentage: 37 of 150 done gives 3700 / 150 = 24. A total of zero throws
            // DivideByZeroException.
            string text = string.Format(StringDecryptor.GetStringAt(19696), caption, done * 100 / total);
            NicknameText.Text = text;
            StatusText.Text = text;
            DepartmentText.Text = text;
            TitleText.Text = text;
        }

        internal void UpdateRecentList(bool show = true, string unitID = "", int infoType = -1)
        {
            TalkBaseInfoTypes infoTypes = AppServices.GetChatContext().GetInfoType();
            string suffix = "";
            // Results of friend requests being handled add nothing to the notice entry and do not
            // open the panel.
            if (infoType == infoTypes.HandleAddFriendRequest) return;

            if (infoType == infoTypes.RequestAddFriend)
            {
                suffix = StringDecryptor.GetStringAt(19716);
            }
            if (infoType == infoTypes.RequestAddGroup)
            {
                suffix = StringDecryptor.GetStringAt(19736);
            }
            // The verification panel is created lazily and reused on later calls.
            if (VerificationPanel == null) VerificationPanel = new VerifyMsg();

            var recentList = MessageHistory.AllChatListModel.RecentListModels[0].RecentList;
            // Only one notice entry exists in the first recent list; it is built the first time it
            // is needed.
            ChatSummary summary = recentList.Find(MenuHandlerCache.Instance.MatchesDefaultId);
            if (summary == null)
            {
                CydebexUser user = new CydebexUser();
                user.Name = StringDecryptor.GetStringAt(198);
                user.HeadImageIndex = -1;
                Image image = Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + StringDecryptor.GetStringAt(19352) + UiResources.PathSeparator + StringDecryptor.GetStringAt(19752));
                user.HeadImageData = ImageHelper.ImageToBytes(image);
                summary = new ChatSummary(user);
                summary.ID = StringDecryptor.GetStringAt(198);
                summary.IsNotifyMsg = true;
                summary.SpeakTime = UiResources.FormatDateLabel(DateTime.Now);
                summary.UnReadMsg = GetMessageHistory().GetUnreadCounts().Get(summary.ID);
                // The busy dot follows the unread count of the notice entry: shown when it is
                // above zero, hidden otherwise.
                BusyStatusDot.Visibility = summary.UnReadMsg > 0 ? Visibility.Visible : Visibility.Collapsed;
                MessageHistory.AddOrUpdate(summary);
            }

            // With the default info type of -1 only the entry and panel are shown; no unit text is
            // written.
            if (infoType != -1)
            {
                IUnit unit = AppServices.GetChatContext().GetTalkDirectory().FindUnit(unitID);
                if (unit != null)
                {
                    summary.LastWords = unit.DisplayName + suffix;
                    summary.SpeakTime = DateTime.Now.ToString(StringDecryptor.GetStringAt(19776));
                    summary.UnReadMsg = GetMessageHistory().GetUnreadCounts().Get(summary.ID);
                    BusyStatusDot.Visibility = summary.UnReadMsg > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
                MessageHistory.AddOrUpdate(summary);
            }

            if (show)
            {
                GetVerificationPanel().SetVisibility(Visibility.Visible);
                // Slot 1 of the chat container holds the current right-hand page; it is replaced
                // so that only one page is ever shown there.
                if (ChatContainer.Children.Count > 1)
                {
                    ChatContainer.Children.RemoveAt(1);
                }
                ChatContainer.Children.Add(VerificationPanel);
                PendingMessage = StringDecryptor.GetStringAt(198);
                ShowChatPage();
            }
            MessageHistory.RefreshView();
        }

        private void ShowWindowIfAllowed(object sender, EventArgs e)
        {
            if (IsSessionActive)
            {
                base.Show();
            }
        }

        private void RefreshUserProfile()
        {
            MemberItem member = new MemberItem(AppServices.GetChatContext().GetTalkDirectory().GetSelf());
            this.DataContext = member;

            this.LogoPicture.Source = member.HeadImage;
            this.LastSelectedUser = StringDecryptor.GetStringAt(19782) + AppServices.GetRapidPassiveEngine().CurrentUserID + StringDecryptor.GetStringAt(19792) + AppServices.GetChatContext().GetTalkDirectory().GetSelf().Name;
            this.LogoPicture.ToolTip = LastSelectedUser;

            this.NotDisturbIds = member.NotDisturbList;

            this.SetSelectedUserIds(member.TopChatList);
            // The top-chat list is reversed, matching the order used when it is stored.
            SelectedUserIds.Reverse();//需要反向倒序
        }

        private void ReloadUserProfile()
        {
            RefreshUserProfile();
        }

        private void CacheUserStatus()
        {
            LoginUserStatus = AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus;
        }

        private void LoadChatSession()
        {
            SessionBridge = new TalkSessionBridge<CydebexUser, CydebexGroup, CydebexOrganization>(AppServices.GetChatContext(), GetSession(), SessionHost, MessageHistory, StartupSettings);
            SharedResourceSet = SessionBridge.GetNameResolver();

            // Unread records are loaded only when no session is active yet; otherwise the UI is
            // initialized with no records.
            bool hasRecord = false;
            if (!IsSessionActive)
            {
                hasRecord = LoadUnreadMessages();
            }
            // Initialize touches controls, so it is marshalled to the UI thread.
            DelegateRunner.RunAction1<bool>(new Action<bool>(Initialize), hasRecord);

            // Offline messages and files are fetched only after the local view is built, and the
            // status is pushed to the server after that.
            AppServices.GetChatContext().Session().RequestOfflineMessagesWithoutRecord();
            AppServices.GetChatContext().Session().RequestOfflineFiles();
            AppServices.GetChatContext().Session().ChangeMyStatus(AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus);
        }

        /// <summary>
        /// 获得所有记录
        /// </summary>
        private bool LoadUnreadMessages()
        {
            try
            {
                bool bMainRecordLoad = false;
                // The recent list is cleared on the UI thread before any rebuild so that entries
                // are not duplicated.
                DelegateRunner.RunAction(new Action(ResetChatList));

                ObjectManager<string, ChatMessageRecord> listOfDictionary = new ObjectManager<string, ChatMessageRecord>();
                List<ChatMessageRecord> silRecords = new List<ChatMessageRecord>();

                // Recent partners come only from the local database; without one only the silence
                // and unsilence records below are shown.
                if (!AppServices.GetChatContext().IsRecordFileMissing)
                {
                    List<ChatMessageRecord> sliSelfChatRecords = AppServices.GetChatContext().Session().LoadFirstChatRecords();
                    List<ChatMessageRecord> sliReceChatRecords = AppServices.GetChatContext().Session().LoadFirstGroupChatRecords();
                    if (sliReceChatRecords.Count > 0)
                    {
                        silRecords.AddRange(sliReceChatRecords);
                    }
                    if (sliSelfChatRecords.Count > 0)
                    {
                        silRecords.AddRange(sliSelfChatRecords);
                    }

                    // Records are ordered by time, then reversed so the newest comes first.
                    List<ChatMessageRecord> disRecord = silRecords.OrderBy(MenuHandlerCache.Instance.ParseOccurTime).ToList();
                    disRecord.Reverse();//变成倒序
                    string myID = AppServices.GetRapidPassiveEngine().CurrentUserID;

                    // Keeps at most 10 distinct conversation partners, taking the newest record
                    // per partner first because the list is in descending time order; once 10 keys
                    // exist the scan stops.
                    for (int i = 0; i < disRecord.Count; i++)
                    {
                        var item = disRecord[i]; string audID = item.SpeakerID;
                        if (item.SpeakerID == myID || (item.SpeakerID != myID && item.AudienceID != myID))
                        {
                            audID = item.AudienceID;//要取得被聊天者ID 
                        }
                        var chatWith = AppServices.GetChatContext().GetTalkDirectory().FindUnit(audID);

                        // Unless friendship is ignored, a one-to-one record with a user who is not
                        // my friend is left out of the recent list.
                        if (!AppServices.IgnoreFriendship && chatWith != null && chatWith.IsUser && AppServices.GetChatContext().GetTalkDirectory().GetSelf().IsFriend(audID) == false) //2.0特殊处理 单发的消息是非好友，要显示在睡眠框
                        {
                            continue;
                        }

                        ChatMessageRecord mRecord = listOfDictionary.Get(audID);
                        if (mRecord == null)
                        {
                            // The count is checked before adding, so the limit is 10 entries: a
                            // record for an 11th new partner ends the loop.
                            if (listOfDictionary.Count > 9) break;
                            listOfDictionary.Add(audID, item);
                        }
                    }
                }

                List<ChatMessageRecord> silencList = AppServices.GetChatContext().Session().LoadOfflineMessages();
                List<ChatMessageRecord> unSliList = AppServices.GetChatContext().Session().LoadGroupOfflineMessages();
                if (unSliList.Count > 0)
                {
                    silencList.AddRange(unSliList);
                }

                RecordComparer rc = new RecordComparer();

                // Records are sorted with RecordComparer before being replayed into per-unit
                // unread counts and last-word entries.
                ChatMessageRecord[] cArray = silencList.ToArray();

                Array.Sort(cArray, rc);
                silencList = new List<ChatMessageRecord>(cArray);

                // The records saved below are the database records followed by the sorted silence
                // list.
                List<ChatMessageRecord> disrecordList = new List<ChatMessageRecord>();
                disrecordList.AddRange(silRecords);
                disrecordList.AddRange(silencList);

                int count = 0;
                List<string> replaceList = new List<string>();
                // Progress is reported for every record, including duplicates, so the percentage
                // reaches 100 when the loop ends; records whose GUID has already been seen are not
                // saved a second time.
                for (int i = 0; i < disrecordList.Count; i++)
                {
                    var item = disrecordList[i]; count++;
                    NotifyProgress(disrecordList.Count, count);

                    // A list lookup makes this quadratic in the record count; the same GUID can
                    // appear in both the silence set and the unsilence set.
                    if (replaceList.Contains(item.GUID)) continue;
                    replaceList.Add(item.GUID);
                    AppServices.GetChatContext().ChatRecordPersister().InsertChatMessageRecord(item);
                }

                //置顶的UI IDList
                List<string> uItopIDList = listOfDictionary.GetKeyList();
                // Keys are stored newest first; reversing dispatches the oldest partner first, so
                // the newest conversation is added to the UI last.
                uItopIDList.Reverse();//listofDic 从前往后传入消息

                if (uItopIDList.Count > 0)
                {
                    for (int i = 0; i < uItopIDList.Count; i++)
                    {
                        UnitContext unitContext = new UnitContext();
                        unitContext.Owner = this;
                        var id = uItopIDList[i];
                        unitContext.TargetUnit = AppServices.GetChatContext().GetTalkDirectory().FindUnit(id);
                        if (unitContext.TargetUnit == null) continue;

                        UnitNameContext nameContext = new UnitNameContext();
                        nameContext.Context = unitContext;
                        ChatMessageRecord lastRecord = listOfDictionary.Get(id);
                        LastWordsRecord lastWord = new LastWordsRecord(lastRecord);
                        nameContext.Context.TargetUnit.LastWordsRecord = lastWord;

                        nameContext.UnitName = GetSharedResourceSet().FormatUnitName(nameContext.Context.TargetUnit);
                        DelegateRunner.RunAction(new Action(nameContext.DispatchRemoveUnit));
                    }

                    bMainRecordLoad = true;
                }

                if (silencList.Count > 0)
                {
                    bMainRecordLoad = true;
                }

                for (int i = 0; i < silencList.Count; i++)
                {
                    UnitRemovalContext removalContext = new UnitRemovalContext();
                    removalContext.Owner = this;
                    ChatMessageRecord record = silencList[i];
                    // For a record sent to someone other than me the unit is the audience; for a
                    // record addressed to me it is the speaker.
                    bool toOther = record.AudienceID != AppServices.GetChatContext().AccountId();
                    string unitID = record.SpeakerID;
                    if (toOther)
                    {
                        unitID = record.AudienceID;
                    }
                    // The unread count goes up even when the unit is not in the cache; that record
                    // is skipped only after the count is updated.
                    UpdateUnreadCount(unitID, true, false);

                    removalContext.Member = AppServices.GetChatContext().GetTalkDirectory().FindUnit(unitID);
                    if (removalContext.Member == null) continue;

                    MemberRemovalContext memberContext = new MemberRemovalContext();
                    memberContext.Context = removalContext;
                    var itemRecord = new LastWordsRecord(record);
                    memberContext.Context.Member.LastWordsRecord = itemRecord;
                    memberContext.MemberName = GetSharedResourceSet().FormatUnitName(memberContext.Context.Member);
                    DelegateRunner.RunAction(new Action(memberContext.DispatchRemoveMember));
                }

                GetMessageHistory().RefreshView();
                return bMainRecordLoad;
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(19806), ErrorLevel.Standard);
                UiResources.ShowMessage(StringDecryptor.GetStringAt(19806) + ex.Message, StringDecryptor.GetStringAt(1522));
                return false;
            }
        }

        /// <summary>
        /// The contact is removed from the top and do-not-disturb lists in memory, and the server
        /// is told that it is neither pinned nor muted any more.
        /// </summary>
        internal void RemoveRecentContact(string str)
        {
            SelectedUserIds.Remove(str);
            NotDisturbIds.Remove(str);
            AppServices.GetChatContext().Session().CancelTopChat(str);
            AppServices.GetChatContext().Session().CancelNotDisturb(str);
        }

        /// <summary>
        /// Runs on the UI thread once the contacts are loaded: fills the friend, group and
        /// organisation lists; from here on the tray icon may bring the window back.
        /// </summary>
        private void Initialize(bool hasRecord)
        {
            GetSession().LoadFriends();
            SessionHost.LoadGroups();
            if (Configuration.AppConfiguration.Options.OrgEnabled)
            {
                StartupSettings.LoadOrganizations(true);
            }
            IsSessionActive = true;
            Cursor = Cursors.Arrow;
            ApplyMyStatus(LoginUserStatus);
            if (hasRecord)
            {
                MessageHistory.RefreshView();
            }
        }

        private void ResetChatList()
        {
            MessageHistory.AllChatListModel.RecentListModels[0].RecentList.Clear();
        }

        /// <summary>
        /// Adds one unread message to the unit, or clears its count; the message indicator shows
        /// while any count is above zero.
        /// </summary>
        internal void UpdateUnreadCount(string unitID, bool add, bool clear)
        {
            ObjectManager<string, int> counts = MessageHistory.GetUnreadCounts();
            counts.Add(unitID, clear ? 0 : counts.Get(unitID) + (add ? 1 : 0));
            int total = 0;
            foreach (int count in counts.GetAll())
            {
                total += count;
            }
            OnlineStatusDot.Visibility = total > 0 ? Visibility.Visible : Visibility.Collapsed;
            MessageHistory.RefreshView();
        }

        /// <summary>
        /// A message came for a unit: it counts as unread unless its chat is the one on show.
        /// </summary>
        private void AcceptRequest(string unitID, UnitType unitType)
        {
            bool shown = PendingMessage == unitID && Visibility == Visibility.Visible;
            DelegateRunner.RunAction3<string, bool, bool>(new Action<string, bool, bool>(UpdateUnreadCount), unitID, !shown, shown);
        }

        private void DenyRequest(string unitID, UnitType unitType)
        {
            DelegateRunner.RunAction3<string, bool, bool>(new Action<string, bool, bool>(UpdateUnreadCount), unitID, false, true);
        }

        /// <summary>
        /// A friend or group request: the notice entry gets one more unread message and the
        /// requester's name. A handled friend request adds nothing, as in UpdateRecentList.
        /// </summary>
        private void HandleRequestNotification(string unitID, int infoType, byte[] info)
        {
            if (infoType == AppServices.GetChatContext().GetInfoType().HandleAddFriendRequest) return;
            DelegateRunner.RunAction(new Action(() =>
            {
                UpdateUnreadCount(StringDecryptor.GetStringAt(198), true, false);
                UpdateRecentList(false, unitID, infoType);
            }));
        }

        private void ScheduleRefresh()
        {
            DelegateRunner.RunAction3<string, bool, bool>(new Action<string, bool, bool>(UpdateUnreadCount), StringDecryptor.GetStringAt(198), false, true);
        }

        private void OnUserChanged(CydebexUser user)
        {
            DelegateRunner.RunAction1<string>(new Action<string>(RefreshUserDisplay), user.ID);
        }

        private void RunAsync(string userID)
        {
            FriendClosure closure = new FriendClosure();
            closure.Owner = this;
            closure.Message = userID;
            DelegateRunner.RunAction(new Action(closure.ShowStringMessage));
        }

        /// <summary>
        /// A friend who is gone leaves the friend list, the recent list and the chat views.
        /// </summary>
        private void RemoveFriend(string userID)
        {
            GetSession().RemoveFriendById(userID);
            MessageHistory.RemoveChatItem(userID);
            ChatBoxes.Remove(userID);
            if (PendingMessage == userID && ChatContainer.Children.Count > 1)
            {
                ClearChatContent();
            }
        }

        private void HandleGroupChangeAsync(CydebexGroup group, GroupChangedType changeType, string operatorID, string targetID)
        {
            GroupChangeClosure closure = new GroupChangeClosure();
            closure.Owner = this;
            closure.Group = group;
            closure.ChangeType = changeType;
            closure.GroupName = operatorID;
            closure.Description = targetID;
            DelegateRunner.RunAction(new Action(closure.ApplyGroupChange));
        }

        /// <summary>
        /// A group the user no longer belongs to leaves the recent list and the chat views; for any
        /// other change the open group's member list and details are rebuilt.
        /// </summary>
        private void HandleGroupChanged(CydebexGroup group, GroupChangedType changeType, string operatorID, string targetID)
        {
            bool gone = changeType == GroupChangedType.Dissolve || changeType == GroupChangedType.Kick
                || (changeType == GroupChangedType.MemberQuit && targetID == AppServices.GetChatContext().AccountId());
            if (gone)
            {
                MessageHistory.RemoveChatItem(group.ID);
                GroupChatBoxes.Remove(group.ID);
                if (PendingMessage == group.ID && ChatContainer.Children.Count > 1)
                {
                    ClearChatContent();
                }
            }
            else if (PendingMessage == group.ID)
            {
                GroupDetsils();
                RefreshDetails();
            }
        }

        /// <summary>
        /// Started once the window is shown: a friend who deletes the user leaves the lists.
        /// </summary>
        private void SubscribeEvents()
        {
            AppServices.GetChatContext().Session().SubscribeFriendDeleteNotified(new CbGeneric<string>(RunAsync));
        }

        private void InvokeStatusUpdate()
        {
            statusBar.ChangeMyStatus(UserStatus.OffLine);
        }

        /// <summary>
        /// Relogged on after a break: the status chosen before is shown and sent again, and what
        /// came meanwhile is fetched.
        /// </summary>
        private void OnLogonResponse(LogonResponse response)
        {
            if (response.LogonResult != LogonResult.Succeed)
            {
                return;
            }
            AppServices.GetChatContext().Session().ChangeMyStatus(LoginUserStatus);
            statusBar.ChangeMyStatus(LoginUserStatus);
            AppServices.GetChatContext().Session().RequestOfflineMessages();
        }

        /// <summary>
        /// The same account logged on elsewhere: the user is told, then the program ends.
        /// </summary>
        private void ShowWarning()
        {
            DelegateRunner.RunAction(new Action(() =>
            {
                UiResources.ShowMessage("您的账号已在其它地方登录，本程序将退出。");
                ForceClose();
            }));
        }

        /// <summary>
        /// The server or an administrator removed this logon: the user is told, then the program
        /// ends.
        /// </summary>
        private void ShowNotice()
        {
            DelegateRunner.RunAction(new Action(() =>
            {
                UiResources.ShowMessage("您已被服务器强制下线，本程序将退出。");
                ForceClose();
            }));
        }

        private void OnClientOffline(ClientType clientType)
        {
            statusBar.ChangeText(string.Format("{0} - {1} offline", AvatarCache.SoftwareName, clientType));
        }

        private void OnClientOnline(ClientType clientType)
        {
            statusBar.ChangeText(string.Format("{0} - {1} online", AvatarCache.SoftwareName, clientType));
        }
    }
}
