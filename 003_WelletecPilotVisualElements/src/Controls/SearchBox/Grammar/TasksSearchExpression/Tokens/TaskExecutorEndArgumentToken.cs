/*
 * Closes an executor argument list. Its only listed successor is TaskWhitespaceToken, which moves
 * parsing out of the executor clause and back to the general task level.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskExecutorEndArgumentToken : EndToken
    {
        public override string Hint => LocalizationResources.TaskExecutorArgumentEndTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskWhitespaceToken) };
    }
}
