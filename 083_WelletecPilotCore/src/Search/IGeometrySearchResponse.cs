/*
 * Declares a receiver that accepts batches of geometry search results and reports whether it is
 * dead.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public interface IGeometrySearchResponse
    {
        bool IsDead { get; }
        void UpdateSearchResult(IEnumerable<DGeometrySearchResultInfo> searchResult);
    }
}
