/*
 * Protobuf-serializable message identifying an invalidated session by its id and its gRPC session
 * kind.
 */
using System;
using Welletec.Pilot.Server.Core.gRPC;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector
{
    [ProtoContract]
    public class SessionInvalidatedNotification
    {
        [ProtoMember(1)]
        public GrpcSessionKind SessionKind { get; set; }

        [ProtoMember(2)]
        public Guid SessionId { get; set; }
    }
}
