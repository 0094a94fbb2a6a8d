/*
 * Defines the argument tokens that follow TaskInitiatorWhitespaceToken. The shared base formats a
 * localized error containing the rejected Value, disallows custom values, and allows either
 * TaskInitiatorEndArgumentToken or TaskInitiatorCommaToken next.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskInitiatorArgumentTokenBase : ArgumentToken
    {
        public override string InvalidValueMessage => string.Format(LocalizationResources.TaskInitiatorArgumentTokenError, Value);

        public override bool AllowCustomValues => false;

        /// <summary>
        /// The comma branch loops back through TaskInitiatorWhitespaceToken to another argument.
        /// Only the end token leaves the clause.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>()
        {
            typeof(TaskInitiatorEndArgumentToken),
            typeof(TaskInitiatorCommaToken)
        };
    }
    /// <summary>
    /// Empty subclass that exists only as a separate type listed by TaskInitiatorWhitespaceToken.
    /// </summary>
    public class TaskInitiatorMeArgumentToken : TaskInitiatorArgumentTokenBase
    {
    }
    public class TaskInitiatorArgumentToken : TaskInitiatorArgumentTokenBase
    {
    }
}
