namespace ChatLayout
{
    /// <summary>
    /// Which part of a chat panel a content view shows.
    /// </summary>
    internal enum ContentPosition
    {
        Chat,

        Preview,

        All
    }
}
