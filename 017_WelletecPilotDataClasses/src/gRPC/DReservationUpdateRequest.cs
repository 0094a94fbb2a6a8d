/*
 * Update request carrying one reservation at tag 1, paired with a response that has no fields.
 */
using ProtoBuf;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DReservationUpdateRequest
    {
        [ProtoMember(1)]
        public DReservation Reservation { get; set; }
    }

    [ProtoContract]
    public sealed class DReservationUpdateResponse
    {
    }
}
