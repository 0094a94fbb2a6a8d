/*
 * Ends a next-task sort clause. Only NextTaskWhitespaceToken follows, the same follower used after
 * a closing quote, the end of a state list or the end of a type list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortByEndToken : SortByEndToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                return new List<Type>
                {
                    typeof(NextTaskWhitespaceToken),
                };
            }
        }
    }
}
