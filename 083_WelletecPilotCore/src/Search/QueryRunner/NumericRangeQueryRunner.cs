/*
 * Checks whether any value of a numeric field in a Document lies within a NumericRangeQuery's
 * bounds. The generic base does the field lookup and the bound comparisons. Each of the three
 * subclasses only reads the stored value as int, long or double.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public class Int32RangeQueryRunner : NumericRangeQueryRunner<int>
    {
        public Int32RangeQueryRunner(NumericRangeQuery<int> numericRangeQuery)
            : base(numericRangeQuery)
        {
        }

        protected override int? GetFieldValue(IIndexableField field)
        {
            return field.GetInt32Value();
        }
    }

    public class Int64RangeQueryRunner : NumericRangeQueryRunner<long>
    {
        public Int64RangeQueryRunner(NumericRangeQuery<long> numericRangeQuery)
            : base(numericRangeQuery)
        {
        }

        protected override long? GetFieldValue(IIndexableField field)
        {
            return field.GetInt64Value();
        }
    }

    public class DoubleRangeQueryRunner : NumericRangeQueryRunner<double>
    {
        public DoubleRangeQueryRunner(NumericRangeQuery<double> numericRangeQuery)
            : base(numericRangeQuery)
        {
        }

        protected override double? GetFieldValue(IIndexableField field)
        {
            return field.GetDoubleValue();
        }
    }

    public abstract class NumericRangeQueryRunner<T> : IQueryRunner where T : struct, IComparable<T>
    {
        private readonly NumericRangeQuery<T> _numericRangeQuery;

        protected NumericRangeQueryRunner(NumericRangeQuery<T> numericRangeQuery)
        {
            _numericRangeQuery = numericRangeQuery ?? throw new ArgumentNullException(nameof(numericRangeQuery));
        }

        public bool Run(Document document)
        {
            var fields = document.GetDataOnlyFields(_numericRangeQuery.Field);
            // Any returns false when the document has no field of that name.
            return fields.Any(field =>
            {
                // A field whose typed value comes back null throws instead of being skipped.
                T number = GetFieldValue(field) ?? throw new InvalidOperationException("GetFieldValue is null");

                // A null bound leaves that side of the range open.
                if (_numericRangeQuery.Min != null)
                {
                    int result = number.CompareTo(_numericRangeQuery.Min.Value);
                    // && binds tighter than ||. Example: Min 5 with IncludesMin false rejects 5
                    // (result 0) and accepts 6; with IncludesMin true, 5 passes.
                    if (result < 0 || !_numericRangeQuery.IncludesMin && result == 0)
                        return false;
                }
                if (_numericRangeQuery.Max != null)
                {
                    int result = number.CompareTo(_numericRangeQuery.Max.Value);
                    // The same rule mirrored: a value above Max, or equal to an exclusive Max,
                    // fails.
                    if (result > 0 || !_numericRangeQuery.IncludesMax && result == 0)
                        return false;
                }
                return true;
            });
        }

        public IEnumerable<string> ExtractFieldNames()
        {
            yield return _numericRangeQuery.Field;
        }

        /// <summary>
        /// A null result makes Run throw.
        /// </summary>
        protected abstract T? GetFieldValue(IIndexableField field);
    }
}
