/*
 * Keeps an expiry date and a set of product codes for licenses built from a License record.
 * Subclasses call ApplyLicense from their constructor; it sets the validity, may flag the license
 * corrupted, and replaces the code set. Supports, GetLicenseCodes and GetConsumedCountAsync all
 * read that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LicenseCoreShared.gRPC;

namespace Licensing
{
    internal abstract class ExpiringLicense : LicenseBase
    {
        /// <summary>
        /// GetConsumedCountAsync returns this for an unsupported type and does not query the lease
        /// store.
        /// </summary>
        internal const int InvalidCount = -1;

        protected DateTime assemblyTime;
        private DateTime validity;
        protected HashSet<int> licenseCodes = new HashSet<int>();

        protected ExpiringLicense(LicenseData licenseData, bool isCorrupted, ILicenseLeaseStore leaseStore)
            : base(licenseData, isCorrupted, leaseStore)
        {
        }

        public override DateTime Validity => validity;

        protected override void SetValidity(DateTime value)
        {
            validity = value;
        }

        public override bool Supports(int licenseType)
        {
            return licenseCodes.Contains(licenseType);
        }

        public override async Task<int> GetConsumedCountAsync(int licenseType)
        {
            if (!Supports(licenseType))
                return InvalidCount;

            return await base.GetConsumedCountAsync(licenseType);
        }

        public override IReadOnlyCollection<int> GetLicenseCodes()
        {
            // Returns a new array, so callers cannot change the set that Supports reads.
            return licenseCodes.ToArray();
        }

        protected void ApplyLicense(License license)
        {
            if (license == null)
                throw new ArgumentNullException(TextResources.GetString33());
            SetValidity(license.ValidTo);

            // A non-temporary license whose ValidTo is earlier than assemblyTime gets flagged.
            // assemblyTime must be set before this call. If it is left at default(DateTime), the
            // comparison can never be positive.
            if (!isCorrupted && !license.IsTemporary)
                isCorrupted = assemblyTime.CompareTo(Validity) > 0;

            // Products that share a code collapse into one entry here.
            licenseCodes = new HashSet<int>(license.Products.Select(p => p.LicenseCode));
        }
    }
}
