/*
 * Grammar tokens for user-state attributes, whose values cannot be free text. The name leads to
 * whitespace, then to a value or an is-set check. After a value comes either the argument end or a
 * comma, and the comma's list whitespace leads back to another value, so 'a, b, c' alternates
 * value and comma until the end token.
 */
using System;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    class UserStateAttributeNameToken : AttributeNameTokenBase
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(UserStateAttributeWhitespaceToken),
        };
    }

    /// <summary>
    /// Derives directly from NonTerminalWhitespaceToken rather than the attribute whitespace base,
    /// so it has to set the shared alias itself.
    /// </summary>
    class UserStateAttributeWhitespaceToken : NonTerminalWhitespaceToken
    {
        public override string Alias
        {
            get { return Common.SearchTokenAliases.AttributeWhitespaceAlias; }
        }

        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(UserStateAttributeValueToken),
            typeof(UserStateAttributeIsSetToken),
        };
    }

    class UserStateAttributeValueToken : ArgumentToken
    {
        /// <summary>
        /// Custom values are turned off, so input outside the token's known values is treated as
        /// invalid.
        /// </summary>
        public override bool AllowCustomValues { get { return false; } }

        public override string InvalidValueMessage
        {
            // Puts the entered Value into the localized error template as its first format
            // argument.
            get { return string.Format(Resources.StateArgumentTokenError, Value); }
        }

        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(AttributeArgumentEndToken),
            typeof(UserStateAttributeComma),
        };
    }

    class UserStateAttributeValueListWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(UserStateAttributeValueToken),
        };
    }

    class UserStateAttributeComma : AttributeCommaBase
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes
        {
            get
            {
                return new System.Collections.Generic.List<Type> {typeof(UserStateAttributeValueListWhitespaceToken)};
            }
        }
    }
}
