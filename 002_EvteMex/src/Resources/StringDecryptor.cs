namespace Resources
{
    /// <summary>
    /// The table of strings the program hides from a reader. The table itself is not in the
    /// sources, so each string is a token made from its number: two reads of the same number
    /// still meet (the same string object, as a table hands out, so that a comparison of
    /// references meets too), but no text is recovered.
    /// </summary>
    internal static class StringDecryptor
    {
        public static string GetStringAt(int index)
        {
            return string.Intern("S" + index);
        }
    }
}
