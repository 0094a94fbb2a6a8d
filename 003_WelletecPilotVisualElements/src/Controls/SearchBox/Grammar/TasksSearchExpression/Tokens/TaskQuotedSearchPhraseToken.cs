/*
 * Body of a quoted task search phrase. Its only listed successor is
 * TaskEndQuotedSearchPhraseToken, so the quoted text is followed by the closing quote.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskQuotedSearchPhraseToken : QuotedSearchPhraseToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskEndQuotedSearchPhraseToken) };
    }
}
