/*
 * Argument in a next-task state list. NextTaskStateComma continues the list with whitespace and
 * another argument, while NextTaskStateEndToken closes it. A new list is built on each get.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskStateArgumentToken : DocumentStateArgumentToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                return new List<Type>
                {
                    typeof(NextTaskStateComma),
                    typeof(NextTaskStateEndToken),
                };
            }
        }
    }
}
