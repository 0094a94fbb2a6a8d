/*
 * Protobuf contract for one lease: id, license, type, optional reservation and creation time;
 * changing tags 1 to 5 breaks data serialized under them.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    [ProtoContract]
    public sealed class LeaseRecord
    {
        [ProtoMember(1)]
        public Guid LeaseId { get; set; }

        [ProtoMember(2)]
        public Guid LicenseId { get; set; }

        [ProtoMember(3)]
        public int LicenseType { get; set; }

        [ProtoMember(4)]
        public Guid? ReservationId { get; set; }

        [ProtoMember(5)]
        public DateTime CreatedUtc { get; set; }
    }
}
