/*
 * Date attribute name in a next-task sort clause. Its sole follower,
 * NextTaskAfterSortCriteriaWhitespaceToken, leads to choosing ascending or descending order.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortDateAttributeNameToken : SortDateAttributeNameToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskAfterSortCriteriaWhitespaceToken), 
        };
    }
}
