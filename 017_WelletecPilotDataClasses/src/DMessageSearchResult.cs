/*
 * Protobuf-net result of a message search: the ids found and a 64-bit total result count.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DMessageSearchResult
    {
        [ProtoMember(1)]
        public List<Guid> Found { get; set; }

        [ProtoMember(2)]
        public long TotalResults { get; set; }
    }
}
