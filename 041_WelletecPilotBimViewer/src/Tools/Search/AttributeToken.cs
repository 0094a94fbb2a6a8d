/*
 * Keyword token that opens an attribute condition in the search box grammar; the only token that
 * may follow it is the name whitespace, which then leads to the typed attribute-name tokens.
 */
using System;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    abstract class AttributeToken : KeywordToken
    {
        public override string Alias
        {
            get { return Resources.AttributeTokenAlias; }
        }

        public override string Hint
        {
            get { return Resources.AttributeTokenAliasHint; }
        }

        /// <summary>
        /// Alias and Hint are read from Resources, but the serialized form is a fixed constant from
        /// SearchTokenAliases.
        /// </summary>
        public override string SerializationAlias
        {
            get { return SearchTokenAliases.AttributeTokenAlias; }
        }

        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(AttributeNameWhitespaceToken),
        };
    }
}
