/*
 * Builds an annotation search expression whose first expected token is the annotation whitespace,
 * so what may be typed first comes from that token's list of next types.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression
{
    /// <summary>
    /// The annotation search: parsing starts from the annotation whitespace.
    /// </summary>
    public class AnnotationSearchExpressionFactory : ISearchExpressionFactory
    {
        public ISearchExpression Parse(string expressionString, ISearchExpressionContext context)
        {
            return new SearchExpression.SearchExpression(new AnnotationWhitespaceToken(), expressionString, context);
        }
    }
}
