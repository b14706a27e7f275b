/*
 * Runs the chat side of the main window. It opens one-to-one and group chat views, keeps one view
 * object per session ID, sets up quoted replies, recalls messages, searches friends or groups from
 * the search box, and refreshes the details panel after do-not-disturb or pinning changes. Most
 * methods share PendingMessage, which holds the ID of the session now on screen. They also share
 * ChatContainer, where index 0 stays in place and index 1 holds the active chat view. The open
 * methods must run ShowChatPage before they swap that child, because ShowChatPage hides the
 * previous page grid and makes the container visible.
 */
using System;
using System.Collections.Generic;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using ESBasic.Loggers;
using TalkBase;
using EvteMex.Flat.Linux.Controls;
using Assets;
using ChatRecords;
using ChatRecords2;
using ChatSessions;
using Client2;
using Configuration;
using ContactDisplay;
using FriendTree;
using Imaging;
using Login;
using NoArgDispatch;
using DrawableSurface;
using Resources;
using Contacts;
using Utilities;
using z7mqkEeluE9nAT3Tt8N;

namespace EvteMex.Flat.Linux.Views
{
    public partial class MainWindow : Window, IContactDisplayProvider
    {
        static MainWindow()
        {
            // Runs once, before any MainWindow instance exists, so every window sees this value
            // from the start.
            ActiveDropCount = 10002;
        }

        /// <summary>
        /// ShellHost holds the friend list control; RefreshSearchResults reaches it through
        /// LoginWindow.mainWin.GetSession() when organisation mode is on.
        /// </summary>
        internal FriendListControl GetSession()
        {
            return this.ShellHost;
        }

        internal void SetSession(FriendListControl value)
        {
            this.ShellHost = value;
        }

        internal GroupTree.GroupTreeControl GetSessionHost()
        {
            return this.SessionHost;
        }

        public Image GetStatusIcon(UserStatus status)
        {
            return AvatarCache.GetStatusImage(status);
        }
        /// <summary>
        /// The order matters: the status is stored locally, then on the self record in the
        /// directory, then sent through the session. Both status bar calls then read the status
        /// back from the directory record, so they show the value just written.
        /// </summary>
        private void ApplyMyStatus(UserStatus e)
        {
            this.LoginUserStatus = e;
            AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus = e;
            AppServices.GetChatContext().Session().ChangeMyStatus(e);

            // The format string from index 20512 gets four arguments in this order: software name,
            // own name, own user ID and the text for the current status.
            statusBar.ChangeText(string.Format(StringDecryptor.GetStringAt(20512), AvatarCache.SoftwareName, AppServices.GetChatContext().GetTalkDirectory().GetSelf().Name,
             AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserID, AvatarCache.GetStatusText(AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus)));
            statusBar.ChangeMyStatus(AppServices.GetChatContext().GetTalkDirectory().GetSelf().UserStatus);
        }

        #region 退出
        private void ForceClose()
        {
            // The flag is set before Close is called, so it is already true when the window's
            // closing logic runs.
            this.IsLoading = true;
            this.Close();


        }
        #endregion

        internal void ShowUserMessage(MemberItem e)
        {
            this.ConversationListView.ShowUser(e);
        }


        internal void ShowReceivedUser(MemberItem e)
        {
            this.ReceivedNotices.ShowUser(e);

        }

        #region UI有关的
        internal void ShowGroupInfo(CydebexGroup e)
        {
            this.SentNotices.ShowGroup(e);
        }

        #endregion

