/*
 * Protobuf contract for a lease owner, carrying the owning LeaseId plus session, login and
 * database; tags 1 to 4 fix the wire layout.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    [ProtoContract]
    public sealed class LeaseOwnerRecord
    {
        [ProtoMember(1)]
        public Guid LeaseId { get; set; }

        [ProtoMember(2)]
        public Guid SessionId { get; set; }

        [ProtoMember(3)]
        public string Login { get; set; }

        [ProtoMember(4)]
        public string DatabaseName { get; set; }
    }
}
