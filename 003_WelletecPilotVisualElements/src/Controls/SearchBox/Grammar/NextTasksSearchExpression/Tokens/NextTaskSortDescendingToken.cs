/*
 * Descending direction in a next-task sort clause, mirroring the ascending token. A sort comma
 * adds another criterion and NextTaskSortByEndToken closes the clause. Each get builds a new list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortDescendingToken : SortDescendingToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                return new List<Type>
                {
                    typeof(NextTaskSortByEndToken), 
                    typeof(NextTaskSortByCommaToken),
                };
            }
        }
    }
}
