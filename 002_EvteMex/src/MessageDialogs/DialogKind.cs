namespace MessageDialogs
{
    /// <summary>
    /// The buttons a <see cref="MessageDialog"/> shows.
    /// </summary>
    internal enum DialogKind
    {
        Ok,

        Info,

        okCancel,

        yesNo,

        YesNoCancel,

        abortRetryIgnore,

        retryCancel
    }
}
