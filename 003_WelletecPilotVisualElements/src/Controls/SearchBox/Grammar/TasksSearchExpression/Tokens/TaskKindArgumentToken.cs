/*
 * Single argument of a task kind clause. Custom values are disallowed, and an invalid value
 * produces a localized message that contains it. Either a comma, for another kind, or the end
 * token may follow.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskKindArgumentToken : ArgumentToken
    {
        public override bool AllowCustomValues => false;

        public override string InvalidValueMessage => string.Format(LocalizationResources.TaskKindArgumentTokenError, Value);

        /// <summary>
        /// Set to true here and in TaskStateArgumentToken, but not overridden in the person
        /// argument bases.
        /// </summary>
        public override bool SuggestIgnoringText => true;

        protected override List<Type> ValidNextTypes => new List<Type>()
        {
            typeof(TaskKindCommaToken),
            typeof(TaskKindEndArgumentToken)
        };
    }
}
