/*
 * Search results for one definition id: found guids plus a long total count.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INSearchResult
    {
        Guid SearchDefinitionId { get; }

        IEnumerable<Guid> Found { get; }

        long TotalResults { get; }
    }
}
