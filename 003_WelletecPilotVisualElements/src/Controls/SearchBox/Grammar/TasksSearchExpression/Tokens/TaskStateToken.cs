/*
 * Keyword that opens a task state clause. Alias and Hint are localized for display, and
 * SerializationAlias is the fixed constant from SearchTokenAliases. The keyword leads only to
 * TaskStateWhitespaceToken.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskStateToken : KeywordToken
    {
        /// <summary>
        /// Overridden to false, as in TaskKindToken. The executor and initiator keywords leave it
        /// as inherited.
        /// </summary>
        public override bool IsTerminal => false;

        public override string Alias => LocalizationResources.TaskStateTokenAlias;

        public override string Hint => LocalizationResources.TaskStateAliasHint;

        public override string SerializationAlias => SearchTokenAliases.TaskStateTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(TaskStateWhitespaceToken) };
    }
}
