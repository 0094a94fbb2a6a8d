/*
 * Builds exact, any-of and range search terms for a long field. Every value is encoded through
 * FieldBase's Int64Value, the same encoding that Int32To64Field uses after it widens ints.
 */
using System.Linq;
using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Matches an Int64 numeric field.
    /// </summary>
    public class Int64Field : FieldBase, IField<long>, IAnyOfField<long>, IRangeField<long>
    {
        public Int64Field(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public ISearchTerm Be(long value)
        {
            return new SimpleSearchTerm(FieldName, Int64Value(value));
        }

        public ISearchTerm BeAnyOf(params long[] values)
        {
            // Select is lazy, so Int64Value runs only when the term enumerates the values. A null
            // array makes Select throw ArgumentNullException.
            return new AnyOfSearchTerm(FieldName, values.Select(x => Int64Value(x)));
        }

        public ISearchTerm BeInRange(long from, long to)
        {
            return new RangeSearchTerm(FieldName, Int64Value(from), Int64Value(to));
        }
    }
}
