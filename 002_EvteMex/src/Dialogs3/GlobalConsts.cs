namespace Dialogs3
{
    /// <summary>
    /// Values shared by several windows.
    /// </summary>
    internal static class GlobalConsts
    {
        /// <summary>
        /// The picture file extensions the open-file dialogs offer.
        /// </summary>
        public static string[] ImageExtensions = new string[] { "jpg", "jpeg", "png", "bmp", "gif" };
    }
}
