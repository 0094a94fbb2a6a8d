/*
 * Space after an ElementBook attribute name, offering three continuations: a typed value, the
 * selector command, or the "is set" check; its alias matches the other attribute whitespace
 * tokens.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class ElementBookAttributeWhitespaceToken : AttributeWhitespaceTokenBase
    {
        public override string Alias => SearchTokenAliases.AttributeWhitespaceAlias;

        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(ElementBookAttributeValueToken),
            typeof(ElementBookAttributeValueSelectorToken),
            typeof(ElementBookAttributeIsSetToken)
        };
    }
}
