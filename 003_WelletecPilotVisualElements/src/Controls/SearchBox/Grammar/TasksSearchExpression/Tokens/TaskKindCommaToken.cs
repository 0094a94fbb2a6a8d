/*
 * Comma between task kind arguments. Its only listed successor is TaskKindWhitespaceToken, which
 * leads to the next kind argument.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskKindCommaToken : CommaToken
    {
        public override string Hint => LocalizationResources.TaskKindCommaTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskKindWhitespaceToken) };
    }
}
