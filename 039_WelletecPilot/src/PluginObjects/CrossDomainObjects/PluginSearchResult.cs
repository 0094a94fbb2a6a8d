/*
 * Carries a search outcome as found ids, a total count and a result kind. Total is kept apart from
 * Result, which starts as an empty list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginSearchResult : MarshalByRefObject, ISearchResult
    {
        public PluginSearchResult()
        {
            Result = new List<Guid>();
        }

        public IEnumerable<Guid> Result { get; set; }

        public long Total { get; set; }

        public SearchResultKind Kind { get; set; }
    }
}
