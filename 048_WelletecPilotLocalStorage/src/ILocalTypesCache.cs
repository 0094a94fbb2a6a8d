/*
 * Combines the search and general type caches and refreshes them from new metadata through Update.
 */
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public interface ILocalTypesCache : ISearchTypesCache, ITypesCache
    {
        void Update(INMetadata metadata);
    }
}
