/*
 * Turns a search-set tree into query text over element_guid sets by walking groups recursively.
 * Each expression becomes a subquery from the base class's CreateQuery, and each non-empty nested
 * group is wrapped as a SELECT from its bracketed subquery. Siblings are joined with UNION ALL
 * when the group's operator is Or and with INTERSECT otherwise. Expressions are checked before
 * they are emitted, and a group reported empty yields null rather than text.
 */
#region Code using

using Welletec.Pilot.Bim.Search.SDK.Serialization;
using System;
using System.Text;

#endregion

namespace Welletec.Pilot.Bim.Search.SDK.Builders
{
    public class SearchSetQueryBuilder : SearchSetQueryBuilderBase
    {
        private const string HEADER_SELECT_GROUP = " SELECT element_guid FROM ";
        private const string OPEN_BRACKET = "( ";
        private const string CLOSE_BRACKET = ") ";
        private const string INTERSECT = "INTERSECT";
        private const string UNION_ALL = "UNION ALL";

        /// <summary>
        /// A null searchSet throws; a root group that SearchSetsHelper reports empty gives a null
        /// result.
        /// </summary>
        public string BuildQuery(SearchSetState searchSet)
        {
            if (searchSet == null)
            {
                throw new ArgumentNullException(nameof(searchSet));
            }
            return BuildGroupQuery(searchSet.RootGroup);
        }

        private string BuildGroupQuery(SearchSetGroupState group)
        {
            if (SearchSetsHelper.IsEmptySearchSetGroup(group))
            {
                return null;
            }

            var resultQuery = new StringBuilder();
            // Example: an Or group holding expressions A and B gives A's text, a UNION ALL line,
            // then B's text, each followed by a newline. A nested group whose subquery is null is
            // skipped and gets no connector.
            for (var i = 0; i < group.Items.Count; i++)
            {
                var categoryItem = group.Items[i];
                if (categoryItem.ItemType == SearchSetItemType.Group)
                {
                    var groupQuery = BuildGroupQuery((SearchSetGroupState)categoryItem);
                    if (groupQuery != null)
                    {
                        // A connector goes before every emitted item except the first.
                        if (resultQuery.Length != 0)
                        {
                            resultQuery.AppendLine(group.GroupingOperator == SearchSetLogicalOperator.Or ? " " + UNION_ALL + " " : " " + INTERSECT + " ");
                        }

                        resultQuery.AppendLine(HEADER_SELECT_GROUP);
                        resultQuery.AppendLine(OPEN_BRACKET);
                        resultQuery.AppendLine(groupQuery);
                        resultQuery.AppendLine(CLOSE_BRACKET);
                    }
                }
                else if (categoryItem.ItemType == SearchSetItemType.Expression)
                {
                    var expression = (SearchSetExpressionState)categoryItem;
                    if (string.IsNullOrEmpty(expression.Field))
                    {
                        // A missing Field throws here for every operator, before any value check.
                        throw new ArgumentNullException(nameof(expression.Field) + ".Category");
                    }

                    // Operators that SearchSetsHelper counts as unary are emitted without a value
                    // check.
                    if (ShouldCheckValue(expression))
                    {
                        if (!HasValue(expression.Value))
                        {
                            throw new ArgumentNullException(nameof(expression.Value));
                        }
                    }

                    var expressionQuery = CreateQuery(expression);
                    if (resultQuery.Length != 0)
                    {
                        resultQuery.AppendLine(group.GroupingOperator == SearchSetLogicalOperator.Or ? " " + UNION_ALL + " " : " " + INTERSECT + " ");
                    }
                    resultQuery.AppendLine(expressionQuery);
                }
            }

            return resultQuery.ToString();
        }

        /// <summary>
        /// Only null and the empty string count as missing; whitespace text, 0.0, false and any
        /// other non-string value pass.
        /// </summary>
        private bool HasValue(object value)
        {
            if (value == null)
                return false;

            var asString = value as string;
            if (asString != null && asString.Equals(string.Empty))
                return false;

            return true;
        }

        private static bool ShouldCheckValue(SearchSetExpressionState expression)
        {
            return !SearchSetsHelper.IsUnaryOperator(expression.EqualityOperator);
        }
    }
}
