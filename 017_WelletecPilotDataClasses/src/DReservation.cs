using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Licences of one product set aside for org units of a database. Tags match the stored
    /// format read by the update scripts and must not be renumbered.
    /// </summary>
    [ProtoContract]
    public class DReservation
    {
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

        /// <summary>
        /// True for a reservation on positions, false for one on departments.
        /// </summary>
        [ProtoMember(6)]
        public bool IsLastLeaf { get; set; }

        [ProtoMember(7)]
        public Guid LicenseId { get; set; }

        [ProtoMember(8)]
        public List<int> OrganisationUnitIds { get; set; }

        [ProtoMember(9)]
        public Guid Id { get; set; }

        /// <summary>
        /// Two reservations are the same reservation when their ids match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DReservation other))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            return Id == other.Id;
        }

        /// <summary>
        /// Uses only Id, like Equals, so equal reservations hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
