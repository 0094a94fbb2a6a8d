/*
 * Whitespace inside a task kind clause. It may repeat, and it then leads to a
 * TaskKindArgumentToken.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskKindWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(TaskKindArgumentToken),
            typeof(TaskKindWhitespaceToken)
        };
    }
}
