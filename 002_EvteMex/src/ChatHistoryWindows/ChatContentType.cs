namespace ChatHistoryWindows
{
    /// <summary>
    /// The values of ChatMessageRecord.ChatMessageType that the history window sorts by.
    /// </summary>
    internal enum ChatContentType
    {
        Text = 0,

        Image = 1,

        File = 2
    }
}
