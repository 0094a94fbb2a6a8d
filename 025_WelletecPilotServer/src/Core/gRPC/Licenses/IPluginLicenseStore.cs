/*
 * Declares a store for plugin license leases keyed by session and license type. Acquiring and
 * releasing take callbacks that obtain or return a LicenseLease; AcquireAsync reports its outcome
 * as a bool, and ReleaseAllAsync works on a whole session without naming a license type. Every
 * call accepts an optional cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared.gRPC;

namespace Welletec.Pilot.Server.Core.gRPC.Licenses
{
    public interface IPluginLicenseStore
    {
        Task<bool> AcquireAsync(
            Guid sessionId,
            int licenseType,
            Func<CancellationToken, Task<LicenseLease>> acquireLicense,
            Func<LicenseLease, CancellationToken, Task> releaseLicense,
            CancellationToken cancellationToken = default);

        Task ReleaseAsync(
            Guid sessionId,
            int licenseType,
            Func<LicenseLease, CancellationToken, Task> releaseLicense,
            CancellationToken cancellationToken = default);

        Task ReleaseAllAsync(
            Guid sessionId,
            Func<LicenseLease, CancellationToken, Task> releaseLicense,
            CancellationToken cancellationToken = default);
    }
}
