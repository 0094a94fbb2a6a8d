using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression
{
    /// <summary>
    /// The expressions of the visual elements' grammars: tokenizing is the base class's, the
    /// error texts are the resources'.
    /// </summary>
    public class SearchExpression : SearchExpressionBase
    {
        public SearchExpression(IToken startToken, string expressionString, ISearchExpressionContext context)
            : base(startToken, expressionString, context)
        {
        }

        protected override string ExpressionGeneralErrorString => Resources.ExpressionGeneralError;

        protected override string ExpressionExpectedSymbolsString => Resources.ExpressionExpectedSymbols;
    }
}
