namespace ClientContext
{
    /// <summary>
    /// The client context that the chat core builds after login.
    /// </summary>
    internal interface IClientContext
    {
    }
}
