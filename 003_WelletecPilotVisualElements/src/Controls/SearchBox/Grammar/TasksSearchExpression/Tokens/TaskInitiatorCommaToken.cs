/*
 * Comma between initiator arguments. Its only listed successor is TaskInitiatorWhitespaceToken,
 * which then accepts the next initiator argument.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskInitiatorCommaToken : CommaToken
    {
        public override string Hint => LocalizationResources.TaskInitiatorCommaTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskInitiatorWhitespaceToken) };
    }
}
