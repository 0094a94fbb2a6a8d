/*
 * Protobuf-serialized reservation record. Each ProtoMember number fixes the field's tag in the
 * binary form, so renumbering or reusing a tag breaks data already stored.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts.Config
{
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

		[ProtoMember(6)]
		public bool IsLastLeaf { get; set; }

        [ProtoMember(7)]
        public Guid LicenseId { get; set; }

        [ProtoMember(8)]
        public List<int> OrganisationUnitIds { get; set; }

        [ProtoMember(9)]
        public Guid Id { get; set; }

        /// <summary>
        /// Two reservations are equal when their Id values match and all other fields are ignored.
        /// A null or non-DReservation argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var d = obj as DReservation;
            if (d == null)
            {
                return false;
            }

            if (ReferenceEquals(d, this))
            {
                return true;
            }

            return Id == d.Id;
        }

        /// <summary>
        /// Combines four fields with the multiply-by-397-and-XOR pattern. OrganisationUnitIds
        /// contributes the list's reference hash, not a hash of its contents.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = DatabaseId.GetHashCode();
            hashCode = (hashCode*397) ^ ProductId;
            hashCode = (hashCode*397) ^ Id.GetHashCode();
            hashCode = (hashCode*397) ^ OrganisationUnitIds.GetHashCode();

            return hashCode;
        }
    }
}
