/*
 * Whitespace inside a task state clause. It may repeat, and it then leads to a
 * TaskStateArgumentToken.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskStateWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(TaskStateArgumentToken),
            typeof(TaskStateWhitespaceToken)
        };
    }
}
