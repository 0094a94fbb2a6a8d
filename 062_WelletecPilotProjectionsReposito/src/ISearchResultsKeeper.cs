/*
 * Internal sink that takes a search result through separate local and remote update calls.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal interface ISearchResultsKeeper
    {
        void UpdateLocalSearchResult(INSearchResult searchResult);
        void UpdateRemoteSearchResult(INSearchResult searchResult);
    }
}
