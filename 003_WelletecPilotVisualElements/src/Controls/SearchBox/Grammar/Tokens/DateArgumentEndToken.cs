/*
 * Ends a date argument. What may follow is read from the token context instead of being fixed, and
 * it allows date ranges again for whatever comes next.
 */
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class DateArgumentEndToken : EndToken
    {
        protected override List<System.Type> ValidNextTypes
        {
            get
            {
                // The type stored under the DateArgumentEndToken key becomes the only allowed
                // successor; if that value is null or not a Type, WhitespaceToken is used instead.
                var nextType = Context["DateArgumentEndToken"].Value as System.Type ?? typeof(WhitespaceToken);
                return new List<System.Type> { nextType };
            }
        }

        public override string Hint => Resources.DateArgumentEndTokenHint;

        protected override void UpdateTokenContext(Theme.Controls.SearchBox.Grammar.TokenContext context)
        {
            base.UpdateTokenContext(context);
            // Overwrites any false range flag left by a < or > operator, so a range is accepted
            // again after this end.
            context[RangeToken.AllowRangeKey] = new Theme.Controls.SearchBox.Grammar.ContextItem(true, typeof(DateRangeToken));
        }
    }
}
