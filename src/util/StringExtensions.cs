namespace com.sap.nw.nwbc.util
{
    /// <summary>
    /// String helpers used across the library.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True for a string that is neither null nor empty.
        /// </summary>
        public static bool IsSet(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}
