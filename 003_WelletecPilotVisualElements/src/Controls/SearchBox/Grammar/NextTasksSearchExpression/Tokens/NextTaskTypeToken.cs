/*
 * Type keyword of the next-task grammar. Only NextTaskTypeWhitespaceToken follows, the same
 * whitespace token used after each type comma.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskTypeToken : TypeToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskTypeWhitespaceToken),
        };
    }
}
