/*
 * Keyword that opens an initiator clause. The localized Alias and Hint are used for display, and
 * serialization uses the fixed alias from SearchTokenAliases. The keyword must be followed by
 * TaskInitiatorWhitespaceToken before an initiator argument can appear.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskInitiatorToken : KeywordToken
    {
        public override string Alias => LocalizationResources.TaskInitiatorTokenAlias;

        public override string Hint => LocalizationResources.TaskInitiatorTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.TaskInitiatorTokenAlias;

        /// <summary>
        /// Changing this list changes where the initiator clause can start. It is the only entry
        /// point into the chain of initiator whitespace, argument, comma and end tokens.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(TaskInitiatorWhitespaceToken) };
    }
}
