/*
 * Marks sorting by an attribute in the next-task grammar. Only
 * NextTaskSortByAttributeNameWhitespaceToken follows, and it leads to the typed attribute-name
 * choices.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortByAttributeToken : SortByAttributeToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (NextTaskSortByAttributeNameWhitespaceToken),
        };
    }
}
