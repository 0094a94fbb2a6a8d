/*
 * Declares the fluent builders of a search set. Expression builders collect expressions into
 * states, group builders nest groups under a logical operator, and the set builder yields the
 * SearchSetState that ISearchSetSerializer turns into JSON. The set and its groups both get
 * NewGroup from IModelSearchGroup.
 */
using System.Collections.Generic;
using Welletec.Pilot.Bim.Search.SDK.SearchExpressions;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.Bim.Search.SDK.Builders
{
    public interface IModelSearchExpressionsBuilder
    {
        IModelSearchExpressionsBuilder AddExpression(IModelSearchExpression expression);

        IReadOnlyList<SearchSetExpressionState> Build();
    }

    /// <summary>
    /// Something that holds nested groups: the search set itself or a group of it.
    /// </summary>
    public interface IModelSearchGroup
    {
        IModelSearchGroupBuilder NewGroup(SearchSetLogicalOperator logicalOperator);
    }

    public interface IModelSearchGroupBuilder : IModelSearchGroup
    {
        IModelSearchGroupBuilder AddExpressions(IModelSearchExpressionsBuilder expressionBuilder);

        SearchSetGroupState Build();
    }

    public interface IModelSearchSetBuilder : IModelSearchGroup
    {
        IModelSearchSetBuilder AddExpressions(IModelSearchExpressionsBuilder expressionBuilder);

        SearchSetState Build();
    }
}
