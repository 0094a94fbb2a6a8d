/*
 * Tests a MultiPhraseQuery against one Document. Each value of the query's fields is analyzed into
 * term and position tokens. The field matches when some start offset lets every phrase slot find,
 * at its relative position, a token equal to one of that slot's alternative terms. The constructor
 * caches the term arrays, the slot positions and the distinct field names. Run tries each field
 * instance in turn and returns true on the first one that matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public class MultiPhraseQueryRunner : IQueryRunner
    {
        private readonly MultiPhraseQuery _multiPhraseQuery;
        private readonly Analyzer _analyzer;
        private readonly IList<Term[]> _termArrays;
        private readonly int[] _positions;
        private readonly IReadOnlyList<string> _fieldNames;

        public MultiPhraseQueryRunner(MultiPhraseQuery multiPhraseQuery, Analyzer analyzer)
        {
            _multiPhraseQuery = multiPhraseQuery ?? throw new ArgumentNullException(nameof(multiPhraseQuery));
            _analyzer = analyzer ?? throw new ArgumentNullException(nameof(analyzer));

            _termArrays = _multiPhraseQuery.GetTermArrays();
            _positions = _multiPhraseQuery.GetPositions();
            // Collects the field of every alternative term in every slot, keeping each name once.
            _fieldNames = _termArrays.SelectMany(x => x).Select(x => x.Field).Distinct().ToList();
        }

        public bool Run(Document document)
        {
            foreach (var fieldName in _fieldNames)
            {
                foreach (var field in document.GetDataOnlyFields(fieldName))
                {
                    if (MatchesField(field))
                        return true;
                }
            }
            return false;
        }

        private bool MatchesField(IIndexableField field)
        {
            var tokens = field.GetFieldValues(_analyzer);
            if (tokens.Count == 0) return false;

            // Several tokens can share one position, so each position keeps a list of terms.
            var termsAtPosition = new Dictionary<int, List<BytesRef>>();
            int maxPosition = 0;
            foreach (var (term, position) in tokens)
            {
                if (!termsAtPosition.TryGetValue(position, out var list))
                    termsAtPosition[position] = list = new List<BytesRef>(1);
                list.Add(term);
                if (position > maxPosition) maxPosition = position;
            }

            // Example: tokens a@0, b@1 and c@2, with slot {a} at 0 and slot {b, x} at 1. Start 0
            // finds a at 0 and b at 1, so the field matches. With no term arrays the inner loop
            // never fails, and any field with tokens matches.
            for (int start = 0; start <= maxPosition; start++)
            {
                bool allMatch = true;
                for (int i = 0; i < _termArrays.Count; i++)
                {
                    if (!termsAtPosition.TryGetValue(start + _positions[i], out var onPos) ||
                        !MatchesAny(onPos, _termArrays[i]))
                    {
                        allMatch = false;
                        break;
                    }
                }
                if (allMatch) return true;
            }
            return false;
        }

        /// <summary>
        /// Compares byte-wise; one token at the position equal to any one alternative is enough.
        /// </summary>
        private static bool MatchesAny(List<BytesRef> termsAtPosition, Term[] expected)
        {
            foreach (var termBytes in termsAtPosition)
                foreach (var expectedTerm in expected)
                    if (termBytes.BytesEquals(expectedTerm.Bytes)) return true;
            return false;
        }

        public IEnumerable<string> ExtractFieldNames() => _fieldNames;
    }
}
