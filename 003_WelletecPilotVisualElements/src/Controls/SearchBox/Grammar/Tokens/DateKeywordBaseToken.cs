/*
 * Shared grammar for date keywords such as created, changed, deleted and snapshot created. Each
 * one is followed by DateWhitespaceToken and prepares the date context that the later date tokens
 * read.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public abstract class DateKeywordBaseToken : KeywordToken
    {
        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type> { typeof(DateWhitespaceToken) };

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);

            // Stores this keyword as the group parent, tagged with DateArgumentEndToken, and
            // permits a range from the first value on.
            context[TokenBase.GroupParentKey] = new ContextItem(this, typeof(DateArgumentEndToken));
            context[RangeToken.AllowRangeKey] = new ContextItem(true, typeof(DateRangeToken));
        }
    }
}
