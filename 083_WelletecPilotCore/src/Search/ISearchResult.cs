/*
 * Read-only collection of result Guids that also carries the total hit count.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Core.Search
{
    public interface ISearchResult : IReadOnlyCollection<Guid>
    {
        int TotalHits { get; }
    }
}
