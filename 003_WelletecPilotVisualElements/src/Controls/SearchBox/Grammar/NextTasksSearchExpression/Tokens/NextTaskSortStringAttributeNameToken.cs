/*
 * String attribute name for next-task sorting. Its follower list is built once for each instance
 * and holds only NextTaskAfterSortCriteriaWhitespaceToken.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortStringAttributeNameToken : SortStringAttributeNameToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskAfterSortCriteriaWhitespaceToken), 
        };
    }
}
