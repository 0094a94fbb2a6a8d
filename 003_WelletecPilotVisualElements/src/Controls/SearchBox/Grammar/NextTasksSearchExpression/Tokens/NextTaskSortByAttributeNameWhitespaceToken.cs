/*
 * Whitespace after the sort-by-attribute token in the next-task grammar. It opens the choice among
 * seven typed attribute-name tokens.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortByAttributeNameWhitespaceToken : SortByAttributeNameWhitespaceToken
    {
        /// <summary>
        /// Each of these seven name tokens lists NextTaskAfterSortCriteriaWhitespaceToken as its
        /// follower. Whichever name matches, the next step is choosing a direction.
        /// </summary>
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskSortStringAttributeNameToken), 
            typeof (NextTaskSortDateAttributeNameToken), 
            typeof (NextTaskSortIntegerNumberAttributeNameToken),
            typeof (NextTaskSortFloatNumberAttributeNameToken), 
            typeof (NextTaskSortOrgUnitAttributeNameToken), 
            typeof (NextTaskSortUserStateAttributeNameToken),
            typeof (NextTaskSortBooleanAttributeNameToken), 
         };
    }
}
