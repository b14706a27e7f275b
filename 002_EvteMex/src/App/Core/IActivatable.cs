namespace App.Core
{
    /// <summary>
    /// A piece of parsed message content (text or emotion) that is marked active or not.
    /// </summary>
    internal interface IActivatable
    {
        bool IsActive();
    }
}
