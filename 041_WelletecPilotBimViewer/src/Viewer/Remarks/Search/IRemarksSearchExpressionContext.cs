/*
 * Handles remark search expressions. It converts between localized expressions and invariant
 * strings, supplies the expression factory and turns an expression into a query runner.
 */
using Welletec.Pilot.SDK.Search;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search
{
    public interface IRemarksSearchExpressionContext
    {
        IObjectQueryRunner GetFilterWords(ISearchExpression searchExpression);
        ISearchExpressionFactory SearchExpressionFactory { get; }

        /// <summary>
        /// ToLocalizedExpression and ToInvariantExpressionString are the two directions of one
        /// conversion, so an expression can be stored as an invariant string and read back.
        /// </summary>
        ISearchExpression ToLocalizedExpression(string invariantExpressionString);

        string ToInvariantExpressionString(ISearchExpression expression);
    }
}
