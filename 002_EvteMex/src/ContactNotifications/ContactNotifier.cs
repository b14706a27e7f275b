/*
 * Pushes contact changes to the current main window's presenters. Each notify method fetches the
 * window anew, and each target presenter is updated only if the window and that presenter exist at
 * that moment, so calls made before the UI is built do nothing.
 */
namespace ContactNotifications
{
    using Login;

    /// <summary>
    /// 负责将联系人变化通知到主窗口。
    /// </summary>
    internal class ContactNotifier 
    {
        #region 辅助方法

        /// <summary>
        /// No caching: every call reads the window from LoginWindow.mainWin again, so the result
        /// follows whichever window is current.
        /// </summary>
        private static AppShell.MainWindow2 GetMainWindow()
        {
            return LoginWindow.mainWin.GetCurrentUserProfile();
        }
        #endregion

        #region 辅助事件

        /// <summary>
        /// 触发事件。
        /// </summary>
        public static void NotifyContactsAdded(System.Collections.Generic.List<string> peerIDList)
        {
            // The two presenters are checked and updated independently, so a missing one does not
            // stop the other from being refreshed.
            if (GetMainWindow() != null)
            {
                if (GetMainWindow().GetNavigationPresenter() != null)
                {
                    GetMainWindow().GetNavigationPresenter().ReplaceUsers(peerIDList);
                }

                if (GetMainWindow().GetGuestPresenter() != null)
                {
                    GetMainWindow().GetGuestPresenter().ReloadUsersByIds(peerIDList);
                }
            }
        }

        /// <summary>
        /// 触发事件。
        /// </summary>
        public static void NotifyStatusChanged(System.Collections.Generic.List<string> peerIDList, bool isAddingOrRemoving)
        {
            if (GetMainWindow() != null)
            {
                if (GetMainWindow().GetSettingsHost() != null)
                {
                    // The flag is passed on unchanged to ReplaceGroups.
                    GetMainWindow().GetSettingsHost().ReplaceGroups(peerIDList, isAddingOrRemoving);
                }
            }
        }
        #endregion
    }
}
