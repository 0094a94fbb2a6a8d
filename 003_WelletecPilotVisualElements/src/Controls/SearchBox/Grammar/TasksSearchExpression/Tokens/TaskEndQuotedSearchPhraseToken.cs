/*
 * Closing quote of a quoted task search phrase. TaskWhitespaceToken is its only listed successor,
 * which returns parsing to the general task level.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskEndQuotedSearchPhraseToken : EndQuotedSearchPhraseToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskWhitespaceToken) };
    }
}
