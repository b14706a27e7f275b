namespace CursorTypes
{
    /// <summary>
    /// The cursor a chat item asks its host to show; the host maps it onto the window's cursor.
    /// </summary>
    internal enum CursorKind
    {
        Arrow,

        Hand,

        Wait
    }
}
