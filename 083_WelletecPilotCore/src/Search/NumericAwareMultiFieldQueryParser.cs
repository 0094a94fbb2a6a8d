/*
 * Extends Lucene's multi-field query parser so that query text carrying one of three marker
 * prefixes is matched against numerically encoded index terms instead of analyzed text. A single
 * term becomes an exact TermQuery on the prefix-coded form of the parsed int, long or double. A
 * range becomes a NumericRangeQuery when both bounds carry the same marker. Any parse failure, or
 * text without a recognized marker, falls back to the base parser, so a malformed number turns
 * into an ordinary text query instead of throwing.
 */
using System;
using System.Globalization;
using Lucene.Net.QueryParsers;
using Lucene.Net.Analysis;
using Lucene.Net.Util;
using Lucene.Net.Search;
using Lucene.Net.Index;

namespace Welletec.Pilot.Core.Search
{
    public sealed class NumericAwareMultiFieldQueryParser : MultiFieldQueryParser
    {
        /// <summary>
        /// Marker prefixes placed before a number in query text. The rest of the text after the
        /// marker is parsed as an int, long or double. These queries only match fields indexed with
        /// Lucene's numeric encoding.
        /// </summary>
        public const String NUMERIC_PREFIX_INT_32 = "&#32;";
        public const String NUMERIC_PREFIX_INT_64 = "&#64;";
        public const String NUMERIC_PREFIX_DOUBLE = "&#d;";

        public NumericAwareMultiFieldQueryParser(Lucene.Net.Util.Version matchVersion, string[] fields, Analyzer analyzer)
            : base(matchVersion, fields, analyzer)
        {
            // Allows terms that begin with * or ?, which Lucene rejects by default.
            AllowLeadingWildcard = true;
        }

        protected override Query GetFieldQuery(String field, String queryText)
        {
            try
            {
                // The prefix is checked in this order: int, then long, then decimal. A value like
                // "&#32;5" becomes an exact lookup on the int-encoded form of 5.
                if (queryText.StartsWith(NUMERIC_PREFIX_INT_32))
                {
                    // A non-numeric suffix, or a value outside int range, throws here and reaches
                    // the catch, which reparses the full text, marker included, as ordinary text.
                    var _parsedInt = int.Parse(queryText.Substring(NUMERIC_PREFIX_INT_32.Length));
                    // Encodes the number the same way numeric fields store it at full precision,
                    // so an exact TermQuery can find it.
                    var _prefixedInt = NumericUtils.IntToPrefixCoded(_parsedInt);
                    return new TermQuery(new Term(field, _prefixedInt));
                }

                if (queryText.StartsWith(NUMERIC_PREFIX_INT_64))
                {
                    var _parsedLong = long.Parse(queryText.Substring(NUMERIC_PREFIX_INT_64.Length));
                    var _prefixedLong = NumericUtils.LongToPrefixCoded(_parsedLong);
                    return new TermQuery(new Term(field, _prefixedLong));
                }

                if (queryText.StartsWith(NUMERIC_PREFIX_DOUBLE))
                {
                    // Invariant culture makes "." the decimal separator on every machine locale,
                    // so "&#d;1.5" parses as 1.5.
                    var _parsedDouble = double.Parse(queryText.Substring(NUMERIC_PREFIX_DOUBLE.Length), CultureInfo.InvariantCulture);
                    var _prefixedDouble = NumericUtils.DoubleToPrefixCoded(_parsedDouble);
                    return new TermQuery(new Term(field, _prefixedDouble));
                }
            }
            catch
            {
                return base.GetFieldQuery(field, queryText);
            }

            return base.GetFieldQuery(field, queryText);
        }

        /// <summary>
        /// The inclusive flag applies to both bounds alike.
        /// </summary>
        protected override Query GetRangeQuery(String field, String part1, String part2, bool inclusive)
        {
            try
            {
                // Both bounds need the same marker. Mixed markers, such as int on one bound and
                // long on the other, skip every branch and fall through to the base text range.
                if (part1.StartsWith(NUMERIC_PREFIX_INT_32) && part2.StartsWith(NUMERIC_PREFIX_INT_32))
                {
                    var _parsed1 = int.Parse(part1.Substring(NUMERIC_PREFIX_INT_32.Length));
                    var _parsed2 = int.Parse(part2.Substring(NUMERIC_PREFIX_INT_32.Length));

                    // For example, [&#32;1 TO &#32;10] with inclusive set to true matches the ints
                    // 1 through 10.
                    return NumericRangeQuery.NewIntRange(field, _parsed1, _parsed2, inclusive, inclusive);
                }

                if (part1.StartsWith(NUMERIC_PREFIX_INT_64) && part2.StartsWith(NUMERIC_PREFIX_INT_64))
                {
                    var _parsed1 = long.Parse(part1.Substring(NUMERIC_PREFIX_INT_64.Length));
                    var _parsed2 = long.Parse(part2.Substring(NUMERIC_PREFIX_INT_64.Length));
                    return NumericRangeQuery.NewLongRange(field, _parsed1, _parsed2, inclusive, inclusive);
                }

                if (part1.StartsWith(NUMERIC_PREFIX_DOUBLE) && part2.StartsWith(NUMERIC_PREFIX_DOUBLE))
                {
                    var _parsed1 = double.Parse(part1.Substring(NUMERIC_PREFIX_DOUBLE.Length), CultureInfo.InvariantCulture);
                    var _parsed2 = double.Parse(part2.Substring(NUMERIC_PREFIX_DOUBLE.Length), CultureInfo.InvariantCulture);
                    return NumericRangeQuery.NewDoubleRange(field, _parsed1, _parsed2, inclusive, inclusive);
                }
            }
            catch
            {
                return base.GetRangeQuery(field, part1, part2, inclusive);
            }

            return base.GetRangeQuery(field, part1, part2, inclusive);
        }
    }
}
