/*
 * Supplies ready-made search properties for the common category and turns any property into search
 * expressions. Each static getter builds a new ModelSearchProperty on every access, so two reads
 * of the same getter yield distinct objects. Each ModelSearchProperty builder copies the
 * property's name and category into a SearchSetExpressionState. It then adds an operator and an
 * optional value and wraps the state in a ModelSearchExpression.
 */
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.Bim.Search.SDK.SearchExpressions;

namespace Welletec.Pilot.Bim.Search.SDK.ModelProperties
{
    public static class ModelProperty
    {
        public static ModelSearchProperty GlobalIdReadable => new ModelSearchProperty(PropertyNames.GlobalIdReadable,
			PropertyNames.CommonPropertiesCategory, PropertyDataType.String);

		public static ModelSearchProperty Name => new ModelSearchProperty(PropertyNames.Name, PropertyNames.CommonPropertiesCategory,
			PropertyDataType.String);
		public static ModelSearchProperty Type => new ModelSearchProperty(PropertyNames.Type, PropertyNames.CommonPropertiesCategory,
			PropertyDataType.String);
		/// <summary>
		/// ParentId, ModelPartId and PartOf are typed as Guid, while the other common properties
		/// are strings.
		/// </summary>
		public static ModelSearchProperty ParentId => new ModelSearchProperty(PropertyNames.ParentId, PropertyNames.CommonPropertiesCategory,
			PropertyDataType.Guid);

		public static ModelSearchProperty ModelPartId => new ModelSearchProperty(PropertyNames.ModelPartId, PropertyNames.CommonPropertiesCategory,
			PropertyDataType.Guid);

		public static ModelSearchProperty ModelPartName => new ModelSearchProperty(PropertyNames.ModelPartName, PropertyNames.CommonPropertiesCategory,
			PropertyDataType.String);

		public static ModelSearchProperty PartOf => new ModelSearchProperty(PropertyNames.PartOf, PropertyNames.CommonPropertiesCategory,
			PropertyDataType.Guid);

        /// <summary>
        /// Builds a property outside the fixed common set; unlike the obsolete Property.WithName,
        /// category and kind have no defaults and must always be given.
        /// </summary>
        public static ModelSearchProperty WithName(string name, string categoryName, PropertyDataType kind)
		{
            return new ModelSearchProperty(name, categoryName, kind);
		}
	}

    /// <summary>
    /// Adds comparison and presence builders on top of SearchProperty. Every comparison takes a
    /// long and always tags the expression as PropertyDataType.Long, whatever DataType the property
    /// was created with; only Empty and NotEmpty carry the property's own DataType.
    /// </summary>
    public class ModelSearchProperty : SearchProperty, IEqualProperty<long>, IRangeProperty<long>, IEmptyProperty
    {
        public ModelSearchProperty(string name, string categoryName, PropertyDataType dataType) : base(name, categoryName, dataType)
        {
        }

        /// <summary>
        /// Example: ModelProperty.WithName("Floor", "Level", PropertyDataType.Long).EqualTo(3)
        /// yields a state with Category Level, Field Floor, operator Equal and Value 3.
        /// </summary>
        public IModelSearchExpression EqualTo(long longValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Equal,
                Value = longValue,
                DataType = PropertyDataType.Long,
            });
        }

        public IModelSearchExpression NotEqualTo(long longValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.NotEqual,
                Value = longValue,
                DataType = PropertyDataType.Long,
            });
        }

        /// <summary>
        /// GreaterThanOrEqual and LessThanOrEqual use the inclusive operators, so with 5 a stored 5
        /// qualifies; GreaterThan and LessThan below use the strict operators, where 5 does not.
        /// </summary>
        public IModelSearchExpression GreaterThanOrEqual(long longValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.GreaterOrEqual,
                Value = longValue,
                DataType = PropertyDataType.Long,
            });
        }

        public IModelSearchExpression LessThanOrEqual(long longValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.LessOrEqual,
                Value = longValue,
                DataType = PropertyDataType.Long,
            });
        }

        public IModelSearchExpression GreaterThan(long longValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Greater,
                Value = longValue,
                DataType = PropertyDataType.Long,
            });
        }

        public IModelSearchExpression LessThan(long longValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Less,
                Value = longValue,
                DataType = PropertyDataType.Long,
            });
        }

        /// <summary>
        /// Value is left null because the operator needs no operand; DataType comes from the
        /// property itself instead of being forced to Long as in the comparisons.
        /// </summary>
        public IModelSearchExpression Empty()
        {
            return new ModelSearchExpression(new SearchSetExpressionState
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Empty,
                DataType = DataType,
                Value = null
            });
        }

        /// <summary>
        /// Same shape as Empty but with the NotEmpty operator, again with a null value and the
        /// property's own DataType.
        /// </summary>
        public IModelSearchExpression NotEmpty()
        {
            return new ModelSearchExpression(new SearchSetExpressionState
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.NotEmpty,
                DataType = DataType,
                Value = null
            });
        }
    }
}
