/*
 * Opening double quote of a quoted phrase; it is non-terminal and its only follower is
 * QuotedSearchPhraseToken.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal abstract class StartQuotedSearchPhraseToken : KeywordToken
    {
        public override bool IsTerminal => false;
        public override string Alias => SearchTokenAliases.DoubleQuotesAlias;
        public override string SerializationAlias => Alias;

        /// <summary>
        /// Unlike the other hints, this is read from resources once when the token is created, not
        /// on every access.
        /// </summary>
        public override string Hint { get; } = Resources.StartSearchPhraseTokenHint;

        protected override List<Type> ValidNextTypes { get; } = new List<Type>
            {typeof(QuotedSearchPhraseToken),};
    }
}
