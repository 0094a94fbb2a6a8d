/*
 * Whitespace within a next-task state clause, reached after the state keyword or a state comma. It
 * allows only NextTaskStateArgumentToken next, so whitespace here is followed by an argument.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskStateWhitespaceToken : DocumentStateWhitespaceToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                return new List<Type>
                {
                    typeof(NextTaskStateArgumentToken),
                };
            }
        }
    }
}
