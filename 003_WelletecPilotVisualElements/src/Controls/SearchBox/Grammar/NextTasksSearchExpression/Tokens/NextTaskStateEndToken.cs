/*
 * Closes a next-task state list. NextTaskWhitespaceToken is its only listed follower, matching the
 * token allowed after a closed type list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskStateEndToken : DocumentStateEndToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskWhitespaceToken), 
        };
    }
}
