/*
 * Evaluates a term range query against one document by comparing each field value or analyzed
 * token with the bounds as raw bytes. The document matches when at least one value lies in the
 * range; a null bound leaves that side open.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public class TermRangeQueryRunner : IQueryRunner
    {
        private readonly TermRangeQuery _termRangeQuery;
        private readonly Analyzer _analyzer;

        public TermRangeQueryRunner(TermRangeQuery termRangeQuery, Analyzer analyzer)
        {
            _termRangeQuery = termRangeQuery ?? throw new ArgumentNullException(nameof(termRangeQuery));
            _analyzer = analyzer ?? throw new ArgumentNullException(nameof(analyzer));
        }

        public bool Run(Document document)
        {
            var fields = document.GetDataOnlyFields(_termRangeQuery.Field);
            // With both bounds open, having the field at all is enough and values are not read.
            if (_termRangeQuery.LowerTerm == null && _termRangeQuery.UpperTerm == null)
                return fields.Any();

            return fields.Any(field =>
            {
                var values = field.GetFieldValues(_analyzer);
                // A value passes only if it clears every bound present. With lower "b" exclusive
                // and upper "d" inclusive: "b" fails, "c" and "d" pass, "da" fails because it
                // sorts after "d".
                return values.Any(fieldValue =>
                {
                    if (_termRangeQuery.LowerTerm != null)
                    {
                        var lowerResult = fieldValue.BytesRef.CompareTo(_termRangeQuery.LowerTerm);
                        // Compared bytewise, so for numbers written as text "10" sorts below "9".
                        if (lowerResult < 0) return false;
                        if (!_termRangeQuery.IncludesLower && lowerResult == 0) return false;
                    }
                    if (_termRangeQuery.UpperTerm != null)
                    {
                        var upperResult = fieldValue.BytesRef.CompareTo(_termRangeQuery.UpperTerm);
                        if (upperResult > 0) return false;
                        if (!_termRangeQuery.IncludesUpper && upperResult == 0) return false;
                    }
                    return true;
                });
            });
        }

        /// <summary>
        /// A range query touches only its own field.
        /// </summary>
        public IEnumerable<string> ExtractFieldNames()
        {
            yield return _termRangeQuery.Field;
        }
    }
}
