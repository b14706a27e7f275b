namespace Vq0m7alQmeWkmPlUtpi
{
    /// <summary>
    /// The library's table of hidden strings. The texts are not part of this source, so each
    /// number gives back only a token made from it; SQL built from these strings does not run.
    /// </summary>
    internal static class ResourceDecoder
    {
        internal static string LoadResourceString(int index)
        {
            return "S" + index;
        }
    }
}
