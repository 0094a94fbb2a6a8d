/*
 * Delete request identifying one reservation by its ReservationId Guid.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DReservationDeleteRequest
    {
        [ProtoMember(1)]
        public Guid ReservationId { get; set; }
    }
}
