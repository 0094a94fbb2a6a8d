/*
 * Evaluates one term query against a document by handing its term and analyzer to the shared term
 * match, so the document matches only on exact byte equality with a field value or token.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public class TermQueryRunner : IQueryRunner
    {
        private readonly TermQuery _termQuery;
        private readonly Analyzer _analyzer;

        public TermQueryRunner(TermQuery termQuery, Analyzer analyzer)
        {
            // Both arguments are required, so a bad runner fails when created rather than when
            // first run.
            _termQuery = termQuery ?? throw new ArgumentNullException(nameof(termQuery));
            _analyzer = analyzer ?? throw new ArgumentNullException(nameof(analyzer));
        }

        public bool Run(Document document)
        {
            return _termQuery.Term.Run(document, _analyzer);
        }

        /// <summary>
        /// A term query touches only its term's field.
        /// </summary>
        public IEnumerable<string> ExtractFieldNames()
        {
            yield return _termQuery.Term.Field;
        }
    }
}
