/*
 * Whitespace that opens a date value, after a date keyword or a date comma. It permits a year, a
 * date text, or a < or > operator next.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class DateWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type>
            {
                typeof(YearToken),
                typeof(DateTextArgumentToken),
                typeof(DateAttributeGreaterToken),
                typeof(DateAttributeLessToken)
            };

        protected override void UpdateTokenContext(TokenContext context)
        {
            // Each call stores a new Guid, so comma-separated values get distinct range groups.
            // The entry is written before base.UpdateTokenContext runs, so it already exists while
            // the base method runs.
            context[RangeToken.RangeGroupKey] =
                new ContextItem(Guid.NewGuid(), typeof(DateCommaToken), typeof(DateArgumentEndToken));
            base.UpdateTokenContext(context);
        }
    }
}
