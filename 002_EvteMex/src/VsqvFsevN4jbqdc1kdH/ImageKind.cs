namespace VsqvFsevN4jbqdc1kdH
{
    /// <summary>
    /// The kind of a file, found from its extension, which picks the icon it is shown with.
    /// </summary>
    internal enum ImageKind
    {
        Unknown,

        Invalid,

        Text,

        Word,

        Excel,

        PowerPoint,

        Pdf,

        Archive,

        Image,

        Video,

        Audio,

        Executable
    }
}
