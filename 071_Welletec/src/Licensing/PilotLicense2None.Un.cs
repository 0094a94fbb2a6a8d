/*
 * A license with no expiry and no reservations. It grants leases only for the fixed codes in
 * GetLicenseCodes and sends the store a limit of FreeLeaseLimit. It never calls SetValidity with
 * effect and reports itself as never expired. Requests are checked for null, then corruption, then
 * the allowed type, in that order, before the store is called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LicenseCoreShared.gRPC;
using JsonConverter = Welletec.Pilot.JsonConverter;

namespace Licensing
{
    internal sealed class FreeLicense : LicenseBase
    {
        /// <summary>
        /// Sent to the store as the limit on each acquisition request.
        /// </summary>
        private const int FreeLeaseLimit = 2;

        public FreeLicense(LicenseData licenseData, bool isCorrupted, ILicenseLeaseStore leaseStore) :
            base(licenseData, isCorrupted, leaseStore)
        {
        }

        /// <summary>
        /// Validity is fixed and SetValidity discards values, so this license never carries an
        /// expiry date.
        /// </summary>
        public override DateTime Validity => DateTime.MinValue;

        protected override void SetValidity(DateTime value)
        {
        }

        public override bool IsExpired() => false;

        public override Task<LicenseLease> AcquireAsync(LicenseAcquireRequest request, System.Threading.CancellationToken ct = default)
        {
            if (request == null)
                throw new ArgumentNullException(TextResources.GetString28());

            ThrowIfCorrupted();

            // Supports uses the base default. Any type outside 100–103 fails here with a count of
            // 0.
            if (!Supports(request.LicenseType))
                throw new JsonConverter.OverflowLicenseCountException(request.LicenseType, 0, typeof(FreeLicense));

            if (request.LicenseType > 500)
                throw new JsonConverter.OverflowLicenseCountException(request.LicenseType, 0, typeof(FreeLicense));

            if (request.LicenseType == 90 || request.LicenseType == 91)
                throw new JsonConverter.OverflowLicenseCountException(request.LicenseType, 0, typeof(FreeLicense));

            // Forwards no reservation id, FreeLeaseLimit as the only limit, and an amount of 0,
            // along with the caller's owner.
            return AcquireStoreAsync(new LeaseAcquireStoreRequest(
                    Id,
                    request.LicenseType,
                    null,
                    null,
                    FreeLeaseLimit,
                    null,
                    0,
                    request.LeaseOwner),
                ct);
        }

        /// <summary>
        /// Builds a new array on each call, and Supports calls this every time.
        /// </summary>
        public override IReadOnlyCollection<int> GetLicenseCodes()
            => new int[] { 102, 101, 100, 103 };
    }
}
