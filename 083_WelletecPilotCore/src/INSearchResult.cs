/*
 * Exposes a search result: its definition id, the found ids and the overall total count.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Core
{
    public interface INSearchResult
    {
        Guid SearchDefinitionId { get; }
        IEnumerable<Guid> Found { get; }
        long TotalResults { get; }
    }
}
