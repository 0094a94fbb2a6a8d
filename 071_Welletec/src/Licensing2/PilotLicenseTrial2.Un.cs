/*
 * A trial license. It expires when its ValidTo passes local time and grants leases without limits
 * or an amount. Its construction applies the License record through ExpiringLicense. Acquisition
 * checks, in order, a zero type, expiry, and support, then forwards the rule's reservation id to
 * the store.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LicenseCoreShared.gRPC;
using Licensing;
using JsonConverter = Welletec.Pilot.JsonConverter;

namespace Licensing2
{
    internal sealed class TrialLicense : Licensing.ExpiringLicense
    {
        internal TrialLicense(LicenseData licenseData, License license, bool isCorrupted, ILicenseLeaseStore leaseStore)
            : base(licenseData, isCorrupted, leaseStore)
        {
            // Checked here as well as in ApplyLicense, so a null license fails with this class's
            // own message.
            if (license == null)
                throw new ArgumentNullException(TextResources.GetString40());

            // assemblyTime is never set for trials, so ApplyLicense's build-time comparison cannot
            // flag a trial as corrupted.
            ApplyLicense(license);
        }

        public override Task<LicenseLease> AcquireAsync(LicenseAcquireRequest request, System.Threading.CancellationToken ct = default)
        {
            if (request == null)
                throw new ArgumentNullException(TextResources.GetString28());

            int t = request.LicenseType;

            // Type 0 is rejected before expiry, so even an expired trial reports this error for
            // it.
            if (t == 0)
                throw new JsonConverter.LicenseException(TextResources.GetString39());

            if (IsExpired())
                throw new JsonConverter.OutOfDateLicenseException(Validity);

            if (!Supports(t))
                throw new JsonConverter.OverflowLicenseCountException(t, 0, typeof(TrialLicense));

            // Only ReservationId is taken from the rule. Its license and product ids are not
            // compared here.
            return AcquireStoreAsync(new LeaseAcquireStoreRequest(
                    Id,
                    t,
                    GetReservationId(request.ReservationRule),
                    null,
                    null,
                    null,
                    0,
                    request.LeaseOwner),
                ct);
        }

        public override bool IsExpired()
        {
            // Example: ValidTo at 10:00 and DateTime.Now at 10:01 compares negative, so the trial
            // is expired.
            return Validity.CompareTo(DateTime.Now) < 0;
        }
    }
}
