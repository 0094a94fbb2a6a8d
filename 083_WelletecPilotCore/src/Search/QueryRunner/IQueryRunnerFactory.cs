/*
 * Creates a query runner from a Lucene query and an analyzer.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public interface IQueryRunnerFactory
    {
        IQueryRunner Create(Query query, Analyzer analyzer);
    }
}
