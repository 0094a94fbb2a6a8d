/*
 * Ends the list of remark type arguments; only RemarkWhitespaceToken may follow, which leads back
 * into the general remark grammar.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkTypeArgumentEndToken : TypeArgumentEndToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(RemarkWhitespaceToken),
        };
    }
}
