/*
 * Defines the closing double-quote keyword of a quoted search phrase. It uses the same alias for
 * display and for serialization, shows a resource hint, and allows only a whitespace token after
 * it.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    abstract class EndQuotedSearchPhraseToken : KeywordToken
    {
        public override string Alias => SearchTokenAliases.DoubleQuotesAlias;
        public override string SerializationAlias => Alias;
        public override string Hint => Properties.Resources.EndSearchPhraseTokenHint;

        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(WhitespaceToken)
        };
    }
}
