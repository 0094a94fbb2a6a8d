/*
 * Whitespace before each next-task sort criterion, reached from the sort keyword or a sort comma.
 * Next comes either NextTaskSortByCreatedDateToken or NextTaskSortByAttributeToken, from a list
 * rebuilt on each get.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortByWhitespaceToken : SortByWhitespaceToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                return new List<Type>
                {
                    typeof(NextTaskSortByCreatedDateToken),
                    typeof(NextTaskSortByAttributeToken),
                };
            }
        }
    }
}
