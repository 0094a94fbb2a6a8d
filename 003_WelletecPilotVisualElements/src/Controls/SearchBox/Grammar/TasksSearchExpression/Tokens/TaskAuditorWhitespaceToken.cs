/*
 * Whitespace inside an auditor clause. It may be followed by itself, so several spaces are allowed
 * in a row, or by the "me" argument or an ordinary auditor argument.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;
namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskAuditorWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(TaskAuditorWhitespaceToken),
            typeof(TaskAuditorMeArgumentToken),
            typeof(TaskAuditorArgumentToken)
        };
    }
}
