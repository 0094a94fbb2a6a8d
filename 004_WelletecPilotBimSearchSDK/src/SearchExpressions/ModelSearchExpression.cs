/*
 * Wraps a single deserialized expression state so that it can be passed around as an
 * IModelSearchExpression.
 */
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.Bim.Search.SDK.SearchExpressions
{
    public class ModelSearchExpression : IModelSearchExpression
    {
        public ModelSearchExpression(SearchSetExpressionState searchSetExpressionState)
        {
            SearchSetExpressionState = searchSetExpressionState;
        }

        public SearchSetExpressionState SearchSetExpressionState { get; }
    }
}
