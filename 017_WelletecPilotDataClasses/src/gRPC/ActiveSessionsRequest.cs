/*
 * A fieldless request and a response listing DActiveClientSession entries, whose list starts empty
 * so a response with none arrives as an empty list rather than null.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{

    [ProtoContract]
    public sealed class DActiveSessionsRequest
    {
    }

    [ProtoContract]
    public sealed class DActiveSessionsResponse
    {
        [ProtoMember(1)]
        public List<DActiveClientSession> Sessions { get; set; } = new List<DActiveClientSession>();
    }
}
