/*
 * Two parallel token chains for the search box: one finds objects awaiting someone's signature,
 * the other finds objects someone has signed. Each chain runs from the keyword to whitespace to a
 * person argument. After the argument comes either a comma, which leads to another person, or an
 * end token, after which only the general WhitespaceToken may follow. Each token lists its allowed
 * successors in ValidNextTypes, and that is how the sequence is enforced. The two chains share
 * hint and error resources and differ only in aliases and types, so a change to one usually needs
 * the mirror change in the other.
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
    /// "→signawait: A, B;" - objects awaiting the signature of these people.
    /// </summary>
    public class SignatureAwaitingToken : KeywordToken
    {
        public override string Alias => Resources.SignatureAwaitingTokenAlias;

        public override string Hint => Resources.SignatureTokenAliasHint;

        /// <summary>
        /// The shown Alias comes from Resources while SerializationAlias comes from
        /// SearchTokenAliases, so changing the resource text does not change what is written out.
        /// </summary>
        public override string SerializationAlias => SearchTokenAliases.SignatureAwaitingTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SignatureAwaitingWhitespaceToken) };
    }

    public class SignatureAwaitingWhitespaceToken : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// Lists itself first so extra spaces after the keyword are taken one token at a time; the
        /// current-user argument is offered only here, at the start of the list.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(SignatureAwaitingWhitespaceToken),
            typeof(SignatureAwaitingMeArgumentToken),
            typeof(SignatureAwaitingArgumentToken)
        };
    }

    public abstract class SignatureAwaitingArgumentTokenBase : OrgUnitArgumentTokenBase
    {
        /// <summary>
        /// Shared by the plain and current-user arguments; Value, the text of this token, is put
        /// into the message's placeholder.
        /// </summary>
        public override string InvalidValueMessage => string.Format(Resources.SignatureArgumentTokenError, Value);

        /// <summary>
        /// Only a comma (another person) or the end of the list may follow an argument.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(SignatureAwaitingEndArgumentToken),
            typeof(SignatureAwaitingCommaToken)
        };
    }

    public class SignatureAwaitingArgumentToken : SignatureAwaitingArgumentTokenBase
    {
    }

    /// <summary>
    /// Differs from the plain argument only in Kind and Hint; it keeps the base's successors.
    /// </summary>
    public class SignatureAwaitingMeArgumentToken : SignatureAwaitingArgumentTokenBase
    {
        public override OrgUnitArgumentTokenKind Kind => OrgUnitArgumentTokenKind.Me;

        public override string Hint => Resources.CurrentUserTokenHint;
    }

    public class SignatureAwaitingCommaToken : CommaToken
    {
        public override string Hint => Resources.SignatureCommaTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SignatureAwaitingListWhitespaceToken) };
    }

    public class SignatureAwaitingListWhitespaceToken : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// After a comma only SignatureAwaitingArgumentToken is allowed, so the current-user
        /// argument can stand only first, and no whitespace loop is offered here as it is after the
        /// keyword.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SignatureAwaitingArgumentToken) };
    }

    public class SignatureAwaitingEndArgumentToken : EndToken
    {
        public override string Hint => Resources.SignatureArgumentEndTokenHint;

        /// <summary>
        /// Closing the list hands control back to the general whitespace token, leaving this chain.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }

    /// <summary>
    /// "→signed: A, B;" - objects signed by these people.
    /// </summary>
    public class SignedToken : KeywordToken
    {
        public override string Alias => Resources.SignedTokenAlias;

        public override string Hint => Resources.SignatureTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.SignedTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SignedWhitespaceToken) };
    }

    public class SignedWhitespaceToken : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// Same shape as the awaiting chain: repeated whitespace, then the current user or a named
        /// person.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(SignedWhitespaceToken),
            typeof(SignedMeArgumentToken),
            typeof(SignedArgumentToken)
        };
    }

    public abstract class SignedArgumentTokenBase : OrgUnitArgumentTokenBase
    {
        public override string InvalidValueMessage => string.Format(Resources.SignatureArgumentTokenError, Value);

        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(SignedEndArgumentToken),
            typeof(SignedCommaToken)
        };
    }

    public class SignedArgumentToken : SignedArgumentTokenBase
    {
    }

    public class SignedMeArgumentToken : SignedArgumentTokenBase
    {
        public override OrgUnitArgumentTokenKind Kind => OrgUnitArgumentTokenKind.Me;

        public override string Hint => Resources.CurrentUserTokenHint;
    }

    public class SignedCommaToken : CommaToken
    {
        public override string Hint => Resources.SignatureCommaTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SignedListWhitespaceToken) };
    }

    public class SignedListWhitespaceToken : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// As in the awaiting chain, the current-user token is not offered after a comma.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SignedArgumentToken) };
    }

    public class SignedEndArgumentToken : EndToken
    {
        public override string Hint => Resources.SignatureArgumentEndTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }
}
