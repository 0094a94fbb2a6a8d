/*
 * Evaluates a Lucene BooleanQuery against a single Document rather than an index. The constructor
 * turns each clause into a child runner through the factory and files it as required, prohibited
 * or optional by its Occur. It also gathers the field names every child reports. Run checks the
 * required children first, then the prohibited ones, then counts optional matches against a
 * minimum.
 */
using System;
using System.Collections.Generic;
using Lucene.Net.Analysis;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public class BooleanQueryRunner : IQueryRunner
    {
        private readonly BooleanQuery _query;
        private readonly IReadOnlyList<IQueryRunner> _required;
        private readonly IReadOnlyList<IQueryRunner> _prohibited;
        private readonly IReadOnlyList<IQueryRunner> _optional;
        private readonly HashSet<string> _fieldNames;

        public BooleanQueryRunner(BooleanQuery query, IQueryRunnerFactory factory, Analyzer analyzer)
        {
            _query = query ?? throw new ArgumentNullException(nameof(query));
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (analyzer == null) throw new ArgumentNullException(nameof(analyzer));

            var required = new List<IQueryRunner>();
            var prohibited = new List<IQueryRunner>();
            var optional = new List<IQueryRunner>();
            _fieldNames = new HashSet<string>();

            foreach (var clause in query.Clauses)
            {
                var runner = factory.Create(clause.Query, analyzer);
                switch (clause.Occur)
                {
                    case Occur.MUST: required.Add(runner); break;
                    case Occur.MUST_NOT: prohibited.Add(runner); break;
                    case Occur.SHOULD: optional.Add(runner); break;
                    // Any Occur value other than the three handled here aborts construction.
                    default: throw new NotSupportedException(clause.Occur.ToString());
                }
                // The set merges the field names of all children, so a field used by several
                // clauses is reported once.
                foreach (var fieldName in runner.ExtractFieldNames())
                    _fieldNames.Add(fieldName);
            }

            _required = required;
            _prohibited = prohibited;
            _optional = optional;
        }

        public bool Run(Lucene.Net.Documents.Document document)
        {
            foreach (var runner in _required)
                if (!runner.Run(document)) return false;

            foreach (var runner in _prohibited)
                if (runner.Run(document)) return false;

            // With no optional clauses, a query made only of MUST_NOT clauses, or of no clauses at
            // all, never matches.
            if (_optional.Count == 0) return _required.Count > 0;

            // At least one optional match is demanded when nothing is required. Example: no
            // required clauses and MinimumNumberShouldMatch 0 gives 1. Two required clauses and
            // MinimumNumberShouldMatch 0 gives 0, so the optional clauses are never evaluated.
            int minToMatch = Math.Max(_query.MinimumNumberShouldMatch, _required.Count > 0 ? 0 : 1);
            if (minToMatch == 0) return true;

            int matches = 0;
            foreach (var runner in _optional)
                if (runner.Run(document) && ++matches >= minToMatch) return true;

            return false;
        }

        public IEnumerable<string> ExtractFieldNames() => _fieldNames;
    }
}
