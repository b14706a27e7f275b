namespace ContactKind
{
    /// <summary>
    /// Which kind of chat a message row belongs to: with one user, or in a group (group rows show
    /// the sender's name and take the compact layout).
    /// </summary>
    internal enum ChatNoticeKind
    {
        User,
        GroupChat
    }
}
