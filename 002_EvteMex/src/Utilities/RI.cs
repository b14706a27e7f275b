namespace Utilities
{
    /// <summary>
    /// The ids of the interface texts that dialogs look up through
    /// <see cref="LanguageResources.loadUIString"/>.
    /// </summary>
    internal static class RI
    {
        public const string ID9 = "ID9";
    }
}
