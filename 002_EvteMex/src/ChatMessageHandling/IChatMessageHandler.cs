using TalkBase;

namespace ChatMessageHandling
{
    /// <summary>
    /// A view that is handed the chat messages it shows.
    /// </summary>
    internal interface IChatMessageHandler
    {
        void HandleChatMessage(ChatMessageRecord data);
    }
}
