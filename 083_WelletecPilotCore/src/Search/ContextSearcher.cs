/*
 * Builds a filter that limits a search to documents that are descendants of every given context
 * query. Each context query is turned into a descendants query by the search index, and the
 * results are joined with MUST, so the filter keeps only their intersection.
 */
using System.Collections.Generic;
using Lucene.Net.Queries.Mlt;
using Lucene.Net.Search;
using Lucene.Net.Index;
using Lucene.Net.Util;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    internal static class ContextSearcher
    {
        public static Filter CreateContextFilter(IEnumerable<Query> contextQueries, IObjectSearchIndex searchIndex)
        {
            var contextQuery = new BooleanQuery();

            int subQueriesCount = 0;
            foreach (var query in contextQueries)
            {
                var contextSubQuery = searchIndex.CreateDescendantsQuery(query);
                // Нет запроса потомков - контекст не находит ничего.
                if (contextSubQuery == null)
                    return NoMatchFilter.Instanse;

                // MUST makes the filter an intersection: with two contexts, a document passes only
                // if it falls under both.
                contextQuery.Add(contextSubQuery, Occur.MUST);
                ++subQueriesCount;
            }

            // An empty context list produces a filter that matches nothing, not one that lets
            // everything through.
            if (subQueriesCount == 0)
                return NoMatchFilter.Instanse;

            return new QueryWrapperFilter(contextQuery);
        }

        private class NoMatchFilter : Filter
        {
            public static Filter Instanse => new NoMatchFilter();

            private NoMatchFilter()
            {
            }

            public override DocIdSet GetDocIdSet(AtomicReaderContext context, IBits acceptDocs)
            {
                // Lucene treats a null set as meaning that no document in the segment matches.
                return null;
            }
        }
    }
}
