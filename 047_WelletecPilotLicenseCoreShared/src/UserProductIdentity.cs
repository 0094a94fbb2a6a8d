/*
 * Immutable key naming a user of one license type in one database under one license id. Equality
 * needs the exact same runtime type and equal LicenseType, DatabaseId, UserName and LicenseId.
 * UserName is compared ordinally and is case-sensitive. ReservationId is carried but left out of
 * both Equals and GetHashCode, so identities that differ only in reservation are equal.
 */
using System;

namespace Welletec.Pilot.LicenseCoreShared
{
    public class UserProductIdentity
    {
        public int LicenseType { get; }

        public Guid DatabaseId { get; }

        public string UserName { get; }

        public Guid? ReservationId { get; }

        public Guid LicenseId { get; }


        public UserProductIdentity(int licenseType, Guid databaseId, string userName, Guid? reservationId, Guid licenseId)
        {
            LicenseType = licenseType;
            DatabaseId = databaseId;
            UserName = userName;
            ReservationId = reservationId;
            LicenseId = licenseId;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check keeps a subclass instance from ever equalling a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((UserProductIdentity) obj);
        }

        protected bool Equals(UserProductIdentity other)
        {
            return LicenseType == other.LicenseType && DatabaseId.Equals(other.DatabaseId) && string.Equals(UserName, other.UserName)
                   && LicenseId == other.LicenseId;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = LicenseType;
                hashCode = (hashCode*397) ^ DatabaseId.GetHashCode();
                hashCode = (hashCode*397) ^ LicenseId.GetHashCode();
                hashCode = (hashCode*397) ^ (UserName != null ? UserName.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
