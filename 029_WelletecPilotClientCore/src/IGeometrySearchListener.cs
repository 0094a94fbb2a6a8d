/*
 * Callback that receives the geometry search results for the search definition with the given id.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public interface IGeometrySearchListener
    {
        void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<INGeometrySearchResultInfo> found);
    }
}
