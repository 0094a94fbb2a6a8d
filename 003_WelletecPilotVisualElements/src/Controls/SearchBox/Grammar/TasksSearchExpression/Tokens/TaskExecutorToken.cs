/*
 * Keyword that opens an executor clause. The localized Alias and Hint are what the user sees, and
 * serialization uses the fixed alias from SearchTokenAliases. The keyword is followed only by
 * TaskExecutorWhitespaceToken, which must come before any executor argument.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskExecutorToken : KeywordToken
    {
        public override string Alias => LocalizationResources.TaskExecutorTokenAlias;

        public override string Hint => LocalizationResources.TaskExecutorTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.TaskExecutorTokenAlias;

        /// <summary>
        /// Chain for the clause: keyword, whitespace, argument, then comma and whitespace before
        /// each further argument, and finally TaskExecutorEndArgumentToken.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(TaskExecutorWhitespaceToken) };
    }
}
