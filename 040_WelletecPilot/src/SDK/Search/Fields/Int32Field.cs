/*
 * Builds exact, any-of and range search terms for an int field. Each value is encoded by
 * FieldBase's Int32Value, so every term for this field is built the same way.
 */
using System.Linq;
using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Matches an Int32 numeric field.
    /// </summary>
    public class Int32Field : FieldBase, IField<int>, IAnyOfField<int>, IRangeField<int>
    {
        public Int32Field(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public ISearchTerm Be(int value)
        {
            return new SimpleSearchTerm(FieldName, Int32Value(value));
        }

        public ISearchTerm BeAnyOf(params int[] values)
        {
            // Select is lazy, so Int32Value runs only when the term enumerates the values. A null
            // array makes Select throw ArgumentNullException.
            return new AnyOfSearchTerm(FieldName, values.Select(x => Int32Value(x)));
        }

        public ISearchTerm BeInRange(int from, int to)
        {
            return new RangeSearchTerm(FieldName, Int32Value(from), Int32Value(to));
        }
    }
}
