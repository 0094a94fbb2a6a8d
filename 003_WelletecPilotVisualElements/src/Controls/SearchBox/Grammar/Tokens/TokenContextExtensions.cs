using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public static class TokenContextExtensions
    {
        /// <summary>
        /// Whether the token's term must or must not match: what a "-" before it left under
        /// "TermOccur" (see MustNotToken), else Must. A missing context (no token) is Must too.
        /// </summary>
        public static TermOccur GetTermOccur(this ITokenContext context)
        {
            if (context == null)
                return TermOccur.Must;

            return (context[nameof(TermOccur)].Value as TermOccur?).GetValueOrDefault();
        }
    }
}
