namespace ContactNotifications
{
    using Login;

    /// <summary>
    /// 负责将联系人变化通知到主窗口。
    /// </summary>
    internal class ContactNotifier 
    {
        #region 辅助方法

        private static AppShell.MainWindow2 GetMainWindow()
        {
            return LoginWindow.FTP3BekifG.BJ8GN89NlW();
        }
        #endregion

        #region 辅助事件

        /// <summary>
        /// 触发事件。
        /// </summary>
        public static void NotifyContactsAdded(System.Collections.Generic.List<string> peerIDList)
        {
            if (GetMainWindow() != null)
            {
                if (GetMainWindow().GetNavigationPresenter() != null)
                {
                    GetMainWindow().GetNavigationPresenter().DwMY0k0RmoZ(peerIDList);
                }

                if (GetMainWindow().GetGuestPresenter() != null)
                {
                    GetMainWindow().GetGuestPresenter().uHmY0Jr4hmt(peerIDList);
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
                    GetMainWindow().GetSettingsHost().msNYy4BhUMJ(peerIDList, isAddingOrRemoving);
                }
            }
        }
        #endregion
    }
}
