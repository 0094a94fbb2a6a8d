/*
 * Declares catalog-wide license operations: acquiring and releasing a lease for a license type,
 * counting and listing consumed leases per license, and reading license codes, external data and
 * raw license bytes. A caller passes a LicenseAcquireRequest to AcquireAsync and hands the
 * returned LicenseLease back to ReleaseAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    public interface ILicenseCatalog
    {
        Task<LicenseLease> AcquireAsync(LicenseAcquireRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task ReleaseAsync(LicenseLease lease, CancellationToken cancellationToken = default(CancellationToken));

        Task<int> GetCurrentWorkplacesCountAsync(int licenseType);
        
        Task<IReadOnlyCollection<LeaseRecord>> GetConsumedAsync(int licenseType, Guid licenseId);
        
        Task<int> GetConsumedCountAsync(int licenseType, Guid licenseId);

        Task<IReadOnlyCollection<int>> GetLicenseCodesAsync();

        /// <summary>
        /// Narrows the code query to one license by its Guid; the parameterless overload takes no
        /// license filter.
        /// </summary>
        Task<IReadOnlyCollection<int>> GetLicenseCodesAsync(Guid licenseId);

        Task<LicenseDataEx> GetLicenseExternalDataAsync(Guid licenseId, CancellationToken cancellationToken = default(CancellationToken));

        Task<IReadOnlyCollection<LicenseDataEx>> GetLicenseExternalDataAsync();

        Task<IReadOnlyCollection<byte[]>> GetLicenseDataAsync();

        Task CheckClientUpdatePermissionAsync();
    }
}
