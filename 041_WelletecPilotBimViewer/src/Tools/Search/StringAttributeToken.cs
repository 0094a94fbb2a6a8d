/*
 * Grammar tokens for text attributes. The name is followed by whitespace, then either a value or
 * an is-set check. Further values come through a comma and list whitespace, which lead back to the
 * value token.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    class StringAttributeNameToken : AttributeNameTokenBase
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(StringAttributeWhitespaceToken),
        };
    }

    class StringAttributeWhitespaceToken : AttributeWhitespaceTokenBase
    {
        public override string Alias
        {
            get { return SearchTokenAliases.AttributeWhitespaceAlias; }
        }

        /// <summary>
        /// Only a literal value or the is-set check may follow; text attributes have no comparison
        /// or range tokens.
        /// </summary>
        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(StringAttributeValueToken),
            typeof(StringAttributeIsSetToken),
        };
    }

    class StringAttributeValueListWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(StringAttributeValueToken),
        };
    }

    class StringAttributeComma : AttributeCommaBase
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes
        {
            get
            {
                // Returns a new list on each read; a comma is followed only by list whitespace,
                // never directly by a value.
                return new System.Collections.Generic.List<Type> { typeof(StringAttributeValueListWhitespaceToken) };
            }
        }
    }
}
