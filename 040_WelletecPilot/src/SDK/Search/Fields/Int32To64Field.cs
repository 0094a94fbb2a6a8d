/*
 * Takes int arguments but encodes them with Int64Value, so the terms match a field indexed as
 * Int64. Each int is widened to long without loss, so Be(5) is encoded exactly as
 * Int64Field.Be(5L) would be. Callers therefore keep int while the index holds longs.
 */
using System.Linq;
using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Matches an Int64 numeric field that callers fill with Int32 values, such as positions.
    /// </summary>
    public class Int32To64Field : FieldBase, IField<int>, IAnyOfField<int>, IRangeField<int>
    {
        public Int32To64Field(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public ISearchTerm Be(int value)
        {
            return new SimpleSearchTerm(FieldName, Int64Value(value));
        }

        public ISearchTerm BeAnyOf(params int[] values)
        {
            return new AnyOfSearchTerm(FieldName, values.Select(x => Int64Value(x)));
        }

        public ISearchTerm BeInRange(int from, int to)
        {
            // Both ends are widened the same way, so an int range maps to the same long range.
            return new RangeSearchTerm(FieldName, Int64Value(from), Int64Value(to));
        }
    }
}
