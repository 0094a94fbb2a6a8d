/*
 * Declares value types and a store that tracks main license leases per session, grouped by login,
 * database name and license type. AcquireAsync receives callbacks to obtain and to return a
 * LicenseLease, and its result reports whether the self-identity limit is exceeded, which session
 * to evict, and the lease granted. The other members look up one session's lease, list the
 * sessions that share a lease within a group, and release a session's lease through the given
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared.gRPC;

namespace Welletec.Pilot.Server.Core.gRPC.Licenses
{
    public struct MainLicenseGroupKey
    {
        public string Login;

        public string DatabaseName;

        public int LicenseType;
    }

    public struct MainLicenseStoreAcquireResult
    {
        public bool IsSelfIdentityLimitExceeded;

        public Guid SessionIdToEvict;

        public LicenseLease Lease;
    }

    public interface IMainLicenseStore
    {
        Task<MainLicenseStoreAcquireResult> AcquireAsync(
            MainLicenseGroupKey groupKey,
            Guid sessionId,
            string selfIdentity,
            bool supportsMultipleSessions,
            Func<CancellationToken, Task<LicenseLease>> acquireLicense,
            Func<LicenseLease, CancellationToken, Task> releaseLicense,
            CancellationToken cancellationToken = default);

        Task<LicenseLease> GetSessionLeaseAsync(Guid sessionId, CancellationToken cancellationToken = default);

        Task<IReadOnlyCollection<Guid>> GetLeaseSessionIdsAsync(MainLicenseGroupKey groupKey, Guid leaseId, CancellationToken cancellationToken = default);

        Task ReleaseAsync(Guid sessionId, Func<LicenseLease, CancellationToken, Task> releaseLicense, CancellationToken cancellationToken = default);
    }
}
