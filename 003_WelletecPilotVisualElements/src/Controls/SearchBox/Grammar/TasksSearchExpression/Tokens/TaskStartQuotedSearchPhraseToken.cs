/*
 * Opening quote of a task search phrase. Its only listed successor is TaskQuotedSearchPhraseToken,
 * so the opening quote leads into quoted text.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskStartQuotedSearchPhraseToken : StartQuotedSearchPhraseToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskQuotedSearchPhraseToken) };
    }
}
