/*
 * Whitespace within a next-task type clause, after the keyword or after a comma. Only
 * NextTaskTypeArgumentToken may follow, so an argument comes next.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskTypeWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskTypeArgumentToken),
        };
    }
}
