/*
 * Builds search terms for a double-valued field: an exact match, a match on any of several values,
 * and a range. Every value goes through FieldBase's DoubleValue before it reaches a term, so all
 * three term kinds encode numbers the same way.
 */
using System.Linq;
using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Matches a Double numeric field.
    /// </summary>
    public class DoubleField : FieldBase, IField<double>, IAnyOfField<double>, IRangeField<double>
    {
        public DoubleField(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public ISearchTerm Be(double value)
        {
            return new SimpleSearchTerm(FieldName, DoubleValue(value));
        }

        public ISearchTerm BeAnyOf(params double[] values)
        {
            // Select is lazy, so DoubleValue runs for each value only when the sequence is
            // enumerated. An empty call gives an empty sequence, and a null array makes Select
            // throw ArgumentNullException.
            return new AnyOfSearchTerm(FieldName, values.Select(x => DoubleValue(x)));
        }

        public ISearchTerm BeInRange(double from, double to)
        {
            return new RangeSearchTerm(FieldName, DoubleValue(from), DoubleValue(to));
        }
    }
}
