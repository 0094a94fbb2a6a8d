/*
 * Defines the argument tokens that follow TaskExecutorWhitespaceToken. The shared base disallows
 * custom values, reports a rejected value through a localized message that contains it, and allows
 * either an end token or a comma next.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskExecutorArgumentTokenBase : ArgumentToken
    {
        public override string InvalidValueMessage => string.Format(LocalizationResources.TaskExecutorArgumentTokenError, Value);

        public override bool AllowCustomValues => false;

        /// <summary>
        /// A comma leads back through TaskExecutorWhitespaceToken to another argument, so a list of
        /// several executors is built from repeated argument, comma and whitespace steps.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(TaskExecutorEndArgumentToken), typeof(TaskExecutorCommaToken) };
    }
    /// <summary>
    /// This subclass and the next one are empty. Their only role is to be separate types in the
    /// successor lists.
    /// </summary>
    public class TaskExecutorMeArgumentToken : TaskExecutorArgumentTokenBase
    {
    }
    public class TaskExecutorArgumentToken : TaskExecutorArgumentTokenBase
    {
    }
}
