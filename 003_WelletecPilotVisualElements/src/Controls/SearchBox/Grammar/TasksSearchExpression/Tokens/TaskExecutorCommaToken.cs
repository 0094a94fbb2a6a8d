/*
 * Comma between executor arguments. Its only listed successor is TaskExecutorWhitespaceToken,
 * which then accepts the next executor argument.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskExecutorCommaToken : CommaToken
    {
        public override string Hint => LocalizationResources.TaskExecutorCommaTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskExecutorWhitespaceToken) };
    }
}
