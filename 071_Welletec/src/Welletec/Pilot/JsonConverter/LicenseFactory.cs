/*
 * Turns parsed licence data into a licence object of the matching kind. No data yields an empty
 * null licence, data without a licence body yields a free kind, and a body yields trial, temporary
 * or full, tested in that order.
 */
using System;
using System.Runtime.InteropServices;
using Welletec.Pilot.LicenseCoreShared;
// The licence kinds stand in Licensing and Licensing2 under these names.
using Null = Licensing.FallbackLicenseService;
using LinuxFree = Licensing2.ReservationLicenseManager;
using Free = Licensing2.SessionLicenseManager;
using Trial = Licensing2.LicenseWithSessions;
using FullTemporary = Licensing2.ExpiringLicense;
using Full = Licensing2.ReservationLicense;

namespace Welletec.Pilot.JsonConverter;

/// <summary>
/// The execution date, reservation provider and storage reach only the temporary and full kinds.
/// </summary>
internal sealed class LicenseFactory(DateTime executiveDate, IReservedProvider? reservedProvider = null, ILicenseStorage? licenseStorage = null)
{
    internal IPilotLicense Create(LicenseData? data, bool isCorrupted = false)
    {
        if (data is null) //no one license found
            return new Null(Guid.Empty);

        var license = data.License;
        if (data.License == null)
        {
            // On platforms reported as Unix the free kind is the reservation-based one.
            if (IsLinux())
                return new LinuxFree(data, isCorrupted, null);

            return new Free(data, isCorrupted, null);
        }

        // Trial is tested before temporary, so data flagged as both becomes a trial licence.
        if (license.IsTrial)
            return new Trial(data, license, isCorrupted, null);

        if (license.IsTemporary)
            return new FullTemporary(data, license, executiveDate, isCorrupted, reservedProvider, licenseStorage);

        return new Full(data, license, executiveDate, isCorrupted, reservedProvider, licenseStorage);
    }

    private static bool IsLinux() => Environment.OSVersion.Platform.Equals(PlatformID.Unix);
}
