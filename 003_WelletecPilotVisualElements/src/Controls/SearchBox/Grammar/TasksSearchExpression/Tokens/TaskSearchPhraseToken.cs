/*
 * Unquoted task search phrase. Its only listed successor is TaskWhitespaceToken, which returns
 * parsing to the general task level.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskSearchPhraseToken : SearchPhraseToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskWhitespaceToken) };
    }
}
