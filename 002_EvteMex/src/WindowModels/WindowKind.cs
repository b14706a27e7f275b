namespace WindowModels
{
    /// <summary>
    /// The state a window registry reports for its windows.
    /// </summary>
    internal enum WindowKind
    {
    }
}
