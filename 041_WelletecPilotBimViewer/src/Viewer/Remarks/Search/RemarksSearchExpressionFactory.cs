/*
 * Parses a remarks search string into a SearchExpression whose grammar starts at
 * RemarkWhitespaceToken, so the allowed token order follows the ValidNextTypes lists of the Remark
 * token types.
 */
using Welletec.Pilot.BimViewer.Tools.Search;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls.SearchBox;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search
{
    public class RemarksSearchExpressionFactory : ISearchExpressionFactory
    {
        public ISearchExpression Parse(string expressionString, ISearchExpressionContext items)
        {
            return new SearchExpression(new RemarkWhitespaceToken(), expressionString, items);
        }
    }
}