        /// <summary>
        /// Chat views are cached per session ID, so reopening a session reuses the same ChatSession
        /// and keeps its content. With isShow false the session is only recorded in the history
        /// list and its view is created if needed, but nothing on screen changes.
        /// </summary>
        internal void OpenUserChat(ChatSummary e, bool isShow = true)
        {
            this.MessageHistory.AddOrUpdate(e);
            ChatSession chatSession = this.GetChatBoxes().Get(e.ID);
            if (chatSession == null)
            {
                chatSession = new ChatSession(e.ID);
                this.GetChatBoxes().Add(e.ID, chatSession);

            }

            if (isShow)
            {
                // Set first, because ShowChatPage and the unread-count call below run with this ID
                // as the current session.
                this.PendingMessage = e.ID;  //先设置用户选择的会话ID
                this.ShowChatPage();
                ChatSession select = this.GetChatBoxes().Get(e.ID);
                // Only index 1 is swapped, so the container never holds more than two children.
                // Opening A and then B goes [base, A], then [base], then [base, B].
                if (this.ChatContainer.Children.Count > 1)
                {
                    this.ChatContainer.Children.RemoveAt(1);
                }
                this.ChatContainer.Children.Add(select);
                // Reports the just-opened session to the unread-count logic through the static
                // main-window reference, using the ID that was stored above.
                LoginWindow.mainWin.UpdateUnreadCount(this.PendingMessage, false, true);

            }

        }
        /// <summary>
        /// Mirrors OpenUserChat, but uses the cache of FlatChatGroupBox views keyed by group ID.
        /// </summary>
        internal void OpenGroupChat(ChatSummary e, bool isShow = true)
        {
            this.MessageHistory.AddOrUpdate(e);
            FlatChatGroupBox groupBox = this.GetGroupChatBoxes().Get(e.ID);
            if (groupBox == null)
            {
                groupBox = new FlatChatGroupBox(e.ID);
                this.GetGroupChatBoxes().Add(e.ID, groupBox);
            }
            if (isShow)
            {
                this.PendingMessage = e.ID;
                this.ShowChatPage();
                if (this.ChatContainer.Children.Count > 1)
                {
                    this.ChatContainer.Children.RemoveAt(1);
                }
                this.ChatContainer.Children.Add(groupBox);
                LoginWindow.mainWin.UpdateUnreadCount(this.PendingMessage, false, true);


            }



        }

        /// <summary>
        /// Switches the main area to the chat page. It swaps four toolbar pictures, hides whichever
        /// grid CurrentViewState names, shows DropTargetGrid and ChatContainer, and records
        /// DropTargetGrid's name so the next page switch knows what to hide.
        /// </summary>
        internal void ShowChatPage()
        {
            Button add = this.FindPresenterByName<Button>("add");
            this.BackgroundPicture.Source = "pic/record.png";
            this.ProfilePicture.Source = "pic/emoji.png";
            this.EmojiPicture.Source = "pic/shot.png";
            this.FacePicture.Source = "pic/shotpaper.png";
            // The grid is looked up by name, so CurrentViewState must always hold the name of a
            // grid that exists in the window.
            this.FindPresenterByName<Grid>(CurrentViewState).Visibility = Visibility.Collapsed;
            CurrentPageIndex = 1;
            this.DropTargetGrid.Visibility = Visibility.Visible;
            this.ChatContainer.Visibility = Visibility.Visible;
            this.CurrentViewState = DropTargetGrid.Name;
        }

        internal void ClearChatContent()
        {
            // Removes the active chat view from slot 1, the same slot the open methods fill. It
            // needs a chat view to be present; with only the base child, RemoveAt throws
            // ArgumentOutOfRangeException.
            this.ChatContainer.Children.RemoveAt(1);
        }

