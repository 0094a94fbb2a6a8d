/*
 * Boolean attribute name in a next-task sort clause. Like the other attribute-name tokens, it is
 * followed only by NextTaskAfterSortCriteriaWhitespaceToken, where a direction is chosen.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortBooleanAttributeNameToken : SortBooleanAttributeNameToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskAfterSortCriteriaWhitespaceToken), 
        };
    }
}
