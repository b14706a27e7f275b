namespace Client2
{
    internal static partial class AppServices
    {
        private static TalkClient.ChatContext<EvteMex.CydebexUser, EvteMex.CydebexGroup, EvteMex.CydebexOrganization> chatContext = new TalkClient.ChatContext<EvteMex.CydebexUser, EvteMex.CydebexGroup, EvteMex.CydebexOrganization>();

        /// <summary>The client core of the logged-in user; the main window initializes it after login.</summary>
        public static TalkClient.ChatContext<EvteMex.CydebexUser, EvteMex.CydebexGroup, EvteMex.CydebexOrganization> GetChatContext()
        {
            return chatContext;
        }
    }
}
