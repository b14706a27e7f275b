namespace ChatContent
{
    /// <summary>
    /// One piece of a parsed chat message (a character of text or an emotion picture), as the
    /// input box lays it out.
    /// </summary>
    internal abstract class ContentItem
    {
    }
}
