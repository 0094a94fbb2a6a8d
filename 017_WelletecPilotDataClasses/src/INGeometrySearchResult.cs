/*
 * Results of one geometry search, tied to its definition id, as per-object hit records.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INGeometrySearchResult
    {
        Guid SearchDefinitionId { get; }

        IEnumerable<INGeometrySearchResultInfo> Found { get; }
    }
}
