/*
 * State keyword of the next-task grammar, reusing DocumentStateToken. Only
 * NextTaskStateWhitespaceToken follows, and it opens the argument list of states. The list is
 * rebuilt on each get.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskStateToken : DocumentStateToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                return new List<Type>
                {
                    typeof(NextTaskStateWhitespaceToken),
                };
            }
        }
    }
}
