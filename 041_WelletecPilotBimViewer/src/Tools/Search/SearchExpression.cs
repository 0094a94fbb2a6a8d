/*
 * Concrete search expression that passes its start token, source text and context unchanged to the
 * base class. It supplies the localized resource strings used for the general parse error message
 * and the expected-symbols message.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    class SearchExpression: SearchExpressionBase
    {
        public SearchExpression(IToken startToken, string expressionString, ISearchExpressionContext context)
            : base(startToken, expressionString, context)
        {
        }

        protected override string ExpressionGeneralErrorString => Resources.SearchExpressionGeneralErrorFomatString;
        protected override string ExpressionExpectedSymbolsString => Resources.SearchExpressionExpectedSymbols;
    }
}
