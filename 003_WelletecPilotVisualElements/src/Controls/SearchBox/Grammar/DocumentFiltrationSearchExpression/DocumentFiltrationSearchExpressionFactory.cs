/*
 * Builds a document filter expression whose first expected token is the filter's whitespace, so
 * typing starts with the terms that token allows next.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.DocumentFiltrationSearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.DocumentFiltrationSearchExpression
{
    /// <summary>
    /// The document filter: parsing starts from the filter's whitespace.
    /// </summary>
    public class DocumentFiltrationSearchExpressionFactory : ISearchExpressionFactory
    {
        public ISearchExpression Parse(string expressionString, ISearchExpressionContext context)
        {
            return new SearchExpression.SearchExpression(new DocumentFiltrationWhitespaceToken(), expressionString, context);
        }
    }
}
