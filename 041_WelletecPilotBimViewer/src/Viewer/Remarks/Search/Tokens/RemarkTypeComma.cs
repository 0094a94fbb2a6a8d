/*
 * Comma between remark type values; type whitespace follows it, and that token in turn admits only
 * another type argument.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkTypeComma : TypeComma
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(RemarkTypeWhitespaceToken),
        };
    }
}
