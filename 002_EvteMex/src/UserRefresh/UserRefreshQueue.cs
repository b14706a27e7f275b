using System.Collections.Generic;

namespace UserRefresh
{
    /// <summary>
    /// Announces users again after something they show has changed, such as the name of their
    /// organisation unit, so every contact view redraws them through the user-info event.
    /// </summary>
    internal static class UserRefreshQueue
    {
        public static void RefreshUsers(List<string> userIDs)
        {
            foreach (string userID in userIDs)
            {
                Client2.AppServices.GetChatContext().GetTalkDirectory().RefreshUser(userID);
            }
        }
    }
}
