namespace YQFRheXpu5DIC9CUZAl
{
    /// <summary>
    /// What one layout pass of a message gathers: the message's whole text, in item order.
    /// </summary>
    internal class ChatLayoutState
    {
        public string Text;
    }
}
