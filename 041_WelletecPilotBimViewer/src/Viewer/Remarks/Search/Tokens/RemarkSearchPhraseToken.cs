/*
 * Unquoted search word in remark search; only whitespace may follow it. The list is built anew on
 * each read, unlike the cached lists in most sibling tokens.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkSearchPhraseToken : SearchPhraseToken
    {
        #region ValidNextTypesOverride

        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(RemarkWhitespaceToken),
        };

        #endregion
    }
}
