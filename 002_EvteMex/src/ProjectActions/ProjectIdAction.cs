namespace ProjectActions
{
    /// <summary>
    /// A file transfer row asks to cancel the transfer with this project id.
    /// </summary>
    internal delegate void ProjectIdAction(string projectID);
}
