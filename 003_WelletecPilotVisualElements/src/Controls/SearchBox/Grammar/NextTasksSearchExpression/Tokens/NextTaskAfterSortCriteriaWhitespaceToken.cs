/*
 * Whitespace after a next-task sort criterion. Only an ascending or a descending direction token
 * may follow it.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskAfterSortCriteriaWhitespaceToken : AfterSortCriteriaWhitespaceToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                // A new list is built on every read, so a caller that changes the result never
                // affects later reads.
                return new List<Type>
                {
                    typeof (NextTaskSortAscendingToken), 
                    typeof (NextTaskSortDescendingToken),
                };
            }
        }
    }
}
