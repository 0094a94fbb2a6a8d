using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar
{
    /// <summary>
    /// The document search: parsing starts from whitespace, whose next types
    /// (WhitespaceToken.SharedValidNextTypes) decide what may open a term.
    /// </summary>
    public class SearchExpressionFactory : ISearchExpressionFactory
    {
        public ISearchExpression Parse(string expressionString, ISearchExpressionContext context)
        {
            return new SearchExpression.SearchExpression(new WhitespaceToken(), expressionString, context);
        }
    }
}
