/*
 * Comma between next-task type arguments. Its only follower is NextTaskTypeWhitespaceToken, which
 * leads back to another NextTaskTypeArgumentToken.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{    public class NextTaskTypeComma : TypeComma
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskTypeWhitespaceToken), 
        };
    }
}
