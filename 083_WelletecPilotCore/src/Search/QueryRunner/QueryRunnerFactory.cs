/*
 * Builds the runner that evaluates a given Lucene query against a document, chosen by the query's
 * runtime type. Boolean queries get the factory itself as well, and most runners share the
 * analyzer; the numeric range runners do not take it. Query types not listed are rejected with an
 * exception that names the type and shows the query text.
 */
using System;
using Lucene.Net.Analysis;
using Lucene.Net.Queries;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public class QueryRunnerFactory : IQueryRunnerFactory
    {
        public IQueryRunner Create(Query query, Analyzer analyzer)
        {
            // Cases are tried top to bottom and the first matching type wins.
            switch (query)
            {
                case BooleanQuery booleanQuery:
                    return new BooleanQueryRunner(booleanQuery, this, analyzer);
                case TermQuery termQuery:
                    return new TermQueryRunner(termQuery, analyzer);
                // The numeric range cases match only these exact type arguments; a range over
                // another numeric type falls through to the exception.
                case NumericRangeQuery<int> numericRangeQueryInt32:
                    return new Int32RangeQueryRunner(numericRangeQueryInt32);
                case NumericRangeQuery<long> numericRangeQueryInt64:
                    return new Int64RangeQueryRunner(numericRangeQueryInt64);
                case NumericRangeQuery<double> numericRangeQueryDouble:
                    return new DoubleRangeQueryRunner(numericRangeQueryDouble);
                case TermRangeQuery termRangeQuery:
                    return new TermRangeQueryRunner(termRangeQuery, analyzer);
                case MultiPhraseQuery phraseQuery:
                    return new MultiPhraseQueryRunner(phraseQuery, analyzer);
                case PrefixQuery prefixQuery:
                    return new PrefixQueryRunner(prefixQuery, analyzer);
                case WildcardQuery wildcardQuery:
                    return new WildcardQueryRunner(wildcardQuery, analyzer);
                default:
                    throw new NotSupportedException($"QueryRunnerFactory does not support this query: Type: {query.GetType().Name} Text: {query}");
            }
        }
    }

}
