using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    /// <summary>
    /// A word searched for. It may not start with the keyword mark, so a mistyped keyword is
    /// reported rather than searched for.
    /// </summary>
    public class SearchPhraseToken : ArgumentToken
    {
        private const string KeywordMark = "→";

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };

        public override string InvalidValueMessage => Resources.SearchPhraseCantStartWithSpecialSymbols;

        protected override bool ValidateAttributeValue(IPresetItem argumentValue)
        {
            return base.ValidateAttributeValue(argumentValue)
                   && !string.IsNullOrEmpty(argumentValue?.DisplayValue)
                   && !argumentValue.DisplayValue.StartsWith(KeywordMark, StringComparison.Ordinal);
        }
    }

    public class StartQuotedSearchPhraseToken : KeywordToken
    {
        /// <summary>
        /// An opened quote must be closed.
        /// </summary>
        public override bool IsTerminal => false;

        public override string Alias => SearchTokenAliases.DoubleQuotesAlias;

        public override string SerializationAlias => Alias;

        public override string Hint => Resources.StartSearchPhraseTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(QuotedSearchPhraseToken) };
    }

    /// <summary>
    /// The phrase between the quotes, searched for as a whole; it runs to the closing quote.
    /// </summary>
    public class QuotedSearchPhraseToken : ArgumentToken
    {
        public override bool IsTerminal => false;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(EndQuotedSearchPhraseToken) };
    }

    public class EndQuotedSearchPhraseToken : KeywordToken
    {
        public override string Alias => SearchTokenAliases.DoubleQuotesAlias;

        public override string SerializationAlias => Alias;

        public override string Hint => Resources.EndSearchPhraseTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }
}
