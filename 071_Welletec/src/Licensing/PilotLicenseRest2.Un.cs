/*
 * A placeholder license for when no license data exists. It reports itself corrupted and supports
 * no type. It throws on any acquisition. It answers release, counts, records and codes with
 * completed empty results, so it never touches a lease store.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LicenseCoreShared.gRPC;
using JsonConverter = Welletec.Pilot.JsonConverter;

namespace Licensing
{
    internal class EmptyLicense : IPilotLicense2
    {
        internal EmptyLicense(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public DateTime Validity => default;

        public bool IsCorrupted() => true;

        public bool Supports(int licenseType) => false;

        public Task<LicenseLease> AcquireAsync(LicenseAcquireRequest request, CancellationToken ct = default)
            => throw new JsonConverter.LicenseException(TextResources.GetString19());

        /// <summary>
        /// Completes at once. The lease is not inspected, so even a null lease is accepted.
        /// </summary>
        public Task ReleaseAsync(LicenseLease lease, CancellationToken ct = default)
            => Task.FromResult(false);

        public Task<int> GetConsumedCountAsync(int licenseType)
            => Task.FromResult(0);

        public Task<IReadOnlyCollection<LeaseRecord>> GetConsumedAsync(int licenseType)
            => Task.FromResult((IReadOnlyCollection<LeaseRecord>)Array.Empty<LeaseRecord>());

        public IReadOnlyCollection<int> GetLicenseCodes() => Array.Empty<int>();

        /// <summary>
        /// Null data, with the expired and corrupted flags both true, in LicenseBase's argument
        /// order.
        /// </summary>
        public LicenseDataEx GetLicenseData() => new LicenseDataEx(null, true, true);
    }
}
