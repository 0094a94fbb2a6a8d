/*
 * Whitespace inside an executor clause. It may repeat, so several spaces are allowed, and then
 * must lead to either the "me" argument or an ordinary executor argument.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskExecutorWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(TaskExecutorWhitespaceToken),
            typeof(TaskExecutorMeArgumentToken),
            typeof(TaskExecutorArgumentToken)
        };
    }
}
