/*
 * Ends a next-task type argument list. Only NextTaskWhitespaceToken may follow, the same as after
 * a closed state list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskTypeArgumentEndToken : TypeArgumentEndToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskWhitespaceToken), 
        };
    }
}
