using System;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared;
using Licensing2;

namespace Licensing
{
    /// <summary>
    /// Picks the licence kind for loaded licence data. Order matters: no data gives the fallback
    /// licence, no licence body the free one, then trial wins over temporary and temporary over
    /// full. Free and trial licences keep their seats in their own in-process storage.
    /// </summary>
    internal sealed class LicenseContext
    {
        private readonly DateTime _executiveDate;
        private readonly IReservedProvider _reservedProvider;
        private readonly ILicenseStorage _licenseStorage;

        /// <summary>
        /// executiveDate is compared with ValidTo of full licences: a later date marks them
        /// corrupted.
        /// </summary>
        internal LicenseContext(DateTime executiveDate, IReservedProvider reservedProvider = null, ILicenseStorage licenseStorage = null)
        {
            _executiveDate = executiveDate;
            _reservedProvider = reservedProvider;
            _licenseStorage = licenseStorage;
        }

        internal IPilotLicense Create(LicenseData data, bool isCorrupted = false)
        {
            if (data == null)
                return new FallbackLicenseService(Guid.Empty);

            var license = data.License;
            // Linux hosts get their own free variant.
            if (license == null)
                return IsLinux()
                    ? new ReservationLicenseManager(data, isCorrupted)
                    : new SessionLicenseManager(data, isCorrupted);

            if (license.IsTrial)
                return new LicenseWithSessions(data, license, isCorrupted);

            if (license.IsTemporary)
                return new Licensing2.ExpiringLicense(data, license, _executiveDate, isCorrupted, _reservedProvider, _licenseStorage);

            return new Licensing2.ReservationLicense(data, license, _executiveDate, isCorrupted, _reservedProvider, _licenseStorage);
        }

        internal static bool IsFree(IPilotLicense license) =>
            license is SessionLicenseManager || license is ReservationLicenseManager;

        private static bool IsLinux() => Environment.OSVersion.Platform.Equals(PlatformID.Unix);
    }
}
