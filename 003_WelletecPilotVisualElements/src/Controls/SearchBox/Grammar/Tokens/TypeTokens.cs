/*
 * Token chain for the type filter. It runs from the keyword to whitespace to a type chosen from
 * those the context offers. Then either a comma leads back to the whitespace for another type, or
 * an end token returns control to the general WhitespaceToken.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    /// <summary>
    /// "→type: A, B;" - the object types to search among.
    /// </summary>
    public class TypeToken : KeywordToken
    {
        public override string Alias => Resources.TypeTokenAlias;

        public override string Hint => Resources.TypeTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.TypeTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(TypeWhitespaceToken) };
    }

    public class TypeWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(TypeArgumentToken) };
    }

    /// <summary>
    /// A type is picked from the types the context offers.
    /// </summary>
    public class TypeArgumentToken : ArgumentToken
    {
        /// <summary>
        /// Only offered types are valid; an unmatched Value is put into the type error message.
        /// </summary>
        public override bool AllowCustomValues => false;

        public override string InvalidValueMessage => string.Format(Resources.TypeArgumentTokenError, Value);

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(TypeArgumentEndToken), typeof(TypeComma) };
    }

    public class TypeComma : CommaToken
    {
        public override string Hint => Resources.TypeCommaTokenHint;

        /// <summary>
        /// Returns to the whitespace used after the keyword, so every type in the list goes through
        /// TypeArgumentToken.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(TypeWhitespaceToken) };
    }

    public class TypeArgumentEndToken : EndToken
    {
        public override string Hint => Resources.TypeArgumentEndTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }
}
