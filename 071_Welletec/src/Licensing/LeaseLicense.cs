/*
 * Grants leases for a license that has no expiry date: validity is fixed at DateTime.MinValue,
 * setting it does nothing, and it never reports itself expired. AcquireAsync validates the request
 * and forwards a store request to the base class's AcquireStoreAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LicenseCoreShared.gRPC;

namespace Licensing {
    internal class LeaseLicense : LicenseBase {
        private const int LeaseCount = 5;
        private const int GrpcLockCount = 2;

        public LeaseLicense(LicenseData licenseData, bool isRequiredLicense, ILicenseLeaseStore client) : base(licenseData, isRequiredLicense, client) {
        }

        public override DateTime Validity => DateTime.MinValue;

        protected override void SetValidity(DateTime validity) { }

        public override bool IsExpired() => false;

        public override Task<LicenseLease> AcquireAsync(LicenseAcquireRequest request, CancellationToken cancellationToken = default(CancellationToken)) {
            if (request == null) throw new ArgumentNullException(TextResources.GetString28());
            ThrowIfCorrupted();
            // Types 90 and 91 are refused with the same exception and count as unsupported types,
            // even if Supports accepts them.
            if (!Supports(request.LicenseType)) throw new OverflowLicenseCountException(request.LicenseType, 0, typeof(LeaseLicense));
            switch (request.LicenseType) {
                case 90:
                case 91:
                    throw new OverflowLicenseCountException(request.LicenseType, 0, typeof(LeaseLicense));
            }
            // Only type 103 carries a lock count, here 2; every other type passes null.
            int? num = request.LicenseType == 103 ? GrpcLockCount : (int?)null;
            return AcquireStoreAsync(new LeaseAcquireStoreRequest(Id, request.LicenseType, null, num, 5, null, 0, request.LeaseOwner), cancellationToken);
        }

        public override IReadOnlyCollection<int> GetLicenseCodes() {
            // Each call returns a new array.
            return new[] {102, 101, 100, 103};
        }
    }
}
