namespace FLbEbXdroR
{
    /// <summary>
    /// The keys of the hidden texts that views look up through <see cref="Core.L"/>; each key
    /// is the token its field is named by.
    /// </summary>
    internal static class SystemString
    {
        public const string aS = "aS";
        public const string Hja = "Hja";
        public const string Dfi = "Dfi";
        public const string CCQ = "CCQ";
        public const string bU = "bU";
        public const string Cancle = "Cancle";
        public const string Eiz = "Eiz";
        public const string Fcy = "Fcy";
        public const string crQ = "crQ";
        public const string fhvbfd = "fhvbfd";
        public const string AvaAdd = "AvaAdd";
        public const string Tips = "Tips";
    }
}
