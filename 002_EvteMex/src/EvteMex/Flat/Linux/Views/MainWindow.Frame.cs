/*
 * The main window's event handlers switch the left tab pages, swap icons on hover, style the
 * search box on focus, set the title-bar buttons for the window state, route incoming chat records
 * to open session panels, refresh displayed names and shut the program down. CurrentPageIndex (1
 * to 4) and CurrentViewState (the Name of the visible content grid) are written by
 * OnTabButtonClick and read by the icon-reset handlers and the next tab switch. Open sessions and
 * group boxes are looked up in ChatSessionCache by ID. Collapsing the side panel always pairs a
 * 250-unit width cut with ChatPanel spanning two grid columns.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using EvteMex.Flat.Linux.Controls;
using TalkBase;
using ChatRegistry;
using ChatSessions;
using Client2;
using ContactDisplay;
using Imaging;
using Resources;
using TextUtilities;
using Contacts;
using Button = CPF.Controls.Button;
using Font = CPF.Drawing.Font;

namespace EvteMex.Flat.Linux.Views
{
    public partial class MainWindow : Window, IContactDisplayProvider
    {
        #region Compat

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetElementVisible(string sessionID, bool show)
        {
            // When no chat session is open for this ID the method does nothing.
            var form = ChatSessionCache.FindChatSession(sessionID);
            // The signed-in account's own ID is excluded, so its session never has its
            // organisation line shown or hidden here.
            if (form != null && sessionID != AppServices.GetChatContext().AccountId())
            {
                if (form.orgNameBlock != null)
                    form.orgNameBlock.Visibility = ControlExtensions.ToVisibility(show);
            }
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter refreshes the search results; every other key is ignored.
            if (e.Key == Keys.Enter)
                RefreshSearchResults(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnWindowLoaded(object sender, EventArgs e)
        {
            // Event subscriptions are made once the window reports it has loaded.
            InvokeSubscribeEvents();
        }

        //OK: 程序退出
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnClosing(object sender, ClosingEventArgs e)
        {
            // With exit-on-close turned off and the window not loading, closing only hides the
            // window and cancels the close, so the process keeps running.
            if (!SystemSettings.Singleton.ExitWhenCloseMainForm && !IsLoading)
            {
                Visibility = CPF.Visibility.Hidden;
                e.Cancel = true;
                return;
            }

            // The tray icon is hidden first so it does not stay in the tray once the process ends.
            TrayIcon.Visible = false;

            // Local state is saved with the IDs of the top 20 history items and NameIndex before
            // any window or engine is shut down.
            AppServices.GetChatContext().GetTalkDirectory().SaveLocalState(MessageHistory.GetTopItemIds(20), NameIndex);

            // The null-conditional call skips closing other windows when no shared theme set
            // exists.
            GetSharedThemeSet()?.CloseAllWindows();

            // The engine is closed before the process is killed; Kill ends the process at once, so
            // nothing after this line runs.
            AppServices.GetRapidPassiveEngine().Close();
            Process.GetCurrentProcess().Kill();
        }

        //OK: 有新的聊天记录进来,告诉相关会话窗口
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void AddChatMessage(string sessionID, ChatMessageRecord record)
        {
            #region IF_UseNewRecordShareFeature
            // The holder keeps the incoming record so its match methods can be passed straight to
            // List.Find as predicates.
            var holder = new ChatMessageHolder();
            holder.TargetRecord = record;
            // The cached item is either a ChatSession or a FlatChatGroupBox; each as-cast leaves
            // the variable of the other type null.
            object sessionItem = ChatSessionCache.FindSessionItem(sessionID);
            if (sessionItem != null)
            {
                ChatSession session = sessionItem as ChatSession;
                FlatChatGroupBox groupBox = sessionItem as FlatChatGroupBox;
                if (session != null && session.GetChatPanel() != null)
                {
                    // A record whose GUID is already in the panel's list makes the whole method
                    // return, so the same record is never added twice.
                    ChatMessageRecord existing = session.GetChatPanel().messageRecords.Find(holder.MatchesRecordGuid);
                    if (existing != null)
                    {
                        return;
                    }
                    session.GetChatPanel().messageRecords.Add(holder.TargetRecord);
                }

                if (groupBox != null && groupBox.filePanel != null)
                {
                    // Group boxes match through MatchesRecordGuidAlt instead of MatchesRecordGuid,
                    // and a match again returns without adding.
                    ChatMessageRecord existing = groupBox.filePanel.messageRecords.Find(holder.MatchesRecordGuidAlt);
                    if (existing != null)
                    {
                        return;
                    }
                    groupBox.filePanel.messageRecords.Add(holder.TargetRecord);
                }
            }
            #endregion
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnApplicationExit(object sender, EventArgs e)
        {
            // The reference is cleared after disposal so a second exit call does not dispose the
            // tray icon again.
            if (TrayIcon != null)
            {
                TrayIcon.Dispose();
                TrayIcon = null;
            }

            // The process exits with code 0 after the tray icon is released.
            Environment.Exit(0);
        }

        //OK: 切换左侧Tab页
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnTabButtonClick(object sender, MouseEventArgs e)
        {
            // The sender must be a Button; any other sender throws InvalidCastException on this
            // cast.
            Button btn = (Button)sender;
            string newButtonName = btn.Name;

            // The side panel is collapsed before any page switch, including when the name matches
            // no tab.
            CollapseSidebar();

            // Each branch gives the clicked tab its selected icon and the other three their idle
            // icons, hides the grid named by CurrentViewState, shows the new page, then stores the
            // page number and grid name. A name matching none of the four leaves the page
            // unchanged.
            if (newButtonName == StringDecryptor.GetStringAt(15080))
            {
                BackgroundPicture.Source = StringDecryptor.GetStringAt(15158);
                ProfilePicture.Source = StringDecryptor.GetStringAt(15382);
                EmojiPicture.Source = StringDecryptor.GetStringAt(15728);
                FacePicture.Source = StringDecryptor.GetStringAt(15562);

                // The grid found by the stored view name is the page shown before this click, so
                // it is hidden before the new one is shown.
                FindPresenterByName<Grid>(CurrentViewState).Visibility = CPF.Visibility.Collapsed;

                // Page 1 is the only tab that shows ChatContainer; the other three tabs collapse
                // it.
                CurrentPageIndex = 1;
                DropTargetGrid.Visibility = CPF.Visibility.Visible;
                ChatContainer.Visibility = CPF.Visibility.Visible;
                // Storing the grid's Name lets the next tab click find and hide this page.
                CurrentViewState = DropTargetGrid.Name;
            }
            else if (newButtonName == StringDecryptor.GetStringAt(15320))
            {
                ProfilePicture.Source = StringDecryptor.GetStringAt(17828);
                BackgroundPicture.Source = StringDecryptor.GetStringAt(17954);
                EmojiPicture.Source = StringDecryptor.GetStringAt(15728);
                FacePicture.Source = StringDecryptor.GetStringAt(15562);

                FindPresenterByName<Grid>(CurrentViewState).Visibility = CPF.Visibility.Collapsed;
                ChatContainer.Visibility = CPF.Visibility.Collapsed;

                CurrentPageIndex = 2;
                SearchGrid.Visibility = CPF.Visibility.Visible;
                CurrentViewState = SearchGrid.Name;
            }
            else if (newButtonName == StringDecryptor.GetStringAt(15514))
            {
                FacePicture.Source = StringDecryptor.GetStringAt(18080);
                EmojiPicture.Source = StringDecryptor.GetStringAt(15728);
                BackgroundPicture.Source = StringDecryptor.GetStringAt(17954);
                ProfilePicture.Source = StringDecryptor.GetStringAt(15382);

                FindPresenterByName<Grid>(CurrentViewState).Visibility = CPF.Visibility.Collapsed;
                ChatContainer.Visibility = CPF.Visibility.Collapsed;

                CurrentPageIndex = 3;
                RightColumnGrid.Visibility = CPF.Visibility.Visible;
                CurrentViewState = RightColumnGrid.Name;
            }
            else if (newButtonName == StringDecryptor.GetStringAt(14778))
            {
                EmojiPicture.Source = StringDecryptor.GetStringAt(18200);
                BackgroundPicture.Source = StringDecryptor.GetStringAt(17954);
                ProfilePicture.Source = StringDecryptor.GetStringAt(15382);
                FacePicture.Source = StringDecryptor.GetStringAt(15562);

                FindPresenterByName<Grid>(CurrentViewState).Visibility = CPF.Visibility.Collapsed;
                ChatContainer.Visibility = CPF.Visibility.Collapsed;

                CurrentPageIndex = 4;
                LeftColumnGrid.Visibility = CPF.Visibility.Visible;
                CurrentViewState = LeftColumnGrid.Name;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RefreshUserDisplay(string myID)
        {
            // Both lookups use the same ID: a found user takes the user branch, and only otherwise
            // is the group used.
            CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetUser(myID);
            CydebexGroup group = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(myID, true);

            bool isUserObject = user != null;
            // An empty MemberItem is the fallback when no user is found; the group-box branch
            // then uses the group found for myID.
            MemberItem member = new MemberItem();

            if (isUserObject)
            {
                member = new MemberItem(user);

                ChatSession findResult = ChatSessionCache.FindChatSession(member.ID);

                // Only a session that exists and is initialized has its name labels rewritten.
                if (findResult != null && findResult.IsInitialized)
                {
                    findResult.nameBlock.Text = member.DisplayName;
                    string orgName = AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetOrgFullName(member.OrgID);

                    // A blank or whitespace-only position leaves the organisation name alone;
                    // otherwise the separator string and the position are appended, e.g.
                    // organisation "Sales" with position "Lead" gives "Sales", separator, "Lead".
                    if (!string.IsNullOrEmpty(member.Position.Trim()))
                        orgName += StringDecryptor.GetStringAt(18334) + ((UserBase)member).Position;

                    findResult.orgNameBlock.Text = orgName;
                    // The name block's width is set to the measured width of the name in an
                    // 18-point regular font, so the block matches the text length.
                    findResult.nameBlock.Width = TextMeasurer.MeasureText(((UserBase)member).DisplayName, new Font(StringDecryptor.GetStringAt(1692), 18, FontStyles.Regular), 0).Width;
                }
            }
            else
            {
                // Without a user the group box for the same ID is refreshed, but only when the
                // group was also found.
                FlatChatGroupBox findResult = ChatSessionCache.FindGroupBox(myID);

                if (findResult != null && findResult.IsInitialized && group != null)
                {
                    findResult.nameBlock.Text = group.DisplayName;
                    findResult.nameBlock.Width = TextMeasurer.MeasureText(((GroupBase)group).DisplayName, new Font(StringDecryptor.GetStringAt(1692), 18, FontStyles.Regular), 0).Width;
                }
            }

            // In the group case member is still the empty MemberItem, so a matching panel is shown
            // an empty user.
            if (ConversationListView.CreateTimeLabel.Text == myID)
            {
                ConversationListView.ShowUser(member);
            }

            if (ReceivedNotices.CreateTimeLabel.Text == myID)
            {
                ReceivedNotices.ShowUser(member);
            }

            // This panel compares its Tag instead of its Text; the Tag is empty until the panel
            // has shown a group. It is refreshed only when the group was found.
            if (SentNotices.CreateTimeLabel.Tag?.ToString() == myID)
            {
                if (group != null)
                {
                    SentNotices.ShowGroup(group);
                }
            }
        }

        #region 设置SideMenu

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CollapseSidebar()
        {
            // The visibility check stops a second call from cutting the width again; e.g. a width
            // of 1000 becomes 750 once and stays there.
            if (SidePanel.Visibility == CPF.Visibility.Visible)
            {
                SidePanel.Visibility = CPF.Visibility.Collapsed;
                Width -= 250;
                // ChatPanel spans two columns so it takes the space the side panel gave up.
                Grid.ColumnSpan.Invoke(ChatPanel, 2);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ResetTabIcon(object sender, MouseEventArgs e)
        {
            Button btn = (Button)sender;
            string newButtonName = btn.Name;

            // Each tab gets its own image here, except the tab whose page is current, which keeps
            // the selected icon set by OnTabButtonClick.
            if (newButtonName == StringDecryptor.GetStringAt(15080))
            {
                if (CurrentPageIndex != 1)
                    BackgroundPicture.Source = StringDecryptor.GetStringAt(17954);
            }
            else if (newButtonName == StringDecryptor.GetStringAt(15320))
            {
                if (CurrentPageIndex != 2)
                    ProfilePicture.Source = StringDecryptor.GetStringAt(18344);
            }
            else if (newButtonName == StringDecryptor.GetStringAt(15514))
            {
                if (CurrentPageIndex != 3)
                    FacePicture.Source = StringDecryptor.GetStringAt(18470);
            }
            else if (newButtonName == StringDecryptor.GetStringAt(14778))
            {
                if (CurrentPageIndex != 4)
                    EmojiPicture.Source = StringDecryptor.GetStringAt(18590);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ResetTopTabIcon(object sender, MouseEventArgs e)
        {
            Button btn = (Button)sender;
            string newButtonName = btn.Name;

            // Same check as ResetTabIcon with different images; for three tabs these are the idle
            // images OnTabButtonClick gives unselected tabs, while the first tab gets a different
            // one.
            if (newButtonName == StringDecryptor.GetStringAt(15080))
            {
                if (CurrentPageIndex != 1)
                    BackgroundPicture.Source = StringDecryptor.GetStringAt(18724);
            }
            else if (newButtonName == StringDecryptor.GetStringAt(15320))
            {
                if (CurrentPageIndex != 2)
                    ProfilePicture.Source = StringDecryptor.GetStringAt(15382);
            }
            else if (newButtonName == StringDecryptor.GetStringAt(15514))
            {
                if (CurrentPageIndex != 3)
                    FacePicture.Source = StringDecryptor.GetStringAt(15562);
            }
            else if (newButtonName == StringDecryptor.GetStringAt(14778))
            {
                if (CurrentPageIndex != 4)
                    EmojiPicture.Source = StringDecryptor.GetStringAt(15728);
            }
        }

        #endregion

        #region 搜索框交互

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ElTextBoxGotFocus()
        {
            // Focus gives the input border a background and border fill and shows the attach
            // button and contact grid.
            InputBorder.Background = StringDecryptor.GetStringAt(3522);
            InputBorder.BorderFill = StringDecryptor.GetStringAt(5566);
            AttachButton.Visibility = CPF.Visibility.Visible;
            ContactGrid.Visibility = CPF.Visibility.Visible;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ElTextBoxLoseFocus()
        {
            // Losing focus also clears the typed text, so the search box starts empty next time.
            InputBorder.Background = StringDecryptor.GetStringAt(5566);
            InputBorder.BorderFill = null;
            AttachButton.Visibility = CPF.Visibility.Collapsed;
            InputTextBox.Text = "";
            ContactGrid.Visibility = CPF.Visibility.Collapsed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ButtonCloseEL()
        {
            // Closing the search box resets it as on focus loss and also empties the search
            // results.
            InputBorder.Background = StringDecryptor.GetStringAt(5566);
            InputBorder.BorderFill = null;
            AttachButton.Visibility = CPF.Visibility.Collapsed;
            InputTextBox.Text = "";
            ContactGrid.Visibility = CPF.Visibility.Collapsed;

            // A new empty collection replaces the result list only when one exists; a null list
            // stays null.
            if (AvatarLoaderService.SearchResults.SearchUserList != null)
                AvatarLoaderService.SearchResults.SearchUserList = new CPF.Collection<MemberItem>();
        }

        #endregion

        /// <summary>
        /// 按下
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ButtonDownPlus()
        {
            // The attach icon takes one image on press and another in ButtonLeverPlus.
            AttachIcon.Source = StringDecryptor.GetStringAt(18848);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ButtonLeverPlus()
        {
            AttachIcon.Source = StringDecryptor.GetStringAt(17064);
        }


        #region 右侧导航条

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRestoreClick(object sender, MouseEventArgs e)
        {
            // Restoring keeps ChatPanel across two columns before the window returns to normal
            // size and the title buttons are updated.
            Grid.ColumnSpan.Invoke(ChatPanel, 2);
            WindowState = WindowState.Normal;
            UpdateWindowStateButtons();
        }

        //OK: 右上角最小化按钮单击
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHideClick(object sender, MouseEventArgs e)
        {
            // Hide leaves the process running, unlike OnClosing's exit path.
            Hide();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_close_Click(object sender, MouseEventArgs e)
        {
            // Close goes through OnClosing, which checks the same setting again before shutting
            // down; with the setting off the window is only minimized.
            if (SystemSettings.Singleton.ExitWhenCloseMainForm)
                Close();
            else
                WindowState = WindowState.Minimized;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMaximizeClick(object sender, MouseEventArgs e)
        {
            // The width is reduced only if the side panel was showing, then the panel is collapsed
            // anyway, giving the same result as CollapseSidebar.
            if (SidePanel.Visibility == CPF.Visibility.Visible)
            {
                Width -= 250;
            }

            SidePanel.Visibility = CPF.Visibility.Collapsed;
            Grid.ColumnSpan.Invoke(ChatPanel, 2);

            // The buttons are updated after the state change so they reflect the maximized window.
            WindowState = WindowState.Maximized;
            UpdateWindowStateButtons();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateWindowStateButtons()
        {
            // Normal shows FileButton and hides VoiceButton, Maximized does the reverse, and
            // Minimized or any other state leaves both as they are.
            switch (WindowState)
            {
                //正常显示
                case WindowState.Normal:
                {
                    VoiceButton.Visibility = CPF.Visibility.Collapsed;
                    FileButton.Visibility = CPF.Visibility.Visible;
                    break;
                }
                //窗体最小化
                case WindowState.Minimized:
                {
                    break;
                }
                //窗体已经最大化
                case WindowState.Maximized:
                {
                    FileButton.Visibility = CPF.Visibility.Collapsed;
                    VoiceButton.Visibility = CPF.Visibility.Visible;
                    break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void TopButtonEnter(object sender, MouseEventArgs e)
        {
            Button btn = (Button)sender;
            string buttonName = btn.Name;

            // Hover swaps the icon for five named buttons; the screenshot button also hides
            // StatusBorder, and other names change nothing.
            if (buttonName == StringDecryptor.GetStringAt(16366))
            {
                VoiceIcon.Source = StringDecryptor.GetStringAt(18966);
            }
            else if (buttonName == StringDecryptor.GetStringAt(16544))
            {
                FileIcon.Source = StringDecryptor.GetStringAt(19090);
            }
            else if (buttonName == StringDecryptor.GetStringAt(16172))
            {
                ScreenshotIcon.Source = StringDecryptor.GetStringAt(19216);
                StatusBorder.Visibility = CPF.Visibility.Collapsed;
            }
            else if (buttonName == StringDecryptor.GetStringAt(8304))
            {
                EmojiIcon.Source = StringDecryptor.GetStringAt(9284);
            }
            else if (buttonName == StringDecryptor.GetStringAt(3184))
            {
                VideoIcon.Source = StringDecryptor.GetStringAt(5584);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void TopButtonLeave(object sender, MouseEventArgs e)
        {
            Button btn = (Button)sender;
            string buttonName = btn.Name;

            // Leaving a button sets each icon to a different image from the one set on hover.
            if (buttonName == StringDecryptor.GetStringAt(16366))
            {
                VoiceIcon.Source = StringDecryptor.GetStringAt(16422);
            }
            else if (buttonName == StringDecryptor.GetStringAt(16544))
            {
                FileIcon.Source = StringDecryptor.GetStringAt(16584);
            }
            else if (buttonName == StringDecryptor.GetStringAt(16172))
            {
                ScreenshotIcon.Source = StringDecryptor.GetStringAt(16252);
                // StatusBorder comes back on leaving the screenshot button only while the window
                // is TopMost.
                if (TopMost == true)
                {
                    StatusBorder.Visibility = CPF.Visibility.Visible;
                }
            }
            else if (buttonName == StringDecryptor.GetStringAt(8304))
            {
                EmojiIcon.Source = StringDecryptor.GetStringAt(8370);
            }
            else if (buttonName == StringDecryptor.GetStringAt(3184))
            {
                VideoIcon.Source = StringDecryptor.GetStringAt(5704);
            }
        }
        #endregion

        #region 窗口状态变更

        /// <summary>
        /// The handler has no body, so any event routed to it has no effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRoutedEvent(object sender, RoutedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            // Any state other than Maximized, including Minimized, resets the buttons to the
            // normal layout, unlike UpdateWindowStateButtons, which leaves them alone when
            // minimized.
            if (WindowState != WindowState.Maximized)
            {
                VoiceButton.Visibility = CPF.Visibility.Collapsed;
                FileButton.Visibility = CPF.Visibility.Visible;
            }
        }

        #endregion
    }
}
