/*
 * Comma inside an auditor argument list. Its only listed successor is TaskAuditorWhitespaceToken,
 * which accepts a further auditor argument, so the comma separates values and does not close the
 * list.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskAuditorCommaToken : CommaToken
    {
        public override string Hint => LocalizationResources.TaskAuditorCommaTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskAuditorWhitespaceToken) };
    }
}
