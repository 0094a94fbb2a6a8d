/*
 * Ends a state argument in remark search and shows no hint text; only RemarkWhitespaceToken may
 * follow, which leads back into the general remark grammar.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails.IssuesSearch;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    public class RemarkStateEndArgumentToken : EndToken
    {
        public override string Hint => string.Empty;

        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(RemarkWhitespaceToken),
        };
    }
}
