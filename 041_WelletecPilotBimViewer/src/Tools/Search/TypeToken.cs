/*
 * Keyword that starts a type filter. Its display alias and hint come from resources, while
 * serialization always uses the SearchTokenAliases alias. The grammar chain runs from this token
 * to TypeWhitespaceToken and then to TypeArgumentToken.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    abstract class TypeToken : KeywordToken
    {
        public override string Alias => Resources.TypeTokenAlias;
        public override string Hint => Resources.TypeTokenAliasHint;
        public override string SerializationAlias => SearchTokenAliases.TypeTokenAlias;

        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (TypeWhitespaceToken)
        };
    }
}
