/*
 * Runs one search request over the given model parts and returns an IfcNodeId set, also taking a
 * search result count.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.BimSearchService
{
    public interface ISearchSetExecutor
    {
        HashSet<IfcNodeId> GetSearchRequestResult(SearchSetStateEx searchRequest, IReadOnlyCollection<Guid> modelPartIdsToSearchIn, int searchResultCount);
    }
}
