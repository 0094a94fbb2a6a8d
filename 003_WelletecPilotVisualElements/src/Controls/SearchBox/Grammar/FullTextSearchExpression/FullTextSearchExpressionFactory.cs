/*
 * Builds a search expression from the typed string and context, handing SearchExpression a new
 * FulltextWhitespaceToken as the starting token, so parsing begins in the full-text grammar.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.FullTextSearchExpression
{
    public class FullTextSearchExpressionFactory : ISearchExpressionFactory
    {

        public ISearchExpression Parse(string expressionString, ISearchExpressionContext context)
        {
            // The token type given here decides which token types the expression accepts first.
            return new Grammar.SearchExpression.SearchExpression(new FulltextWhitespaceToken(), expressionString, context);
        }
    }
}
