/*
 * Comma between next-task sort criteria. It lists only NextTaskSortByWhitespaceToken, so after a
 * comma the grammar offers the same choices as after the sort keyword.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortByCommaToken : SortByCommaToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                return new List<Type>
                {
                    typeof(NextTaskSortByWhitespaceToken),
                };
            }
        }
    }
}
