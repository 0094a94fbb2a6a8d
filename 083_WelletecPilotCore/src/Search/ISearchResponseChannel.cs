/*
 * Receives updated search results and reports whether the channel is dead.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public interface ISearchResponseChannel
    {
        bool IsDead { get; }

        void UpdateSearchResult(DSearchResult searchResult);
    }
}
