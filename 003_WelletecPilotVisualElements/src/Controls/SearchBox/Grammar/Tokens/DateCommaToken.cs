/*
 * Comma between values of one date argument. It is followed by DateWhitespaceToken, which opens
 * the next value and starts a fresh range group.
 */
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class DateCommaToken : CommaToken
    {
        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type> { typeof(DateWhitespaceToken) };

        public override string Hint => Resources.DateTokenCommaHint;

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);

            // Allows a range again for the next value, replacing a false flag that a preceding <
            // or > operator may have stored.
            context[RangeToken.AllowRangeKey] = new ContextItem(true, typeof(DateRangeToken));
        }
    }
}
