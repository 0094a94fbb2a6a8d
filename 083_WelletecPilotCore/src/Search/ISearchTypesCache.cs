/*
 * Types cache that also builds a Lucene filter from a type filter string.
 */
using Welletec.Pilot.DataClasses;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search
{
    public interface ISearchTypesCache : ITypesCache
    {
        Filter GetTypeFilter(string typeFilter);
    }
}
