/*
 * Collects expression states for one group. AddExpression stores the state taken from each
 * expression and returns the same builder, so calls chain. Build hands back the live list itself,
 * so expressions added after Build still appear in it.
 */
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.Bim.Search.SDK.SearchExpressions;
using System.Collections.Generic;

namespace Welletec.Pilot.Bim.Search.SDK.Builders
{
    public class ModelSearchExpressionsBuilder : IModelSearchExpressionsBuilder
    {
        #region Implementation of IModelSearchExpressionsBuilder

        public IModelSearchExpressionsBuilder AddExpression(IModelSearchExpression expression)
        {
            // Duplicates are kept, in the order they were added.
            _expressions.Add(expression.SearchSetExpressionState);
            return this;
        }

        public IReadOnlyList<SearchSetExpressionState> Build()
        {
            return _expressions;
        }

        public static IModelSearchExpressionsBuilder CreateBuilder()
        {
            return new ModelSearchExpressionsBuilder();
        }

        #endregion

        private readonly List<SearchSetExpressionState> _expressions = new List<SearchSetExpressionState>();
    }
}
