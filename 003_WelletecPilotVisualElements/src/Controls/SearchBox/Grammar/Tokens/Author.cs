/*
 * Defines the author argument grammar. AuthorWhitespaceToken accepts more whitespace, the "me"
 * token or an author argument, and each argument ends with AuthorEndArgumentToken or continues
 * with AuthorCommaToken. A comma leads through AuthorListWhitespaceToken to AuthorArgumentToken
 * only, so "me" is accepted only straight after AuthorWhitespaceToken. After the end token a
 * WhitespaceToken may follow.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class AuthorWhitespaceToken : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// Listing itself lets several whitespace tokens in a row be accepted before the argument.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> 
        {
            typeof(AuthorWhitespaceToken),
            typeof(AuthorMeArgumentToken),
            typeof(AuthorArgumentToken)
        };
    }

    public abstract class AuthorArgumentTokenBase : OrgUnitArgumentTokenBase
    {
        protected override List<Type> ValidNextTypes => new List<Type> 
        { 
            typeof(AuthorEndArgumentToken),
            typeof(AuthorCommaToken) 
        };
    }

    public class AuthorCommaToken : CommaToken
    {
        public override string Hint => Welletec.Pilot.VisualElements.Properties.Resources.AuthorCommaTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(AuthorListWhitespaceToken) };
    }

    public class AuthorListWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(AuthorArgumentToken) };
    }

    public class AuthorEndArgumentToken : EndToken
    {
        public override string Hint => Welletec.Pilot.VisualElements.Properties.Resources.AuthorArgumentEndTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }
}
