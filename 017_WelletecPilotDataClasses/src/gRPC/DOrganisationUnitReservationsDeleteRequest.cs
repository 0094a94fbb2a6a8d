/*
 * Delete request scoped by a DatabaseId Guid and an integer OrganisationUnitId, at tags 1 and 2.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DOrganisationUnitReservationsDeleteRequest
    {
        [ProtoMember(1)]
        public Guid DatabaseId { get; set; }

        [ProtoMember(2)]
        public int OrganisationUnitId { get; set; }
    }
}
