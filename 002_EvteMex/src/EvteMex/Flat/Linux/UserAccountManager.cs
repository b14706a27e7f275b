namespace EvteMex.Flat.Linux
{
    /// <summary>
    /// The logged-in account's interface choices: whether texts are shown in simplified Chinese.
    /// </summary>
    internal class UserAccountManager
    {
        public static readonly UserAccountManager Instance = new UserAccountManager();

        public bool Schinese { get; set; } = true;
    }
}
