/*
 * Immutable rule reserving up to MaxCount of a product in one database under one license,
 * identified by ReservationId. Two rules are equal whenever their ReservationId values match,
 * whatever their other fields hold.
 */
using System;

namespace Welletec.Pilot.LicenseCoreShared
{
    public class ReservationRule
    {
        public ReservationRule(Guid dataBaseId, int maxCount, int productId, Guid licenseId, Guid reservationId)
        {
            DataBaseId = dataBaseId;
            MaxCount = maxCount;
            ProductId = productId;
            LicenseId = licenseId;
            ReservationId = reservationId;
        }

        public Guid DataBaseId { get; }

        public int MaxCount { get; }

        public int ProductId { get; }

        public Guid LicenseId { get; }

        public Guid ReservationId { get; }

        public override bool Equals(object other)
        {
            // The type pattern rejects null and any object that is not a ReservationRule, and
            // accepts subclasses.
            if (!(other is ReservationRule otherReservationRule))
                return false;

            return ReservationId.Equals(otherReservationRule.ReservationId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = DataBaseId.GetHashCode();
                hashCode = (hashCode*397) ^ ReservationId.GetHashCode();
                // MaxCount is not mixed into the hash.
                hashCode = (hashCode*397) ^ ProductId;
                hashCode = (hashCode*397) ^ LicenseId.GetHashCode();
                return hashCode;
            }
        }
    }
}
