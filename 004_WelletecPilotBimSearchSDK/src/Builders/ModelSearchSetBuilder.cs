/*
 * Builds the top-level search set, whose root group is created with the given operator. NewGroup
 * and AddExpressions mirror the group builder but add to the root group, and Build returns the
 * same state object on every call.
 */
#region Code using

using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.Bim.Search.SDK.SearchExpressions;

#endregion

namespace Welletec.Pilot.Bim.Search.SDK.Builders
{
    public class ModelSearchSetBuilder : IModelSearchSetBuilder, IModelSearchGroup
    {
        private readonly SearchSetState _rootSet = new SearchSetState();

        public ModelSearchSetBuilder(SearchSetLogicalOperator logicalOperator)
        {
            _rootSet.RootGroup = new SearchSetGroupState() { GroupingOperator = logicalOperator };
        }

        #region Implementation of IModelSearchSetBuilder

        public IModelSearchGroupBuilder NewGroup(SearchSetLogicalOperator logicalOperator)
        {
            var builder = new ModelSearchGroupBuilder(logicalOperator);
            _rootSet.RootGroup.Items.Add(builder.Build());
            // The returned builder is the child, not this one, so chaining after NewGroup
            // continues inside the child; adding more to the root needs the root builder kept by
            // the caller.
            return builder;
        }

        public IModelSearchSetBuilder AddExpressions(IModelSearchExpressionsBuilder expressionBuilder)
        {
            _rootSet.RootGroup.Items.AddRange(expressionBuilder.Build());
            return this;
        }

        public SearchSetState Build()
        {
            return _rootSet;
        }

        public static IModelSearchSetBuilder CreateBuilder(SearchSetLogicalOperator logicalOperator)
        {
            return new ModelSearchSetBuilder(logicalOperator);
        }

        #endregion
    }
}
