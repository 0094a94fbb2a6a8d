/*
 * Immutable handle to an acquired lease, with value equality over lease id, license id and type.
 */
using System;

namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    public sealed class LicenseLease
    {
        public LicenseLease(Guid leaseId, Guid licenseId, int licenseType)
        {
            LeaseId = leaseId;
            LicenseId = licenseId;
            LicenseType = licenseType;
        }

        public Guid LeaseId { get; }

        public Guid LicenseId { get; }

        public int LicenseType { get; }

        private bool Equals(LicenseLease other)
        {
            return LeaseId.Equals(other.LeaseId) && LicenseId.Equals(other.LicenseId) && LicenseType == other.LicenseType;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            // A null obj, or one of another type, fails the cast and returns false.
            var other = obj as LicenseLease;
            if (other == null)
                return false;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // unchecked makes the multiply-by-397 and XOR steps wrap on overflow rather than
            // throw, even in a checked build; hashing the same three fields that Equals compares
            // keeps equal leases hashing alike.
            unchecked
            {
                var hashCode = LeaseId.GetHashCode();
                hashCode = (hashCode * 397) ^ LicenseId.GetHashCode();
                hashCode = (hashCode * 397) ^ LicenseType;
                return hashCode;
            }
        }
    }
}
