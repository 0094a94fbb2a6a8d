/*
 * Closing quote of a quoted remark phrase; only RemarkWhitespaceToken may follow, so the next term
 * needs separating whitespace.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkEndQuotedSearchPhraseToken : EndQuotedSearchPhraseToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(RemarkWhitespaceToken),
        };
    }
}
