/*
 * Protobuf-net answer to a geometry search: one list of hits together with the total count found.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DGeometrySearchResultAnswer
    {
        [ProtoMember(1)]
        public List<DGeometrySearchResultInfo> Found { get; set; }

        [ProtoMember(2)]
        public int TotalFound { get; set; }
    }
}
