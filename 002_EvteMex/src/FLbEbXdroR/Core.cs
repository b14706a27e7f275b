namespace FLbEbXdroR
{
    /// <summary>
    /// The lookup that views pass their hidden texts, names, colours and sizes through. Nothing
    /// here decodes: each key comes back as its own token, so a name set through it and a name
    /// looked up through it still meet.
    /// </summary>
    internal static class Core
    {
        public static string L(object key)
        {
            return key?.ToString();
        }
    }
}
