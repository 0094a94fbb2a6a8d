/*
 * Closes an auditor argument list. Its only listed successor is TaskWhitespaceToken, the same
 * token that the other Task end tokens in this grammar lead to, so parsing leaves the auditor
 * clause here.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskAuditorEndArgumentToken : EndToken
    {
        public override string Hint => LocalizationResources.TaskAuditorArgumentEndTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskWhitespaceToken) };
    }
}
