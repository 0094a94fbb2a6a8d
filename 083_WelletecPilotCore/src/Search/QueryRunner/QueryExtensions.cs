/*
 * Checks Lucene terms against a single in-memory Document by rebuilding the byte forms its field
 * values would be indexed as. Numeric fields become full-precision prefix-coded bytes, untokenized
 * strings become one value, and tokenized strings are run through the analyzer with their
 * positions.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Util;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public static class QueryExtensions
    {
        /// <summary>
        /// A term matches when any value of any matching field equals the term's bytes exactly;
        /// there is no partial or case-folded match beyond what the analyzer produced.
        /// </summary>
        public static bool Run(this Term term, Document document, Analyzer analyzer)
        {
            var fields = document.GetDataOnlyFields(term.Field);
            return fields.Any(field =>
            {
                var values = field.GetFieldValues(analyzer);
                return values.Any(x => term.Bytes.BytesEquals(x.BytesRef));
            });

        }
        /// <summary>
        /// Returns every indexed value of the field with its token position; numeric and
        /// untokenized values give exactly one entry at position 0.
        /// </summary>
        public static IReadOnlyList<(BytesRef BytesRef, int Position)> GetFieldValues(this IIndexableField field, Analyzer analyzer)
        {
            var fieldType = field.IndexableFieldType;
            // A field type that is not a FieldType is treated as non-numeric and handled as a
            // string.
            var numericType = (fieldType as FieldType)?.NumericType ?? NumericType.NONE;
            switch (numericType)
            {
                case NumericType.INT32:
                    {
                        var bytesRef = new BytesRef(6);
                        // Shift 0 produces the full-precision encoding, the form an exact numeric
                        // term carries.
                        NumericUtils.Int32ToPrefixCoded(field.GetInt32Value() ?? throw new System.InvalidOperationException("GetInt32Value is null"), 0, bytesRef);
                        return new[]
                        {
                                (bytesRef, 0)
                            };
                    }
                case NumericType.INT64:
                    {
                        var bytesRef = new BytesRef(11);
                        NumericUtils.Int64ToPrefixCoded(field.GetInt64Value() ?? throw new System.InvalidOperationException("GetInt64Value is null"), 0, bytesRef);
                        return new[]
                        {
                                (bytesRef, 0)
                            };
                    }
                case NumericType.DOUBLE:
                    {
                        var bytesRef = new BytesRef(11);
                        var doubleValue = field.GetDoubleValue() ?? throw new System.InvalidOperationException("GetDoubleValue is null");
                        // The double is first mapped to a sortable long, so byte order of the
                        // encoded values follows numeric order; for example, -1.0 sorts below 0.5.
                        NumericUtils.Int64ToPrefixCoded(NumericUtils.DoubleToSortableInt64(doubleValue), 0, bytesRef);
                        return new[]
                        {
                                (bytesRef, 0)
                            };
                    }
                case NumericType.NONE:
                    break;
                default:
                    // Any other numeric type, such as single precision, throws.
                    throw new System.NotSupportedException($"{numericType} is not supported");
            }
            var stringValue = field.GetStringValue();
            // A field that is neither numeric nor string cannot be compared and throws.
            if (stringValue == null)
                throw new System.NotSupportedException($"{field.Name}: значение не строковое и не числовое");
            // An untokenized string is compared whole, without the analyzer.
            if (!fieldType.IsTokenized)
                return new[]
                {
                    (new BytesRef(stringValue), 0)
                };

            var result = new List<(BytesRef BytesRef, int Position)>();
            using (var tokenStream = analyzer.GetTokenStream(field.Name, stringValue))
            {
                var term = tokenStream.GetAttribute<Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute>();
                var position = tokenStream.GetAttribute<Lucene.Net.Analysis.TokenAttributes.IPositionIncrementAttribute>();
                // Starting at -1 puts a first token with increment 1 at position 0; increments 1,
                // 1, 2 give positions 0, 1, 3, with the gap kept.
                var pos = -1;
                // A token stream must be reset before the first IncrementToken call.
                tokenStream.Reset();
                while (tokenStream.IncrementToken())
                {
                    pos += position.PositionIncrement;
                    result.Add((new BytesRef(term.ToString()), pos));
                }
            }
            return result;
        }
    }
}
