namespace ContactDisplay
{
    /// <summary>
    /// Marks the window that shows the contact lists (the main window).
    /// </summary>
    internal interface IContactDisplayProvider
    {
    }
}
