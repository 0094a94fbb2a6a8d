/*
 * Comma between next-task state arguments. Only NextTaskStateWhitespaceToken may follow, and that
 * token leads back to NextTaskStateArgumentToken.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskStateComma : DocumentStateComma
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskStateWhitespaceToken), 
        };
    }
}
