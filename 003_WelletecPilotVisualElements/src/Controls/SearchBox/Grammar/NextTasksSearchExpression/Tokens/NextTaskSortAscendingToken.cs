/*
 * Ascending direction in a next-task sort clause. After it, either NextTaskSortByCommaToken leads
 * to another criterion or NextTaskSortByEndToken closes the clause.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortAscendingToken : SortAscendingToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                // The list is built fresh on each get. The descending token lists the same two
                // followers.
                return new List<Type>
                {
                   typeof(NextTaskSortByEndToken), 
                   typeof(NextTaskSortByCommaToken), 
                };
            }
        }
    }
}
