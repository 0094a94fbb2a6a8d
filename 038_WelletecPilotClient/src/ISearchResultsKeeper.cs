/*
 * Receives search results, with local and remote results delivered through separate update
 * methods.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    internal interface ISearchResultsKeeper
    {
        void UpdateLocalSearchResult(INSearchResult searchResult);
        void UpdateRemoteSearchResult(INSearchResult searchResult);
    }
}
