/*
 * Holds a parsed query together with the runner and field filter built from it, so they are
 * created once and reused for searching and change checks.
 */
using Welletec.Pilot.Core.Search.QueryRunner;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search
{
    internal class CachedQuery
    {
        public Query Query { get; }
        public IQueryRunner Runner { get; }
        public IFieldFilter FieldFilter { get; }

        public CachedQuery(Query query, IQueryRunner runner, IFieldFilter fieldFilter)
        {
            Query = query;
            Runner = runner;
            FieldFilter = fieldFilter;
        }
    }
}
