/*
 * Sort keyword of the next-task grammar. Its only follower, NextTaskSortByWhitespaceToken, offers
 * created date or an attribute as the first sort criterion, and each read returns a fresh list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    public class NextTaskSortByToken : SortByToken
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
