/*
 * Non-terminal space that opens each date value, offering a year, a free date text, or a > or <
 * operator, and starting a new range group.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    /// <summary>
    /// Token for date attribute value.
    /// </summary>
    internal class DateWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(YearToken),
            typeof(DateTextArgumentToken),
            typeof(DateAttributeGreaterToken),
            typeof(DateAttributeLessToken),
        };

        protected override void UpdateTokenContext(TokenContext context)
        {
            // Each call stores a new Guid as the group id, tagged with DateCommaToken and
            // DateArgumentEndToken, before the base update runs.
            context[RangeToken.RangeGroupKey] = new ContextItem(Guid.NewGuid(), typeof(DateCommaToken), typeof(DateArgumentEndToken));
            base.UpdateTokenContext(context);
        }
    }
}
