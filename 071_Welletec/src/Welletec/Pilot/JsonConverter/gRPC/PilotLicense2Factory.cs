/*
 * Chooses which license object to build from LicenseData and hands each one the shared lease
 * store. Reserved and temporary licenses also get the reservation provider and the build time of
 * the executing assembly. The order of checks decides the kind: null data, then missing id or
 * License, then trial, then temporary, then reserved.
 */
using System;
using System.IO;
using System.Reflection;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LicenseCoreShared.gRPC;
using Licensing;
using Licensing2;

namespace Welletec.Pilot.JsonConverter.gRPC
{
    public sealed class PilotLicense2Factory : IPilotLicense2Factory
    {
        private readonly ILicenseLeaseStore leaseStore;
        private readonly IReservedProvider reservedProvider;
        private readonly DateTime assemblyLastModified;
        private readonly bool isLinux;

        public PilotLicense2Factory(ILicenseLeaseStore leaseStore, IReservedProvider reservedProvider)
        {
            this.leaseStore = leaseStore ?? throw new ArgumentNullException(TextResources.GetString26());
            this.reservedProvider = reservedProvider ?? throw new ArgumentNullException(TextResources.GetString27());
            // The file's last write time. Reserved and temporary licenses use it as assemblyTime,
            // and a non-temporary license whose ValidTo is earlier gets flagged corrupted.
            this.assemblyLastModified = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
            this.isLinux = IsLinux();
        }

        public IPilotLicense2 Create(LicenseData licenseData, bool isCorrupted)
        {
            if (licenseData == null)
            {
                // Null data yields a license that is always corrupted and never grants leases.
                return new EmptyLicense(Guid.Empty);
            }

            // An empty id or a missing License falls back to a free license, and the isCorrupted
            // argument is dropped.
            if (licenseData.Id == Guid.Empty || licenseData.License == null)
            {
                return CreateFree();
            }

            var license = licenseData.License;

            // Trial is tested first, so a License marked both trial and temporary becomes a
            // TrialLicense.
            if (license.IsTrial)
            {
                return new TrialLicense(licenseData, license, isCorrupted, leaseStore);
            }

            if (license.IsTemporary)
            {
                return new TemporaryLicense(licenseData, license, isCorrupted, reservedProvider, leaseStore, assemblyLastModified);
            }

            return new ReservedLicense(licenseData, license, isCorrupted, reservedProvider, leaseStore, assemblyLastModified);
        }

        public IPilotLicense2 CreateFree()
        {
            // Built fresh on each call, with an empty id and no License record.
            var freeLicense = new LicenseData(Guid.Empty, default, null, false, TextResources.GetString3(), null);

            // On a Unix platform, LeaseLicense is returned instead of FreeLicense.
            if (isLinux)
            {
                return new LeaseLicense(freeLicense, false, leaseStore);
            }

            return new FreeLicense(freeLicense, false, leaseStore);
        }

        private static bool IsLinux()
        {
            OperatingSystem os = Environment.OSVersion;
            // True whenever the runtime reports PlatformID.Unix, which can include Unix systems
            // other than Linux.
            return os.Platform.Equals(PlatformID.Unix);
        }
    }
}
