using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens
{
    /// <summary>
    /// "→contextcurrentFolder" - where to search: in the current folder or in the entire database.
    /// The value follows the keyword directly.
    /// </summary>
    public class SearchContextToken : KeywordToken
    {
        public override string Alias => Resources.SearchContextTokenAlias;

        public override string Hint => Resources.SearchContextTokenHint;

        public override string SerializationAlias => SearchTokenAliases.ContextSearchAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SearchContextArgumentToken) };
    }

    /// <summary>
    /// The place picked from those the context offers.
    /// </summary>
    public class SearchContextArgumentToken : ArgumentToken
    {
        public override bool AllowCustomValues => false;

        /// <summary>
        /// The search stays in the current folder.
        /// </summary>
        public bool IsContextSearch => Id == SearchContextItemAliases.CurrentFolder;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }
}
