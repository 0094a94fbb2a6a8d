using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Welletec.Pilot.SDK.Search.Tools
{
    /// <summary>
    /// Builds pieces of Lucene query text. The search side parses with AND as the default
    /// operator, so alternatives are always joined with an explicit OR.
    /// </summary>
    public static class LuceneHelper
    {
        /// <summary>
        /// Joins the terms into one group matching any of them, e.g. "(a:1 OR a:2)". Gives an
        /// empty string when there are no terms.
        /// </summary>
        public static string JoinOr(IEnumerable<string> terms)
        {
            return Join(terms, " OR ");
        }

        /// <summary>
        /// Joins the terms into one group matching all of them, e.g. "(a:x AND a:y)". Gives an
        /// empty string when there are no terms.
        /// </summary>
        public static string JoinAnd(IEnumerable<string> terms)
        {
            return Join(terms, " AND ");
        }

        /// <summary>
        /// Escapes a field name for the query syntax. Names may hold spaces and dashes, e.g.
        /// "Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7", which the parser would otherwise split.
        /// </summary>
        public static string EscapeFieldName(string fieldName)
        {
            var result = new StringBuilder(fieldName.Length);
            foreach (var c in fieldName)
            {
                if (char.IsWhiteSpace(c) || IsSpecial(c))
                    result.Append('\\');
                result.Append(c);
            }

            return result.ToString();
        }

        private static string Join(IEnumerable<string> terms, string separator)
        {
            var list = terms.ToList();
            if (list.Count == 0)
                return string.Empty;

            return "(" + string.Join(separator, list) + ")";
        }

        private static bool IsSpecial(char c)
        {
            switch (c)
            {
                case '\\': case '+': case '-': case '!': case '(': case ')': case ':': case '^':
                case '[': case ']': case '"': case '{': case '}': case '~': case '*': case '?':
                case '|': case '&': case '/':
                    return true;
                default:
                    return false;
            }
        }
    }
}