        internal static bool IsGroupCreator(CydebexGroup e)
        {
            // Compares the group's creator with the user ID the engine reports as logged in.
            if (e.CreatorID != AppServices.GetRapidPassiveEngine().CurrentUserID)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A group that still has a chat view here but that the logged-in user no longer belongs to
        /// has been dissolved (or left).
        /// </summary>
        internal bool IsDissolvedGroup(string groupId)
        {
            // A group that was never opened here returns false even if the user is not a member,
            // because the group-view lookup must succeed first.
            return this.GetGroupChatBoxes().Get(groupId) != null && !AppServices.GetChatContext().GetTalkDirectory().GetSelf().GroupList.Contains(groupId);
        }
        #region 收到消息,更新会话界面
        /// <summary>
        /// Recalls the message SessionId sent to CreatorID: the service tells the peer, then the
        /// control is turned into a notice in the user view or the group view.
        /// </summary>
        internal void SendRecallMessage(string CreatorID, string SessionId, ChatControlBase hide)
        {
            // The service call runs before the local view changes. The ID is first looked up among
            // one-to-one views; when none matches, it is treated as a group ID.
            AppServices.GetChatContext().Session().RecallMessage(CreatorID, SessionId);
            ChatSession user = this.GetChatBoxes().Get(CreatorID);
            bool isUser = user != null;
            if (isUser)
            {
                user.GetChatPanel().ReplaceMessage(hide, "");
            }
            else
            {
                FlatChatGroupBox groupView = this.GetGroupChatBoxes().Get(CreatorID);
                groupView.filePanel.ReplaceMessage(hide, "");
            }
        }
        #endregion

        /// <summary>
        /// Sets up a quoted reply. The record is stored as quoteInfo, drawn into the preview area
        /// and the quote bar is shown. Focus is queued through NoArgDispatcher, so it moves after
        /// the current work ends, not in the middle of it. When no one-to-one view exists for the
        /// ID, the group view's panel gets the same treatment.
        /// </summary>
        internal void ShowUserNotification(string sessionId, ChatInputRecord e)
        {

            ChatSession provView = this.GetChatBoxes().Get(sessionId);
            bool isUserView = provView != null;
            if (isUserView)
            {
                FocusContext focusContext = new FocusContext();
                focusContext.Content = provView.GetChatPanel();
                focusContext.Content.quoteInfo = e;
                focusContext.Content.previewContent.GetRenderer().AddChatMessage(false, e.GetRecordGuid(), null, System.DateTime.Now, null, null, null, e, false, false);
                focusContext.Content.quoteGrid.Visibility = Visibility.Visible;
                NoArgDispatcher helper = new NoArgDispatcher(new Action(focusContext.FocusContent));
                helper.Post();
            }
            else
            {
                FocusContext editorScope = new FocusContext();
                FlatChatGroupBox groupBox = this.GetGroupChatBoxes().Get(sessionId);
                editorScope.Content = groupBox.filePanel;
                editorScope.Content.quoteInfo = e;
                editorScope.Content.previewContent.GetRenderer().AddChatMessage(false, e.GetRecordGuid(), null, System.DateTime.Now, null, null, null, e, false, false);
                editorScope.Content.quoteGrid.Visibility = Visibility.Visible;
                NoArgDispatcher helper = new NoArgDispatcher(new Action(editorScope.FocusContent));
                helper.Post();
            }
        }

        /// <summary>
        /// The one-to-one branch matches ShowUserNotification. The group branch differs: it copies
        /// the message text into the input box and does not draw a preview.
        /// </summary>
        internal void ShowGroupNotification(string sessionId, ChatInputRecord e)
        {
            ChatSession provView = this.GetChatBoxes().Get(sessionId);
            bool isNull = provView != null;
            if (isNull)
            {
                FocusContext popupContext = new FocusContext();
                provView = this.GetChatBoxes().Get(sessionId);
                popupContext.Content = provView.GetChatPanel();
                popupContext.Content.quoteInfo = e;
                popupContext.Content.previewContent.GetRenderer().AddChatMessage(false, e.GetRecordGuid(), null, System.DateTime.Now, null, null, null, e, false, false);
                popupContext.Content.quoteGrid.Visibility = Visibility.Visible;
                NoArgDispatcher helper = new NoArgDispatcher(new Action(popupContext.FocusContent));
                helper.Post();
            }
            else
            {
                FocusContext searchScope = new FocusContext();
                FlatChatGroupBox groupBox = this.GetGroupChatBoxes().Get(sessionId);
                searchScope.Content = groupBox.filePanel;
                searchScope.Content.quoteInfo = e;
                searchScope.Content.GetInputBox().Text = e.GetMessageText();
                searchScope.Content.quoteGrid.Visibility = Visibility.Visible;
                NoArgDispatcher helper = new NoArgDispatcher(new Action(searchScope.FocusContent));
                helper.Post();
            }
        }

        #region 获取会话界面的状态
        /// <summary>
        /// 获取会话界面的状态
        /// </summary>
        internal bool ConsumeNewFlag(string sessionId)
        {
            // Read-and-clear: returns lastInputEmpty and resets it. A second call returns false
            // until the panel sets the flag again. An unknown session ID returns false.
            ChatSession provView = this.GetChatBoxes().Get(sessionId);
            if (provView == null)
            {
                return false;
            }
            bool isFuction = provView.GetChatPanel().lastInputEmpty;
            if (provView.GetChatPanel().lastInputEmpty)
            {
                provView.GetChatPanel().lastInputEmpty = false;
            }
            return isFuction;
        }
        #endregion
        #region 当属性发生变化时
        internal void OnPropertyChanged(object sender, CPFPropertyChangedEventArgs e)
        {
            try
            {
                // Only a "myControlSize" change after initialisation re-runs the search; any other
                // property is ignored. The current organisation setting decides which friend
                // source is used.
                if (this.IsInitialized && e.PropertyName == "myControlSize")
                {
                    this.RefreshSearchResults(AppConfiguration.Options.OrgEnabled);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown to the user, not rethrown, so a failing refresh does
                // not stop the property-change chain.
                AvatarCache.GetLogger().Log(ex, "主界面属性发生变化", ErrorLevel.Standard);
                UiResources.ShowMessage(ex.Message, StringDecryptor.GetStringAt(1522));

            }


        }

        /// <summary>
        /// Searches from the trimmed box text. In the initial, login or settings states it searches
        /// users; in any other state it searches groups. Matching is a case-sensitive substring
        /// test on ID, Name or DisplayName, so keyword "12" matches ID "A123".
        /// </summary>
        private void RefreshSearchResults(bool isStatus)
        {

            try
            {
                string keyWord = this.InputTextBox.Text.Trim();

                if (!string.IsNullOrEmpty(keyWord))
                {
                    // The list is cleared before searching, so stale results disappear even when
                    // nothing matches.
                    this.AvatarLoaderService.MemberListBox.SelectedIndex = -1;
                    this.AvatarLoaderService.MemberListBox.Items = null;
                    Collection<MemberItem> knowMans = new Collection<MemberItem>();
                    List<IUser> users = new List<IUser>();
                    List<IGroup> cydebexGroups = new List<IGroup>();
                    List<CydebexUser> nodes = new List<CydebexUser>();

                    if (IsInitialState() || IsLoginState() || IsSettingsState())
                    {
                        if (isStatus)
                        {
                            // With isStatus true, users come from the friend list control.
                            // Otherwise each ID in the self record's friend list is resolved
                            // through the directory.
                            nodes = LoginWindow.mainWin.GetSession().GetAllUsers();
                        }
                        else
                        {
                            List<string> orderUsers = AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetAllFriendList();
                            foreach (string item in orderUsers)
                            {
                                CydebexUser enterprisePersonnel = AppServices.GetChatContext().GetTalkDirectory().GetUser(item);
                                nodes.Add(enterprisePersonnel);
                            }
                        }
                        foreach (CydebexUser user in nodes)
                        {
                            if (user.ID.Contains(keyWord) || user.Name.Contains(keyWord) || user.DisplayName.Contains(keyWord))
                            {
                                users.Add(user);
                            }
                            // The logged-in account also matches when the keyword is part of the
                            // literal 调度员. It is added only if no entry in users already passes
                            // MenuHandlerCache.Instance.IsCurrentUser.
                            if (user.ID == AppServices.GetChatContext().AccountId() && "调度员".Contains(keyWord))
                            {
                                IUser JiUser = users.Find(MenuHandlerCache.Instance.IsCurrentUser);
                                if (JiUser == null)
                                {
                                    users.Add(user);
                                }
                            }
                        }
                    }
                    else
                    {
                        List<string> nodeIds = AppServices.GetChatContext().Session().GetAllGroupIds();
                        List<CydebexGroup> groups = new List<CydebexGroup>();
                        foreach (string item in nodeIds)
                        {
                            // Every group ID the session knows is resolved through GetOrLoadGroup
                            // with false before its ID and names are matched.
                            CydebexGroup group = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(item, false);
                            if (group.ID.Contains(keyWord) || group.Name.Contains(keyWord) || group.DisplayName.Contains(keyWord))
                            {
                                cydebexGroups.Add(group);
                            }
                        }
                    }

                    SearchResultSet viewModel = this.AvatarLoaderService.SearchResults;
                    if (viewModel.SearchUserList == null)
                        viewModel.SearchUserList = new Collection<MemberItem>();

                    if (users.Count > 0)
                    {
                        foreach (IUser item in users)
                        {
                            // Each match is fetched again from the directory by ID and tagged, so
                            // the list shows the directory's instance.
                            CydebexUser nw = AppServices.GetChatContext().GetTalkDirectory().GetUser(item.ID);
                            nw.Tag = "搜索用户";
                            knowMans.Add(new MemberItem(nw));
                        }
                    }
                    //群聊
                    if (cydebexGroups.Count > 0)
                    {
                        foreach (IGroup item in cydebexGroups)
                        {
                            CydebexUser creator = new CydebexUser();
                            MemberItem groupItem = new MemberItem();
                            // Group results reuse MemberItem fields: Phone holds the creator's
                            // name and OrgFullName holds the member count as text, so a group of 5
                            // members shows "5".
                            groupItem.UserID = item.ID;
                            groupItem.Name = item.Name;
                            CydebexUser creatorUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(item.CreatorID);
                            groupItem.Phone = creatorUser.Name;
                            groupItem.OrgFullName = item.MemberList.Count.ToString();

                            // The default group icon is read from the pic folder under the app
                            // base directory for every matched group and stored as bytes, with
                            // HeadImageIndex set to -1.
                            Image image = Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + "pic" + UiResources.PathSeparator + "groupDefaultIcon_60.png");
                            byte[] bytes = e2KfFTeZx89GM2qPQ4b.ImageHelper.ImageToBytes(image);

                            groupItem.HeadImageIndex = -1;
                            groupItem.HeadImageData = bytes;

                            // The tag records membership: "搜索群" when the logged-in account is in
                            // MemberList, otherwise "搜索群没加入".
                            bool isSelf = item.MemberList.Contains(AppServices.GetChatContext().AccountId());
                            groupItem.Tag = "搜索群";
                            if (!isSelf)
                            {
                                groupItem.Tag = "搜索群没加入";
                            }


                            knowMans.Add(groupItem);
                        }

                    }
                    // Items are bound only when there are results. With no match, the list stays
                    // empty from the reset at the top. Items is set to null before the new
                    // collection is bound.
                    if (knowMans.Count > 0)
                    {
                        this.AvatarLoaderService.MemberListBox.SelectedIndex = -1;
                        this.AvatarLoaderService.MemberListBox.Items = null;
                        viewModel.SearchUserList = knowMans;
                        this.AvatarLoaderService.MemberListBox.Items = viewModel.SearchUserList;
                    }
                }
                else
                {
                    // A keyword that is empty or only whitespace (blank after Trim) clears the
                    // list.
                    this.AvatarLoaderService.MemberListBox.SelectedIndex = -1;
                    this.AvatarLoaderService.MemberListBox.Items = null;
                }
            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, "0003更新用户搜索界面", ErrorLevel.Standard);
                UiResources.ShowMessage("0003更新用户搜索界面" + ex.Message, StringDecryptor.GetStringAt(1522));

            }
        }
        #endregion

