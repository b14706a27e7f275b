namespace ProjectItemActions
{
    /// <summary>
    /// A file transfer row asks for the action on its transfer (accept, open ...).
    /// </summary>
    internal delegate void ProjectItemAction(FileTransferUi.TransferItemControl item, string projectID, bool isSend);
}
