/*
 * Search result for INSearchResult: the search definition id, found ids and a separate 64-bit
 * total count.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DSearchResult : INSearchResult
    {
        [ProtoMember(1)]
        public Guid SearchDefinitionId { get; set; }

        [ProtoMember(2)]
        public IEnumerable<Guid> Found { get; set; }

        [ProtoMember(3)]
        public long TotalResults { get; set; }
    }
}