        /// <summary>
        /// Hides a detail panel that still shows a closed chat. For groups the ID is compared with
        /// the label text of two panels; otherwise it is compared with the label's Tag, which must
        /// not be null.
        /// </summary>
        internal void HideClosedChat(string destUserID, bool isGroup)
        {
            if (isGroup)
            {
                if (this.ConversationListView.CreateTimeLabel.Text == destUserID)
                {
                    this.ConversationListView.Visibility = Visibility.Collapsed;
                }
                if (this.ReceivedNotices.CreateTimeLabel.Text == destUserID)
                {
                    this.ReceivedNotices.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (this.SentNotices.CreateTimeLabel.Tag.ToString() == destUserID)
                {
                    this.SentNotices.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void ToggleWindowState()
        {

            // Any state other than Maximized, including Minimized, goes to Maximized.
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }



        }




        internal void UpdateNotDisturb(string container)
        {
            // The do-not-disturb list is reloaded from the self record before NotDisturbIds is
            // checked for this session. The result is passed to the history list as a Visibility.
            this.SetPendingFilePaths(AppServices.GetChatContext().GetTalkDirectory().GetSelf().NotDisturbList);
            bool isDisturb = this.NotDisturbIds.Contains(container);
            this.GetMessageHistory().SetDontDisturb(container, ControlExtensions.ToVisibility(isDisturb));
            // The details panel is refreshed only when the changed session is the one on screen.
            if (this.PendingMessage == container)
            {
                this.RefreshDetails();
            }
        }

        internal void UpdateTopChat(string userId)
        {
            // The pinned list is reloaded from the self record, and then the history list moves
            // this session's entry.
            this.SetSelectedUserIds(AppServices.GetChatContext().GetTalkDirectory().GetSelf().TopChatList);
            this.GetMessageHistory().MoveRecentItem(userId);
            if (this.PendingMessage == userId)
            {
                this.RefreshDetails();
            }
        }

        private void RefreshDetails()
        {
            Control control = null;
            // The first child of FooterGrid wins over SidePanel's. Only UserDetails and
            // GroupDetails are refreshed; any other control, or no control at all, is left as it
            // is.
            if (FooterGrid.Children.Count > 0)
            {
                control = (Control)FooterGrid.Children[0];
            }
            else if (SidePanel.Children.Count > 0)
            {
                control = (Control)SidePanel.Children[0];
            }
            if (control == null) return;
            if (control is UserDetails)
            {
                UserDetails userDetails = (UserDetails)control;
                userDetails.RefreshToggles();
            }
            else if (control is GroupDetails)
            {
                GroupDetails groupDetails = (GroupDetails)control;
                groupDetails.RefreshToggleStates();
            }

        }
    }
}
