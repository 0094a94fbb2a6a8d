/*
 * Defines the argument tokens that may follow TaskAuditorWhitespaceToken. A shared base formats
 * the error text, disallows custom values and allows either an end token or a comma next. The two
 * empty subclasses give the grammar two distinct types to list as successors.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskAuditorArgumentTokenBase : ArgumentToken
    {
        /// <summary>
        /// Value is inserted into the localized format string, so the message names the rejected
        /// text.
        /// </summary>
        public override string InvalidValueMessage => string.Format(LocalizationResources.TaskAuditorArgumentTokenError, Value);

        public override bool AllowCustomValues => false;

        /// <summary>
        /// The getter builds a new list on every read. A comma leads back to
        /// TaskAuditorWhitespaceToken, which accepts another argument, so several auditors parse as
        /// argument, comma, whitespace, argument, and then end.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>()
        {
            typeof(TaskAuditorEndArgumentToken),
            typeof(TaskAuditorCommaToken)
        };
    }
    public class TaskAuditorMeArgumentToken : TaskAuditorArgumentTokenBase
    {
    }
    public class TaskAuditorArgumentToken : TaskAuditorArgumentTokenBase
    {
    }
}
