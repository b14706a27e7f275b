namespace Foundation
{
    /// <summary>
    /// The registry that keeps the client's open windows, as the main window holds it.
    /// </summary>
    internal interface IWindowManager
    {
    }
}
