/*
 * Extends the classic Lucene query parser so that query text can carry typed numbers and GUIDs.
 * Parse turns syntax errors into PilotSearchQueryException and keeps the original as the inner
 * exception. GetFieldQuery and GetRangeQuery look at each term or range bound. GUID-term fields
 * and text that starts with a numeric prefix become exact TermQuery or NumericRangeQuery objects.
 * All other text, and any number that fails to parse, goes through the base parser's analyzed
 * handling.
 */
using System;
using System.Globalization;
using Welletec.Pilot.DataClasses;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    public sealed class NumericAwareQueryParser : QueryParser
    {
        /// <summary>
        /// A value beginning with one of these prefixes is parsed as a number of that type, using
        /// the text after the prefix. In a range, both bounds must carry the same prefix.
        /// </summary>
        public const string NUMERIC_PREFIX_INT_32 = "&#32;";
        public const string NUMERIC_PREFIX_INT_64 = "&#64;";
        public const string NUMERIC_PREFIX_DOUBLE = "&#d;";

        public NumericAwareQueryParser(LuceneVersion matchVersion, string field, Analyzer analyzer) : base(matchVersion, field, analyzer)
        {
            // Leading wildcards such as *abc are accepted, and with AND as the default operator an
            // unqualified query like "a b" requires both terms.
            AllowLeadingWildcard = true;
            DefaultOperator = Operator.AND;
        }

        public override Query Parse(string query)
        {
            try
            {
                return base.Parse(query);
            }
            catch (ParseException e)
            {
                var message = e.Message;
                // Callers only ever see this exception type for syntax errors; the original
                // ParseException stays available as the inner exception.
                var wrapped = new PilotSearchQueryException("Invalid search query: " + message, e);
                throw wrapped;
            }
        }

        protected override Query GetFieldQuery(string field, string queryText, bool quoted)
        {
            // Any failure inside this block falls back to the analyzed base query rather than
            // throwing. For example, Int32 parsing of the text after the prefix overflows on
            // 99999999999, so the whole term is searched as plain text.
            try
            {
                // Field holding a GUID term: match the stored term exactly instead of
                // analyzing the query text.
                if (FieldNames.IsGuidTermField(field) && Guid.TryParse(queryText, out var guid))
                    return new TermQuery(new Term(field, FieldNames.GuidTerm(guid)));

                if (queryText.StartsWith(NUMERIC_PREFIX_INT_32))
                {
                    var numberText = queryText.Substring(NUMERIC_PREFIX_INT_32.Length);
                    var value = Int32.Parse(numberText,  CultureInfo.InvariantCulture);
                    var bytesRef = new BytesRef();
                    // Shift 0 produces the full-precision term, so the query matches only a
                    // document indexed with exactly this value.
                    NumericUtils.Int32ToPrefixCoded(value, 0, bytesRef);
                    var term = new Term(field, bytesRef);
                    return new TermQuery(term);
                }

                if (queryText.StartsWith(NUMERIC_PREFIX_INT_64))
                {
                    var numberText = queryText.Substring(NUMERIC_PREFIX_INT_64.Length);
                    var value = Int64.Parse(numberText, CultureInfo.InvariantCulture);
                    var bytesRef = new BytesRef();
                    NumericUtils.Int64ToPrefixCoded(value, 0, bytesRef);
                    var term = new Term(field, bytesRef);
                    return new TermQuery(term);
                }

                if (queryText.StartsWith(NUMERIC_PREFIX_DOUBLE))
                {
                    var numberText = queryText.Substring(NUMERIC_PREFIX_DOUBLE.Length);
                    var value = Double.Parse(numberText, CultureInfo.InvariantCulture);
                    // The double is mapped to a sortable long and encoded as an Int64 term, so a
                    // double value matches only where the field was indexed through the same
                    // mapping.
                    var valueAsInt64 = NumericUtils.DoubleToSortableInt64(value);
                    var bytesRef = new BytesRef();
                    NumericUtils.Int64ToPrefixCoded(valueAsInt64, 0, bytesRef);
                    var term = new Term(field, bytesRef);
                    return new TermQuery(term);
                }
            }
            catch
            {
                return base.GetFieldQuery(field, queryText, quoted);
            }

            return base.GetFieldQuery(field, queryText, quoted);
        }

        // Exact-match numeric fields skip the hierarchical precision tokens, so an equality
        // range examines only exact terms; other fields use a precision step of 4.
        private static int PrecisionStepOf(string field) => FieldNames.IsExactNumeric(field) ? int.MaxValue : 4;

        protected override Query GetRangeQuery(string field, string part1, string part2, bool startInclusive, bool endInclusive)
        {
            try
            {
                // An open-ended range has a null bound, which skips numeric handling and goes to
                // the base textual range.
                if (part1 != null && part2 != null)
                {
                    // For example, [int32-prefix 5 TO int32-prefix 10] becomes an Int32 range from
                    // 5 to 10 with the query's inclusivity. Mixed prefixes, such as an Int32 bound
                    // with an Int64 bound, fall through to the base range.
                    if (part1.StartsWith(NUMERIC_PREFIX_INT_32) && part2.StartsWith(NUMERIC_PREFIX_INT_32))
                    {
                        var lowerBound = Int32.Parse(part1.Substring(NUMERIC_PREFIX_INT_32.Length), CultureInfo.InvariantCulture);
                        var upperBound = Int32.Parse(part2.Substring(NUMERIC_PREFIX_INT_32.Length), CultureInfo.InvariantCulture);
                        return NumericRangeQuery.NewInt32Range(field, PrecisionStepOf(field), lowerBound, upperBound, startInclusive, endInclusive);
                    }

                    if (part1.StartsWith(NUMERIC_PREFIX_INT_64) && part2.StartsWith(NUMERIC_PREFIX_INT_64))
                    {
                        var lowerBound = Int64.Parse(part1.Substring(NUMERIC_PREFIX_INT_64.Length), CultureInfo.InvariantCulture);
                        var upperBound = Int64.Parse(part2.Substring(NUMERIC_PREFIX_INT_64.Length), CultureInfo.InvariantCulture);
                        return NumericRangeQuery.NewInt64Range(field, PrecisionStepOf(field), lowerBound, upperBound, startInclusive, endInclusive);
                    }

                    if(part1.StartsWith(NUMERIC_PREFIX_DOUBLE) && part2.StartsWith(NUMERIC_PREFIX_DOUBLE))
                    {
                        var lowerBound = Double.Parse(part1.Substring(NUMERIC_PREFIX_DOUBLE.Length), CultureInfo.InvariantCulture);
                        var upperBound = Double.Parse(part2.Substring(NUMERIC_PREFIX_DOUBLE.Length), CultureInfo.InvariantCulture);
                        return NumericRangeQuery.NewDoubleRange(field, PrecisionStepOf(field), lowerBound, upperBound, startInclusive, endInclusive);
                    }
                }
            }
            catch
            {
                // Bounds that cannot be parsed, or that overflow their type, degrade to a textual
                // range over the raw strings, prefixes included.
                return base.GetRangeQuery(field, part1, part2, startInclusive, endInclusive);
            }

            return base.GetRangeQuery(field, part1, part2, startInclusive, endInclusive);
        }
    }
}
