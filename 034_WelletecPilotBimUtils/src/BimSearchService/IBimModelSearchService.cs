/*
 * Builds a SearchSetStateEx from a list of INObject sources or reads one from a single object,
 * then runs it to get matching IfcNodeId values; the model part list is optional.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.BimSearchService
{
    public interface IBimModelSearchService
    {
        HashSet<IfcNodeId> GetSearchResultFromRequests(SearchSetStateEx searchRequest, IReadOnlyCollection<Guid> modelPartIdsToSearchIn = null);


        SearchSetStateEx BuildSearchSet(List<INObject> sources);

        SearchSetStateEx ReadSearchFromObject(INObject source);
    }
}
