/*
 * Declares lease storage: acquiring from a LeaseAcquireStoreRequest that carries optional count
 * caps, releasing by lease id, and reading active leases and counts per license and type, per
 * license overall, or per reservation. GetActiveLeasesAsync returns each lease paired with its
 * owner record.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    public interface ILicenseLeaseStore
    {
        Task<LicenseLease> AcquireAsync(LeaseAcquireStoreRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<bool> ReleaseAsync(Guid leaseId, CancellationToken cancellationToken = default(CancellationToken));

        Task<IReadOnlyCollection<LeaseRecord>> GetActiveAsync(Guid licenseId, int licenseType);
        
        Task<IReadOnlyCollection<ActiveLeaseRecord>> GetActiveLeasesAsync(Guid licenseId, int licenseType, CancellationToken cancellationToken = default(CancellationToken));

        Task<int> GetCountAsync(Guid licenseId, int licenseType);

        Task<int> GetTotalCountAsync(Guid licenseId);

        Task<int> GetReservedCountAsync(Guid reservationId);
    }
}
