/*
 * Holds the hits of one geometry search, keyed by its search definition id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DGeometrySearchResult : INGeometrySearchResult
    {
        public DGeometrySearchResult()
        {
            Found = new List<DGeometrySearchResultInfo>();
        }

        [ProtoMember(1)]
        public Guid SearchDefinitionId { get; set; }

        [ProtoMember(2)]
        public List<DGeometrySearchResultInfo> Found { get; }

        /// <summary>
        /// Returns the same list; IEnumerable covariance lets it pass as interface items, and the
        /// debugger attribute hides this duplicate view.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<INGeometrySearchResultInfo> INGeometrySearchResult.Found => Found;
    }
}
