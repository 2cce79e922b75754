// Stand-in for torneTec.Common.Types.Utilities (the XDesk frame's common types): string helpers.
namespace torneTec.Common.Types.Utilities
{
    /// <summary>
    /// Helpers for strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the string cut to at most the given number of characters.
        /// </summary>
        public static string Limit(this string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
            {
                return value;
            }

            return value.Substring(0, Math.Max(0, maxLength));
        }
    }
}
