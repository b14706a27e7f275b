namespace Dialogs
{
    /// <summary>
    /// The measures the boxed dialogs share: their title bar and content fill the window's width.
    /// </summary>
    internal static class BoxUserControl
    {
        public static readonly CPF.FloatField WIDTH = "100%";
    }
}
