/*
 * Names an ElementBook attribute; the only token allowed after it is
 * ElementBookAttributeWhitespaceToken, which offers the value choices.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class ElementBookAttributeNameToken : AttributeNameTokenBase
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(ElementBookAttributeWhitespaceToken),
        };
    }
}
