using System;
using Lucene.Net.Documents;
using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Dates are indexed as second-resolution date strings, which sort in time order, so a range
    /// of such strings is a range of dates.
    /// </summary>
    public class DateTimeField : FieldBase, IRangeField<DateTime>
    {
        public DateTimeField(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public ISearchTerm BeInRange(DateTime from, DateTime to)
        {
            return new RangeSearchTerm(FieldName, ToIndexString(from), ToIndexString(to));
        }

        private static string ToIndexString(DateTime value)
        {
            return DateTools.DateToString(value, DateResolution.SECOND);
        }
    }
}
