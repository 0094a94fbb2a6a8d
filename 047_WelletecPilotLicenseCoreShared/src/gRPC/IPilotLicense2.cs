/*
 * Describes a single license: id, validity, corruption flag, supported types, lease acquire and
 * release, per-type consumption queries, codes and data. Unlike ILicenseCatalog's methods, its
 * consumption methods take no license id, since the instance is itself one license.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    public interface IPilotLicense2
    {
        Guid Id { get; }
        
        DateTime Validity { get; }
        
        bool IsCorrupted();
        
        bool Supports(int licenseType);
        
        Task<LicenseLease> AcquireAsync(LicenseAcquireRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task ReleaseAsync(LicenseLease lease, CancellationToken cancellationToken = default(CancellationToken));

        Task<int> GetConsumedCountAsync(int licenseType);
        
        Task<IReadOnlyCollection<LeaseRecord>> GetConsumedAsync(int licenseType);

        IReadOnlyCollection<int> GetLicenseCodes();

        LicenseDataEx GetLicenseData();
    }
}
