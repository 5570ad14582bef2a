namespace Converters
{
    internal static class StringTable
    {
        /// <summary>
        /// The code hides these strings; no table is shipped, so nothing is read.
        /// </summary>
        internal static string ReadInternedString(int index)
        {
            return null;
        }
    }
}
