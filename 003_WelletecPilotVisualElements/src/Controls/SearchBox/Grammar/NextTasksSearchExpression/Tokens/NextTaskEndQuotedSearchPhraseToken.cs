/*
 * Closing quote of a next-task quoted phrase. NextTaskWhitespaceToken is its only listed follower,
 * held in a list created once for each token instance.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskEndQuotedSearchPhraseToken : EndQuotedSearchPhraseToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskWhitespaceToken),
        };
    }
}
