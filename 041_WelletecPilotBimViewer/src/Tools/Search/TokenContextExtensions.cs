using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using RangeToken = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.RangeToken;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    /// <summary>
    /// What the viewer's search tokens leave in their context.
    /// </summary>
    internal static class TokenContextExtensions
    {
        /// <summary>
        /// The occur a MustNotToken left under "TermOccur"; Must when none was left or there is no
        /// context.
        /// </summary>
        public static TermOccur GetTermOccur(this ITokenContext context)
        {
            if (context == null)
                return TermOccur.Must;

            return (context[WhitespaceToken.TERM_OCCUR].Value as TermOccur?).GetValueOrDefault();
        }

        /// <summary>
        /// Whether the token stands in the upper end of a range (after the range token).
        /// </summary>
        public static bool GetIsTopSubgroup(this IToken token)
        {
            return token.Context[RangeToken.IsRangeTopKey].Value as bool? == true;
        }

        extension(DateAttributeNameToken token)
        {
            /// <summary>
            /// The attribute the date name token stands for, as it leaves it to its value tokens.
            /// </summary>
            public string Data => token.Context["AttributeNameTokenBase"].Value as string;
        }
    }
}
