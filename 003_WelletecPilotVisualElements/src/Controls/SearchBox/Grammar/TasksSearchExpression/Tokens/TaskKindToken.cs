/*
 * Keyword that opens a task kind clause. Alias and Hint are localized, while SerializationAlias is
 * the fixed constant from SearchTokenAliases. The keyword leads only to TaskKindWhitespaceToken.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskKindToken : KeywordToken
    {
        /// <summary>
        /// IsTerminal is overridden to false here and in TaskStateToken. TaskExecutorToken and
        /// TaskInitiatorToken do not override it.
        /// </summary>
        public override bool IsTerminal => false;

        public override string Alias => LocalizationResources.TaskKindTokenAlias;

        public override string Hint => LocalizationResources.TaskKindAliasHint;

        public override string SerializationAlias => SearchTokenAliases.TaskKindTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(TaskKindWhitespaceToken) };
    }
}
