/*
 * A reserved license that also expires. Acquisition is refused once ValidTo is earlier than local
 * time; otherwise it follows ReservedLicense's rule-based or product-based path. ApplyLicense
 * skips the build-time corruption check for temporary licenses.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LicenseCoreShared.gRPC;
using JsonConverter = Welletec.Pilot.JsonConverter;

namespace Licensing2
{
    internal class TemporaryLicense : ReservedLicense
    {
        internal TemporaryLicense(LicenseData licenseData, License license, bool isCorrupted, IReservedProvider reservedProvider, ILicenseLeaseStore leaseStore, DateTime assemblyLastModified)
            : base(licenseData, license, isCorrupted, reservedProvider, leaseStore, assemblyLastModified)
        {
        }

        public override async Task<LicenseLease> AcquireAsync(LicenseAcquireRequest request, System.Threading.CancellationToken ct = default)
        {
            // Runs before the base null check, so an expired license throws
            // OutOfDateLicenseException even for a null request.
            if (IsExpired())
                throw new JsonConverter.OutOfDateLicenseException(Validity);

            return await base.AcquireAsync(request, ct);
        }

        public override bool IsExpired()
        {
            // Same test as TrialLicense. It replaces ReservedLicense's never-expired answer.
            return Validity.CompareTo(DateTime.Now) < 0;
        }
    }
}
