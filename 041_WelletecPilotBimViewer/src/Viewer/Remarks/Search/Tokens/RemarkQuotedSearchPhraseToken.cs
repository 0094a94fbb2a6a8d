/*
 * Text inside quotes in remark search; only the closing quote token may follow, so a quoted phrase
 * must be closed.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkQuotedSearchPhraseToken : QuotedSearchPhraseToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(RemarkEndQuotedSearchPhraseToken),
        };
    }
}
