using System.Text.RegularExpressions;

namespace Welletec.Pilot.Theme.Controls.SearchBox.Regexp
{
    /// <summary>
    /// Patterns the search grammar applies to typed text.
    /// </summary>
    public static class SearchRegexps
    {
        /// <summary>
        /// Characters of the full-text query syntax that a typed word must not carry as syntax;
        /// * and ? stay, so the user can still type wildcards.
        /// </summary>
        public static readonly Regex QuerySpecialCharacters = new Regex(@"[\\+\-!():^\[\]""{}~|&/]", RegexOptions.Compiled);
    }
}
