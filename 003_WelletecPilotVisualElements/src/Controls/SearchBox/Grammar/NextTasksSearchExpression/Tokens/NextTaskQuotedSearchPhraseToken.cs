/*
 * Body of a next-task quoted phrase. Only NextTaskEndQuotedSearchPhraseToken may follow, so the
 * phrase cannot be followed by any other token.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskQuotedSearchPhraseToken : QuotedSearchPhraseToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskEndQuotedSearchPhraseToken),
        };
    }
}
