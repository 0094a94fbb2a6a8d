/*
 * Callback for search results: each update carries the search definition id, the found ids, a
 * separate long total, and whether the results are Local, Remote or Files.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public enum SearchResultKind
    {
        Local = 0,
        Remote = 1,
        Files = 2,
    }

    public interface ISearchListener
    {
        void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults, SearchResultKind searchResultsKind);
    }
}
