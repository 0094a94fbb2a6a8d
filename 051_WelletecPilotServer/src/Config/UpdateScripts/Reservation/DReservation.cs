/*
 * Reservation record read and written as XML in reservationSettings.xml, also marked for protobuf
 * with member tags 1 to 9. Equality depends only on Id. The hash starts from DatabaseId, then
 * multiplies by 397 and XORs in ProductId, Id and OrganisationUnitIds in turn.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.Server.Config.UpdateScripts.Reservation
{
    [ProtoContract]
    public class DReservation
    {
        /// <summary>
        /// Protobuf data stores these tag numbers rather than property names, so renumbering
        /// changes how existing data is read.
        /// </summary>
        [ProtoMember(1)]
        public Guid DatabaseId { get; set; }
        [ProtoMember(2)]
        public int ProductId { get; set; }
        [ProtoMember(3)]
        public int OrganisationUnitId { get; set; }
        [ProtoMember(4)]
        public int Amount { get; set; }
        [ProtoMember(5)]
        public string OrganisationUnitTitle { get; set; }
        [ProtoMember(6)]
        public bool IsLastLeaf { get; set; }
        [ProtoMember(7)]
        public Guid LicenseId { get; set; }
        [ProtoMember(8)]
        public List<int> OrganisationUnitIds { get; set; }
        [ProtoMember(9)]
        public Guid Id { get; set; }
        public override bool Equals(object obj)
        {
            var other = obj as DReservation;
            if (other == null) return false;
            if (ReferenceEquals(other, this)) return true;

            return Id == other.Id;
        }

        public override int GetHashCode()
        {
            int hash = DatabaseId.GetHashCode();
            hash = (hash * 397) ^ ProductId;
            hash = (hash * 397) ^ Id.GetHashCode();
            hash = (hash * 397) ^ OrganisationUnitIds.GetHashCode();
            return hash;
        }
    }
}
