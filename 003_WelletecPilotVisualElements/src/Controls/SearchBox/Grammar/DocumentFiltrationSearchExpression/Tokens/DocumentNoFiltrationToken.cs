/*
 * Keyword token that switches the document filter off. Its typed alias and hint come from
 * localized resources, while the serialized alias comes from SearchTokenAliases; only the filter's
 * whitespace may follow it.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.DocumentFiltrationSearchExpression.Tokens
{
    /// <summary>
    /// "nofiltration;" - the document filter lets every document through.
    /// </summary>
    public class DocumentNoFiltrationToken : KeywordToken
    {
        public override string Alias => Resources.NoFiltrationTokenAlias;

        public override string Hint => Resources.NoFiltrationTokenHint;

        public override string SerializationAlias => SearchTokenAliases.NoFiltrationTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(DocumentFiltrationWhitespaceToken) };
    }
}
