using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.Client.Controls.Search.Tokens
{
    /// <summary>
    /// "→searchmode files" - what the search looks in: the objects' attributes, the files' content
    /// or both. The search context offers it after whitespace; it is suggested only while the
    /// client is online (files are searched on the server).
    /// </summary>
    public class SearchModeToken : KeywordToken
    {
        private readonly bool _isOnline;

        public SearchModeToken(bool isOnline)
        {
            _isOnline = isOnline;
        }

        public override string Alias => Resources.SearchModeTokenAlias;

        public override string Hint => Resources.SearchModeTokenHint;

        public override string SerializationAlias => SearchTokenAliases.SearchModeAlias;

        public override bool IsSuggestible => _isOnline;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SearchModeWhitespaceToken) };
    }
}
