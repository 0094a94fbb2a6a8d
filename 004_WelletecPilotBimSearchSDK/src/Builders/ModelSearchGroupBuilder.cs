/*
 * Builds one nested group of a search set. The constructor fixes the operator that joins the
 * group's items, AddExpressions appends a batch of expression states, and NewGroup adds a child
 * group and returns the child's builder.
 */
#region Code using

using Welletec.Pilot.Bim.Search.SDK.Serialization;

#endregion

namespace Welletec.Pilot.Bim.Search.SDK.Builders
{
    public class ModelSearchGroupBuilder : IModelSearchGroupBuilder, IModelSearchGroup
    {
        private readonly SearchSetGroupState _group = new SearchSetGroupState();

        public ModelSearchGroupBuilder(SearchSetLogicalOperator operatorForGroup)
        {
            _group.GroupingOperator = operatorForGroup;
        }

        #region Implementation of IModelSearchGroupBuilder

        public IModelSearchGroupBuilder AddExpressions(IModelSearchExpressionsBuilder expressionBuilder)
        {
            _group.Items.AddRange(expressionBuilder.Build());
            return this;
        }

        public IModelSearchGroupBuilder NewGroup(SearchSetLogicalOperator logicalOperator)
        {
            var builder = new ModelSearchGroupBuilder(logicalOperator);
            // The child's state object goes into Items while it is still empty. Build returns that
            // same object, so later calls on the returned builder fill the nested group in place.
            _group.Items.Add(builder.Build());
            return builder;
        }

        public SearchSetGroupState Build()
        {
            return _group;
        }

        public static IModelSearchGroupBuilder CreateBuilder(SearchSetLogicalOperator logicalOperator)
        {
            return new ModelSearchGroupBuilder(logicalOperator);
        }

        #endregion

    }
}
