/*
 * Lucene object index that searches with a query, filters, a type filter string and a sort
 * factory, builds a descendants query from a parent query, and applies one change, returning a
 * bool.
 */
using Lucene.Net.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public interface IObjectSearchIndex : ISearchIndex
    {
        ISearchResult Search(
            Query query,
            Filter filter,
            string typesFilter,
            ISortFactory sortFactory,
            int n,
            Filter accessFilter = null,
            int countLimit = 0);

        Query CreateDescendantsQuery(Query parentQuery);

        bool Update(INChange change);
    }
}
