/*
 * Receives a search's found ids together with the total result count and a SearchResultKind.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface ISearchListener : IDispatchingListener
    {
        void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults, SearchResultKind searchResultsKind);
    }
}
