/*
 * Comma between task state arguments. Its only listed successor is TaskStateWhitespaceToken, which
 * leads to the next state argument.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskStateCommaToken : CommaToken
    {
        public override string Hint => LocalizationResources.TaskStateCommaTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskStateWhitespaceToken) };
    }
}
