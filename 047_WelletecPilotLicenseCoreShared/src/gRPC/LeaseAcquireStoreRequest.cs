/*
 * Immutable arguments for ILicenseLeaseStore.AcquireAsync: license, type, optional reservation,
 * optional count caps, reserved quota and optional owner, stored without validation.
 */
using System;

namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    public sealed class LeaseAcquireStoreRequest
    {
        /// <summary>
        /// Only licenseId, licenseType and reservationId are required; each cap defaults to null,
        /// reservedQuota to 0 and leaseOwner to null, so a call site names just the limits it uses.
        /// </summary>
        public LeaseAcquireStoreRequest(
            Guid licenseId,
            int licenseType,
            Guid? reservationId,
            int? maxTypeCount = null,
            int? maxTotalCount = null,
            int? maxReservationCount = null,
            int reservedQuota = 0,
            LeaseOwner leaseOwner = null)
        {
            LicenseId = licenseId;
            LicenseType = licenseType;
            ReservationId = reservationId;
            MaxTypeCount = maxTypeCount;
            MaxTotalCount = maxTotalCount;
            MaxReservationCount = maxReservationCount;
            ReservedQuota = reservedQuota;
            LeaseOwner = leaseOwner;
        }

        public Guid LicenseId { get; }
        public int LicenseType { get; }
        public Guid? ReservationId { get; }
        public int? MaxTypeCount { get; }
        public int? MaxTotalCount { get; }
        public int? MaxReservationCount { get; }
        public int ReservedQuota { get; }
        public LeaseOwner LeaseOwner { get; }
    }
}
