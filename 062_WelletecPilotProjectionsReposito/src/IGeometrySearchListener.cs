/*
 * Receives geometry search results tagged with the search definition's Guid, so one listener can
 * tell several searches apart.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IGeometrySearchListener
    {
        void UpdateSearchResult (Guid searchDefinitionId, IEnumerable<INGeometrySearchResultInfo> found);
    }
}
