/*
 * A fieldless request, and a response listing reservations, initialized empty so that no entries
 * deserialize to an empty list.
 */
using System.Collections.Generic;
using ProtoBuf;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DReservationsRequest
    {
    }

    [ProtoContract]
    public sealed class DReservationsResponse
    {
        [ProtoMember(1)]
        public List<DReservation> Reservations { get; set; } = new List<DReservation>();
    }
}
