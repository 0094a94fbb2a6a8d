/*
 * Copies a geometry search result record into an immutable object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Entries found by one geometry search.
    /// </summary>
    public class NGeometrySearchResult : INGeometrySearchResult
    {
        private readonly IReadOnlyList<INGeometrySearchResultInfo> _found;

        public NGeometrySearchResult(DGeometrySearchResult source)
        {
            SearchDefinitionId = source.SearchDefinitionId;
            // Each entry is cast, not wrapped, and ToList runs the casts at construction, so an
            // entry that does not implement the interface throws here.
            _found = source.Found.Select(f => (INGeometrySearchResultInfo)f).ToList();
        }

        public Guid SearchDefinitionId { get; }
        public IEnumerable<INGeometrySearchResultInfo> Found => _found;
    }
}
