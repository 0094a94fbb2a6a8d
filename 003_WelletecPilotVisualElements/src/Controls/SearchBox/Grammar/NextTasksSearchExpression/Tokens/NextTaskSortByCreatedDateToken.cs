/*
 * Sort-by-created-date criterion in the next-task grammar. Like an attribute name, it needs
 * NextTaskAfterSortCriteriaWhitespaceToken next, where ascending or descending is chosen. The list
 * is rebuilt on every get.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortByCreatedDateToken : SortByCreatedDateToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                return new List<Type>
                {
                   typeof(NextTaskAfterSortCriteriaWhitespaceToken),
                };
            }
        }
    }
}
