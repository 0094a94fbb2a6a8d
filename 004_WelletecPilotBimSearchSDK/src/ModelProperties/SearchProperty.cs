/*
 * Describes one model property by category, name and data type, and serves as a factory for filter
 * expressions on it. Each method builds a new SearchSetExpressionState holding the property's
 * category and name, one comparison operator and the argument as Value, and wraps it in a
 * ModelSearchExpression. These expressions go into the expression builders and, through the group
 * and set builders, reach SearchSetQueryBuilder. Defined and NotDefined keep the data type given
 * to the constructor, while each typed comparison sets DataType from its parameter type. Equality
 * and hashing use category, name and data type together.
 */
using Welletec.Pilot.Bim.Search.SDK.SearchExpressions;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.Bim.Search.SDK.ModelProperties
{
    /// <summary>
    /// Any use of this class produces an obsolete warning at compile time that points to
    /// ModelSearchProperty.
    /// </summary>
    [System.Obsolete("Use ModelSearchProperty instead")]
    public class SearchProperty : INamedProperty,
        IDefinedProperty,
        IEqualProperty<System.Guid>,
        IEqualProperty<string>,
        IEqualProperty<double>,
        IEqualProperty<bool>,
        IEqualProperty<System.DateTime>,
        IContainsProperty<string>,
        IRangeProperty<double>,
        IRangeProperty<System.DateTime>,
        IWildcard,
        IRegexp
    {
        /// <summary>
        /// categoryName is used only when name holds no splitter. dataType defaults to String and
        /// only affects Defined, NotDefined, equality and hashing.
        /// </summary>
        public SearchProperty(string name, string categoryName = null,
            PropertyDataType dataType = PropertyDataType.String)
        {
            SetCategoryAndNameOrSplitIfObsolete(name, categoryName);
            DataType = dataType;
        }

        private void SetCategoryAndNameOrSplitIfObsolete(string name, string categoryName)
        {
            // When the name holds the splitter, categoryName is ignored. With two parts, the text
            // before the splitter becomes CategoryName and the text after it becomes Name; a
            // leading splitter leaves CategoryName empty. Null or whitespace names skip the split
            // and are stored as given.
            if (!string.IsNullOrWhiteSpace(name) && name.Contains(SearchSystemConstants.CategorySplitter))
            {
                // StringSplitOptions.None keeps empty segments, so a trailing splitter yields an
                // empty Name.
                var parts = name.Split(new[] { SearchSystemConstants.CategorySplitter }, System.StringSplitOptions.None);
                if (parts.Length == 2)
                {
                    CategoryName = parts[0];
                    Name = parts[1];
                }
                else
                {
                    // Three or more parts take the first as CategoryName and keep the rest, rejoined
                    // by the splitter, as Name.
                    CategoryName = parts[0];
                    // Example: with parts x, y and z, Join starts at index 1 and takes 2 parts, so
                    // Name becomes y, the splitter, then z.
                    Name = string.Join(SearchSystemConstants.CategorySplitter.ToString(), parts, 1, parts.Length - 1);
                }
            }
            else
            {
                CategoryName = categoryName;
                Name = name;
            }
        }

        /// <summary>
        /// Set only in the constructor; it stays null when no category was given and the name had
        /// no splitter.
        /// </summary>
        public string CategoryName { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Defaults to String; the typed comparison methods ignore it.
        /// </summary>
        public PropertyDataType DataType { get; }

        /// <summary>
        /// Carries a null Value, so SearchSetQueryBuilder accepts it only if SearchSetsHelper
        /// counts Defined as unary; otherwise the null Value throws there.
        /// </summary>
        public IModelSearchExpression Defined()
        {
            return new ModelSearchExpression(
                new SearchSetExpressionState()
                {
                    Category = CategoryName,
                    Field = Name,
                    EqualityOperator = SearchSetEqualityOperator.Defined,
                    DataType = DataType,
                    Value = null
                });
        }

        /// <summary>
        /// Same shape as Defined but with the NotDefined operator, and the same value-check
        /// condition applies when the query is built.
        /// </summary>
        public IModelSearchExpression NotDefined()
        {
            return new ModelSearchExpression(
                new SearchSetExpressionState()
                {
                    Category = CategoryName,
                    Field = Name,
                    EqualityOperator = SearchSetEqualityOperator.NotDefined,
                    DataType = DataType,
                    Value = null
                });
        }

        /// <summary>
        /// DataType is Guid whatever the constructor set, so a String property compared to a Guid
        /// still gives a Guid expression. A boxed Guid, even Guid.Empty, passes the query builder's
        /// value check, which rejects only null and empty strings.
        /// </summary>
        public IModelSearchExpression EqualTo(System.Guid guidValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Equal,
                Value = guidValue,
                DataType = PropertyDataType.Guid
            });
        }

        /// <summary>
        /// Mirror of EqualTo(Guid) with the NotEqual operator.
        /// </summary>
        public IModelSearchExpression NotEqualTo(System.Guid guidValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.NotEqual,
                Value = guidValue,
                DataType = PropertyDataType.Guid
            });
        }

        /// <summary>
        /// A null or empty strValue is not checked here. SearchSetQueryBuilder rejects a null or
        /// empty Value for any operator that SearchSetsHelper does not count as unary.
        /// </summary>
        public IModelSearchExpression EqualTo(string strValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Equal,
                Value = strValue,
                DataType = PropertyDataType.String,
            });
        }

        /// <summary>
        /// Whitespace-only text counts as a value for the query builder's check.
        /// </summary>
        public IModelSearchExpression NotEqualTo(string strValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.NotEqual,
                Value = strValue,
                DataType = PropertyDataType.String,
            });
        }

        /// <summary>
        /// Contains and NotContains differ from EqualTo only in the operator; the matching rule
        /// lies in the query text built for that operator.
        /// </summary>
        public IModelSearchExpression Contains(string strValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Contains,
                Value = strValue,
                DataType = PropertyDataType.String,
            });
        }

        public IModelSearchExpression NotContains(string strValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.NotContains,
                Value = strValue,
                DataType = PropertyDataType.String,
            });
        }

        /// <summary>
        /// The pattern is stored as Value exactly as given, with no parsing or escaping here.
        /// </summary>
        public IModelSearchExpression Wildcard(string pattern)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Wildcard,
                Value = pattern,
                DataType = PropertyDataType.String,
            });
        }

        /// <summary>
        /// The regular expression is not compiled or validated here, so a malformed pattern is not
        /// caught when the expression is created.
        /// </summary>
        public IModelSearchExpression Regexp(string regexpPattern)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Regexp,
                Value = regexpPattern,
                DataType = PropertyDataType.String,
            });
        }

        /// <summary>
        /// Value is the boxed double; 0.0 and NaN both pass the query builder's value check, since
        /// only null and empty strings fail it.
        /// </summary>
        public IModelSearchExpression EqualTo(double doubleValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Equal,
                Value = doubleValue,
                DataType = PropertyDataType.Double,
            });
        }

        public IModelSearchExpression NotEqualTo(double doubleValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.NotEqual,
                Value = doubleValue,
                DataType = PropertyDataType.Double,
            });
        }

        /// <summary>
        /// A closed range such as 1 to 5 takes two expressions, GreaterThanOrEqual(1) and
        /// LessThanOrEqual(5), in a group whose operator is not Or. SearchSetQueryBuilder then
        /// joins their subqueries with INTERSECT; under Or they would be joined with UNION ALL and
        /// match either bound.
        /// </summary>
        public IModelSearchExpression GreaterThanOrEqual(double doubleValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.GreaterOrEqual,
                Value = doubleValue,
                DataType = PropertyDataType.Double,
            });
        }

        public IModelSearchExpression LessThanOrEqual(double doubleValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.LessOrEqual,
                Value = doubleValue,
                DataType = PropertyDataType.Double,
            });
        }

        /// <summary>
        /// Strict bound: only the operator differs from GreaterThanOrEqual.
        /// </summary>
        public IModelSearchExpression GreaterThan(double doubleValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Greater,
                Value = doubleValue,
                DataType = PropertyDataType.Double,
            });
        }

        public IModelSearchExpression LessThan(double doubleValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Less,
                Value = doubleValue,
                DataType = PropertyDataType.Double,
            });
        }

        /// <summary>
        /// false is a real value here: the boxed bool is non-null, so the query builder's value
        /// check accepts it.
        /// </summary>
        public IModelSearchExpression EqualTo(bool boolValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Equal,
                Value = boolValue,
                DataType = PropertyDataType.Boolean,
            });
        }

        public IModelSearchExpression NotEqualTo(bool boolValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.NotEqual,
                Value = boolValue,
                DataType = PropertyDataType.Boolean,
            });
        }

        /// <summary>
        /// The DateTime is stored as passed, Kind included; this class does no conversion to UTC or
        /// local time.
        /// </summary>
        public IModelSearchExpression EqualTo(System.DateTime dateValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Equal,
                Value = dateValue,
                DataType = PropertyDataType.DateTime,
            });
        }

        public IModelSearchExpression NotEqualTo(System.DateTime dateValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.NotEqual,
                Value = dateValue,
                DataType = PropertyDataType.DateTime,
            });
        }

        /// <summary>
        /// DateTime ranges are built the same way as double ranges, by pairing a lower and an upper
        /// bound in one group whose operator is not Or.
        /// </summary>
        public IModelSearchExpression GreaterThanOrEqual(System.DateTime dateValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.GreaterOrEqual,
                Value = dateValue,
                DataType = PropertyDataType.DateTime,
            });
        }

        public IModelSearchExpression LessThanOrEqual(System.DateTime dateValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.LessOrEqual,
                Value = dateValue,
                DataType = PropertyDataType.DateTime,
            });
        }

        public IModelSearchExpression GreaterThan(System.DateTime dateValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Greater,
                Value = dateValue,
                DataType = PropertyDataType.DateTime,
            });
        }

        public IModelSearchExpression LessThan(System.DateTime dateValue)
        {
            return new ModelSearchExpression(new SearchSetExpressionState()
            {
                Category = CategoryName,
                Field = Name,
                EqualityOperator = SearchSetEqualityOperator.Less,
                Value = dateValue,
                DataType = PropertyDataType.DateTime,
            });
        }

        /// <summary>
        /// For a non-empty CategoryName without the splitter, passing this text back to the
        /// constructor restores the same CategoryName and Name, because a Name that holds the
        /// splitter is rejoined after the first part. DataType is not part of the text.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(CategoryName))
            {
                return $"{CategoryName}{SearchSystemConstants.CategorySplitter}{Name}";
            }

            // A null or empty CategoryName gives just Name, which may itself be null.
            return Name;
        }

        /// <summary>
        /// Compares both strings ordinally, plus the data type. Equals(object) calls this only
        /// after ruling out null and other runtime types.
        /// </summary>
        protected bool Equals(SearchProperty other)
        {
            return string.Equals(CategoryName, other.CategoryName) && string.Equals(Name, other.Name) && DataType == other.DataType;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a subclass instance never equals a
            // SearchProperty with the same fields.
            if (obj.GetType() != GetType()) return false;
            return Equals((SearchProperty)obj);
        }

        public override int GetHashCode()
        {
            unchecked //disable overflow, for the unlikely possibility that you
            {         //are compiling with overflow-checking enabled
                // A null string hashes as 0, in line with Equals, where two nulls are equal.
                var hashCode = (CategoryName != null ? CategoryName.GetHashCode() : 0);
                // Multiplying by 397 before each XOR makes the result depend on field order, so
                // swapping category and name usually changes the hash.
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)DataType;
                return hashCode;
            }
        }
    }
}
