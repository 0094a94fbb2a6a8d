/*
 * Holds one search's result as an immutable object built through Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Ids found by one search, with the total the search reported.
    /// </summary>
    public class NSearchResult : INSearchResult
    {
        private readonly IReadOnlyList<Guid> _found;

        private NSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults)
        {
            SearchDefinitionId = searchDefinitionId;
            // A null found list becomes empty, and the ids are copied so later changes to the
            // source do not show.
            _found = (found ?? Enumerable.Empty<Guid>()).ToList();
            // The total is kept as given and is not checked against the number of found ids.
            TotalResults = totalResults;
        }

        public static NSearchResult Create(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults)
        {
            return new NSearchResult(searchDefinitionId, found, totalResults);
        }

        public Guid SearchDefinitionId { get; }
        public IEnumerable<Guid> Found => _found;
        public long TotalResults { get; }
    }
}
