/*
 * Whitespace tokens for the attribute grammar: one sits between the attribute keyword and a typed
 * attribute name, and an abstract base gives later whitespace tokens the shared attribute
 * whitespace alias.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    abstract class AttributeNameWhitespaceToken : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// Eight name kinds may follow here; a name token type left out of this list cannot be
        /// reached after the attribute keyword.
        /// </summary>
        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(StringAttributeNameToken),
            typeof(DateAttributeNameToken),
            typeof(IntegerNumberAttributeNameToken),
            typeof(FloatNumberAttributeNameToken),
            typeof(UserStateAttributeNameToken),
            typeof(OrgUnitAttributeNameToken),
            typeof(ElementBookAttributeNameToken),
            typeof(BooleanAttributeNameToken),
        };
    }

    abstract class AttributeWhitespaceTokenBase : NonTerminalWhitespaceToken
    {
        public override string Alias
        {
            get { return SearchTokenAliases.AttributeWhitespaceAlias; }
        }
    }
}
