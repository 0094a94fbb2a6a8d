/*
 * Keyword token that starts the author condition; the grammar moves from it only to
 * AuthorWhitespaceToken, toward the author arguments. The shown alias comes from Resources and the
 * stored one from SearchTokenAliases.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    /// <summary>
    /// "→author A, B;" - objects created by these people.
    /// </summary>
    public class AuthorToken : KeywordToken
    {
        public override string Alias => Resources.AuthorTokenAlias;

        public override string Hint => Resources.AuthorTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.AuthorTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(AuthorWhitespaceToken) };
    }
}
