/*
 * Turns a search-set expression into a query string in two steps: it dispatches on the
 * expression's equality operator, then on its property data type, and takes the query text from
 * SqlQueriesProvider. CreateQuery is the entry point, and each operator maps to one protected
 * virtual helper, so a subclass can override a single operator without touching the others. Most
 * helpers first call CheckDataTypeIsSupported, which throws NotSupportedException before any text
 * is built. Their own type switch then throws again for any allowed type that has no provider
 * method. DefinedQuery and NotDefinedQuery skip both checks and pass every data type through.
 */
using System;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.Bim.Search.SDK.Builders
{
    /// <summary>
    /// Holds no state, so a derived builder's behaviour depends only on the expression passed in
    /// and on which helpers it overrides.
    /// </summary>
    public abstract class SearchSetQueryBuilderBase
    {
        /// <summary>
        /// Paired operators share one helper with a flag. For example, NotEqual calls
        /// EqualNotEqualQuery(expression, false), and NotContains calls
        /// ContainsNotContainsQuery(expression, false).
        /// </summary>
        protected virtual string CreateQuery(SearchSetExpressionState expression)
        {
            switch (expression.EqualityOperator)
            {
                case SearchSetEqualityOperator.Equal:
                    return EqualNotEqualQuery(expression, true);

                case SearchSetEqualityOperator.NotEqual:
                    return EqualNotEqualQuery(expression, false);

                case SearchSetEqualityOperator.Defined:
                    return DefinedQuery(expression);

                case SearchSetEqualityOperator.NotDefined:
                    return NotDefinedQuery(expression);

                case SearchSetEqualityOperator.LessOrEqual:
                    return LessOrEqualQuery(expression);

                case SearchSetEqualityOperator.GreaterOrEqual:
                    return GreaterOrEqualQuery(expression);

                case SearchSetEqualityOperator.Greater:
                    return Greater(expression);

                case SearchSetEqualityOperator.Less:
                    return Less(expression);

                case SearchSetEqualityOperator.Contains:
                    return ContainsNotContainsQuery(expression, true);

                case SearchSetEqualityOperator.NotContains:
                    return ContainsNotContainsQuery(expression, false);

                case SearchSetEqualityOperator.Wildcard:
                    return WildcardQuery(expression);

                case SearchSetEqualityOperator.Regexp:
                    return RegexpQuery(expression);

                case SearchSetEqualityOperator.Empty:
                    return IsEmptyQuery(expression);

                case SearchSetEqualityOperator.NotEmpty:
                    return IsNotEmptyQuery(expression);

                // Reached by any operator value not listed above, including an integer cast to the
                // enum that has no named member.
                default:
                    throw new NotSupportedException($"{nameof(SearchSetEqualityOperator)}.{expression.EqualityOperator} is not supported");
            }
        }

        /// <summary>
        /// Builds queries only for String. Any other type that passes the table check still ends in
        /// the default branch, whose exception message is just the type name.
        /// </summary>
        protected virtual string ContainsNotContainsQuery(SearchSetExpressionState expression, bool isContains)
        {
            // Checks against expression.EqualityOperator, so a NotContains expression is validated
            // against the NotContains entry of the table, not the Contains entry.
            CheckDataTypeIsSupported(expression.EqualityOperator, expression);
            var dataType = expression.DataType;
            switch (dataType)
            {
                case PropertyDataType.String:

                    return isContains ?
                        SqlQueriesProvider.ContainsStringQuery(expression) :
                        SqlQueriesProvider.NotContainsStringQuery(expression);

                default:
                    throw new NotSupportedException($"{dataType}");
            }
        }

        /// <summary>
        /// Like the contains helper, this has a single String branch. Every other data type throws,
        /// either in the check or in the switch.
        /// </summary>
        protected virtual string WildcardQuery(SearchSetExpressionState expression)
        {
            CheckDataTypeIsSupported(expression.EqualityOperator, expression);
            var dataType = expression.DataType;
            switch (dataType)
            {
                case PropertyDataType.String:

                    return SqlQueriesProvider.WildCardStringQuery(expression);

                default:
                    throw new NotSupportedException($"{dataType}");
            }
        }

        /// <summary>
        /// Same shape as WildcardQuery: the table check runs first, and then only String maps to a
        /// provider method.
        /// </summary>
        protected virtual string RegexpQuery(SearchSetExpressionState expression)
        {
            CheckDataTypeIsSupported(expression.EqualityOperator, expression);
            var dataType = expression.DataType;
            switch (dataType)
            {
                case PropertyDataType.String:

                    return SqlQueriesProvider.RegexpStringQuery(expression);

                default:
                    throw new NotSupportedException($"{dataType}");
            }
        }

        /// <summary>
        /// Has no type switch. Every data type the table allows for the expression's operator goes
        /// straight to IsEmptyValueQuery.
        /// </summary>
        protected virtual string IsEmptyQuery(SearchSetExpressionState expression)
        {
            CheckDataTypeIsSupported(expression.EqualityOperator, expression);
            return SqlQueriesProvider.IsEmptyValueQuery(expression);
        }

        /// <summary>
        /// Mirrors IsEmptyQuery. The allowed types come from the table entry for the expression's
        /// own operator.
        /// </summary>
        protected virtual string IsNotEmptyQuery(SearchSetExpressionState expression)
        {
            CheckDataTypeIsSupported(expression.EqualityOperator, expression);
            return SqlQueriesProvider.IsNotEmptyValueQuery(expression);
        }

        /// <summary>
        /// Covers six types. For example, a Double expression with isEqual false takes the Double
        /// branch and returns NotEqualDoubleQuery(expression). A type allowed by the table but
        /// missing here still throws in the default branch.
        /// </summary>
        protected virtual string EqualNotEqualQuery(SearchSetExpressionState expression, bool isEqual)
        {
            CheckDataTypeIsSupported(expression.EqualityOperator, expression);
            var dataType = expression.DataType;
            switch (dataType)
            {
                case PropertyDataType.String:

                    return isEqual ? 
                        SqlQueriesProvider.EqualStringQuery(expression) :
                        SqlQueriesProvider.NotEqualStringQuery(expression);

                case PropertyDataType.Guid:

                    return isEqual ?
                        SqlQueriesProvider.EqualGuidQuery(expression) :
                        SqlQueriesProvider.NotEqualGuidQuery(expression);

                case PropertyDataType.Boolean:

                    return isEqual ?
                        SqlQueriesProvider.EqualBooleanQuery(expression) :
                        SqlQueriesProvider.NotEqualBooleanQuery(expression);

                case PropertyDataType.Double:

                    return isEqual ?
                        SqlQueriesProvider.EqualDoubleQuery(expression) :
                        SqlQueriesProvider.NotEqualDoubleQuery(expression);

                case PropertyDataType.DateTime:

                    return isEqual ?
                        SqlQueriesProvider.EqualDateTimeQuery(expression) :
                        SqlQueriesProvider.NotEqualDateTimeQuery(expression);

                case PropertyDataType.Long:

                    return isEqual ?
                        SqlQueriesProvider.EqualLongQuery(expression) :
                        SqlQueriesProvider.NotEqualLongQuery(expression);

                default:
                    throw new NotSupportedException($"{dataType}");
            }
        }

        /// <summary>
        /// Runs no type check, so this class raises no exception for any data type. Whatever the
        /// provider does with the expression is the only limit.
        /// </summary>
        protected virtual string DefinedQuery(SearchSetExpressionState expression)
        {
            return SqlQueriesProvider.DefineQuery(expression);
        }

        /// <summary>
        /// Like DefinedQuery, this skips CheckDataTypeIsSupported entirely.
        /// </summary>
        protected virtual string NotDefinedQuery(SearchSetExpressionState expression)
        {
            return SqlQueriesProvider.NotDefineQuery(expression);
        }

        /// <summary>
        /// Unlike the helpers above, this passes a fixed operator to the check rather than
        /// expression.EqualityOperator. A subclass that calls it directly for an expression with
        /// another operator is therefore still validated against the LessOrEqual entry. Only
        /// DateTime, Double and Long produce a query.
        /// </summary>
        protected virtual string LessOrEqualQuery(SearchSetExpressionState expression)
        {
            CheckDataTypeIsSupported(SearchSetEqualityOperator.LessOrEqual, expression);
            var dataType = expression.DataType;
            switch (dataType)
            {
                case PropertyDataType.DateTime:

                    return SqlQueriesProvider.LessOrEqualDateTimeQuery(expression);

                case PropertyDataType.Double:

                    return SqlQueriesProvider.LessOrEqualDoubleQuery(expression);

                case PropertyDataType.Long:

                    return SqlQueriesProvider.LessOrEqualLongQuery(expression);

                default:
                    throw new NotSupportedException($"{dataType}");
            }
        }

        /// <summary>
        /// Same structure as LessOrEqualQuery: a fixed GreaterOrEqual check, then the same three
        /// ordered types.
        /// </summary>
        protected virtual string GreaterOrEqualQuery(SearchSetExpressionState expression)
        {
            CheckDataTypeIsSupported(SearchSetEqualityOperator.GreaterOrEqual, expression);
            var dataType = expression.DataType;
            switch (dataType)
            {
                case PropertyDataType.DateTime:

                    return SqlQueriesProvider.GreaterOrEqualDateTimeQuery(expression);

                case PropertyDataType.Double:

                    return SqlQueriesProvider.GreaterOrEqualDoubleQuery(expression);

                case PropertyDataType.Long:

                    return SqlQueriesProvider.GreaterOrEqualLongQuery(expression);

                default:
                    throw new NotSupportedException($"{dataType}");
            }
        }

        /// <summary>
        /// Unlike the other helpers, this one has no Query suffix, so an override must use this
        /// exact name. It checks against the Greater entry and handles DateTime, Double and Long.
        /// </summary>
        protected virtual string Greater(SearchSetExpressionState expression)
        {
            CheckDataTypeIsSupported(SearchSetEqualityOperator.Greater, expression);
            var dataType = expression.DataType;
            switch (dataType)
            {
                case PropertyDataType.DateTime:

                    return SqlQueriesProvider.GreaterDateTimeQuery(expression);

                case PropertyDataType.Double:

                    return SqlQueriesProvider.GreaterDoubleQuery(expression);

                case PropertyDataType.Long:

                    return SqlQueriesProvider.GreaterLongQuery(expression);

                default:
                    throw new NotSupportedException($"{dataType}");
            }
        }

        /// <summary>
        /// The counterpart of Greater, checked against the Less entry. It supports the same three
        /// types.
        /// </summary>
        protected virtual string Less(SearchSetExpressionState expression)
        {
            CheckDataTypeIsSupported(SearchSetEqualityOperator.Less, expression);
            var dataType = expression.DataType;
            switch (dataType)
            {
                case PropertyDataType.DateTime:

                    return SqlQueriesProvider.LessDateTimeQuery(expression);

                case PropertyDataType.Double:

                    return SqlQueriesProvider.LessDoubleQuery(expression);

                case PropertyDataType.Long:

                    return SqlQueriesProvider.LessLongQuery(expression);

                default:
                    throw new NotSupportedException($"{dataType}");
            }
        }

        /// <summary>
        /// A type is rejected both when the operator's allowed set lacks it and when the operator
        /// has no table entry at all. In that second case isTypeAllowed stays false, so a new
        /// operator must also be added to SearchSetsHelper.AllowedDataTypesByEqualityOperators
        /// before any helper that calls this check can succeed.
        /// </summary>
        protected virtual void CheckDataTypeIsSupported(SearchSetEqualityOperator equalityOperator, SearchSetExpressionState expression)
        {
            var isTypeAllowed = false;
            // TryGetValue lets a missing operator entry fall through to the same exception as a
            // disallowed type, rather than failing on the lookup itself.
            if (SearchSetsHelper.AllowedDataTypesByEqualityOperators.TryGetValue(equalityOperator, out var allowedDataTypes))
            {
                isTypeAllowed = allowedDataTypes.Contains(expression.DataType);
            }
            if (!isTypeAllowed)
            {
                // The message names both the data type and the operator that was checked. For the
                // relational helpers, the named operator is the fixed one they pass in.
                throw new NotSupportedException($"Data type '{expression.DataType}' is not supported by equality operator '{equalityOperator}'");
            }
        }
    }
}
