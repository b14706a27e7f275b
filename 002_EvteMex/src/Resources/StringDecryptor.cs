namespace Resources
{
    /// <summary>
    /// The table of strings the program hides from a reader. The table itself is not in the
    /// sources, so each string is a token made from its number: two reads of the same number
    /// still meet, but no text is recovered.
    /// </summary>
    internal static class StringDecryptor
    {
        public static string GetStringAt(int index)
        {
            return "S" + index;
        }
    }
}
