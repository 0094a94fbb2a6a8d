/*
 * Keyword token that starts the changed-by condition; the grammar moves from it only to
 * ChangedByWhitespaceToken, toward the person arguments. The shown alias comes from Resources and
 * the stored one from SearchTokenAliases.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    /// <summary>
    /// "→changedby A, B;" - objects last changed by these people.
    /// </summary>
    public class ChangedByToken : KeywordToken
    {
        public override string Alias => Resources.ChangedByTokenAlias;

        public override string Hint => Resources.ChangedByTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.ChangedByTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(ChangedByWhitespaceToken) };
    }
}
