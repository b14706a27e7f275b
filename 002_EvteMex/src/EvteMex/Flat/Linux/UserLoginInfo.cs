namespace EvteMex.Flat.Linux
{
    /// <summary>
    /// The logged-in user's display choices: the name of the style sheet the chat windows load.
    /// </summary>
    internal class UserLoginInfo
    {
        public static readonly UserLoginInfo Instance = new UserLoginInfo();

        public string StyleName { get; set; } = "Default";
    }
}
