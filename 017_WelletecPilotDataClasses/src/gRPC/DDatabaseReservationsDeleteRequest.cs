/*
 * Request contract carrying only a DatabaseId Guid, at protobuf field tag 1.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DDatabaseReservationsDeleteRequest
    {
        [ProtoMember(1)]
        public Guid DatabaseId { get; set; }
    }
}
