// Stand-in for torneTec.Visualization.Searching (the instrument library's navigator search): matching a text against
// a search phrase.
using System.Text.RegularExpressions;

namespace torneTec.Visualization.Searching
{
    /// <summary>
    /// Matches texts against search phrases.
    /// </summary>
    public static class SearchHelper
    {
        /// <summary>
        /// Gets whether a text matches a phrase: with <paramref name="regularExpression"/> the phrase is a regular
        /// expression found in the text; otherwise a phrase with <c>*</c> or <c>?</c> is a wildcard pattern for the
        /// whole text, and any other phrase must be contained in the text. An empty phrase matches every text.
        /// </summary>
        public static bool Search(string text, string searchPhrase, bool regularExpression, bool ignoreCase)
        {
            text ??= string.Empty;
            if (string.IsNullOrEmpty(searchPhrase))
            {
                return true;
            }

            RegexOptions options = ignoreCase ? RegexOptions.IgnoreCase | RegexOptions.CultureInvariant : RegexOptions.None;
            if (regularExpression)
            {
                try
                {
                    return Regex.IsMatch(text, searchPhrase, options);
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            if (searchPhrase.IndexOfAny(['*', '?']) >= 0)
            {
                string pattern = "^" + Regex.Escape(searchPhrase).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                return Regex.IsMatch(text, pattern, options | RegexOptions.Singleline);
            }

            return text.IndexOf(searchPhrase, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
        }
    }
}
