/*
 * Attribute keyword token in remark search; the only token allowed after it is the remark-specific
 * attribute name whitespace token.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkAttributeToken : AttributeToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(RemarkAttributeNameWhitespaceToken),
        };
    }
}
