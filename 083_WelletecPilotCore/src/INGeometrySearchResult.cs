/*
 * Matches found by one geometry search, identified by its search definition Guid.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Core
{
    public interface INGeometrySearchResult
    {
        Guid SearchDefinitionId { get; }
        IEnumerable<INGeometrySearchResultInfo> Found { get; }
    }
}
