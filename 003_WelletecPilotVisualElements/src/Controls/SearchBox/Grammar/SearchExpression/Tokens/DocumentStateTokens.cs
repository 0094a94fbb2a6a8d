/*
 * Shared grammar of the user-state term: the keyword, whitespace and a state, then either a comma
 * that leads back through whitespace to another state or the end token. Other grammars derive
 * these tokens and redirect their next types; left unchanged, the end token returns to the general
 * WhitespaceToken.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens
{
    /// <summary>
    /// "→userstate: A, B;" - the user states to search among.
    /// </summary>
    public class DocumentStateToken : KeywordToken
    {
        public override string Alias => Resources.UserStateTokenAlias;

        public override string Hint => Resources.UserStateTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.UserStateTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(DocumentStateWhitespaceToken) };
    }

    public class DocumentStateWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(DocumentStateArgumentToken) };
    }

    /// <summary>
    /// A state is picked from the states the context offers.
    /// </summary>
    public class DocumentStateArgumentToken : ArgumentToken
    {
        /// <summary>
        /// With custom values off, a typed value that is not among the offered states is invalid,
        /// and InvalidValueMessage names the value typed.
        /// </summary>
        public override bool AllowCustomValues => false;

        public override string InvalidValueMessage => string.Format(Resources.StateArgumentTokenError, Value);

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(DocumentStateComma), typeof(DocumentStateEndToken) };
    }

    public class DocumentStateComma : CommaToken
    {
        public override string Hint => Resources.StateCommaTokenHint;

        /// <summary>
        /// The comma goes back to whitespace and then to another state, so "A, B" runs this loop
        /// once per extra state.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(DocumentStateWhitespaceToken) };
    }

    public class DocumentStateEndToken : EndToken
    {
        public override string Hint => Resources.StateArgumentEndTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }
}
