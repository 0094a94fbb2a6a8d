/*
 * Wraps another ILicenseHolder and sends every call through one async reader-writer lock. Calls
 * that change license or session state (consume, release, add, remove) take the writer lock, and
 * queries take the reader lock. Many queries can run against the inner holder at once, but a
 * change waits until no query or other change is in flight and then shuts them out while it runs.
 * The lock is held until the inner task completes, so it covers the whole asynchronous operation,
 * not just its start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.JsonConverter.PublicNamespace;
using Welletec.Pilot.LicenseCoreShared;
using Nito.AsyncEx;

namespace Hashing
{
    internal class LicenseHolderProxy : ILicenseHolder
    {
        private readonly ILicenseHolder holder;
        /// <summary>
        /// Created per proxy, so two proxies wrapping the same inner holder do not coordinate with
        /// each other.
        /// </summary>
        private readonly AsyncReaderWriterLock asyncLock;

        public LicenseHolderProxy(ILicenseHolder holder)
        {
            this.holder = holder;
            asyncLock = new AsyncReaderWriterLock();
        }

        public Task<(List<UserSession> consumedSessions, LicenseDataEx licenseData)> ConsumeAsync(UserSession session, List<ReservationRule> reservationRules = null) =>
            RunWithWriteLockAsync(() => holder.ConsumeAsync(session, reservationRules));

        public Task<bool> ReleaseAsync(Guid licenseGuid, int userId) =>
            RunWithWriteLockAsync(() => holder.ReleaseAsync(licenseGuid, userId));

        public Task<int> GetCurrentWorkplacesCountAsync(int licenseType) =>
            RunWithReadLockAsync(() => holder.GetCurrentWorkplacesCountAsync(licenseType));

        public Task<IReadOnlyList<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType, Guid guid) =>
            RunWithReadLockAsync(() => holder.GetConsumedLicensesAsync(licenseType, guid));

        public Task<int> GetConsumedCountAsync(int licenseType, Guid licenseGuid) =>
            RunWithReadLockAsync(() => holder.GetConsumedCountAsync(licenseType, licenseGuid));

        public Task<List<int>> GetLicenseCodesAsync() => 
            RunWithReadLockAsync(() => holder.GetLicenseCodesAsync());

        public Task<List<int>> GetLicenseCodesAsync(Guid licenseGuid) =>
            RunWithReadLockAsync(() => holder.GetLicenseCodesAsync(licenseGuid));

        public Task<List<LicenseDataEx>> GetLicenseDataExAsync() =>
            RunWithReadLockAsync(() => holder.GetLicenseDataExAsync());

        public Task<List<byte[]>> GetLicenseDataAsync() => 
            RunWithReadLockAsync(() => holder.GetLicenseDataAsync());

        /// <summary>
        /// Treated as a query, so it can run alongside other readers but not during a consume,
        /// release, add or remove.
        /// </summary>
        public Task CheckClientUpdatePermissionAsync() =>
            RunWithReadLockAsync(() => holder.CheckClientUpdatePermissionAsync());
        
        public Task AddLicenseAsync(Stream license, string type) =>
            RunWithWriteLockAsync(() => holder.AddLicenseAsync(license, type));

        public Task RemoveLicensesAsync() =>
            RunWithWriteLockAsync(() => holder.RemoveLicensesAsync());

        public Task RemoveLicenseAsync(Guid guid) =>
            RunWithWriteLockAsync(() => holder.RemoveLicenseAsync(guid));

        /// <summary>
        /// Awaiting func inside the using keeps the writer lock until the inner task finishes; if
        /// it throws, the lock is still released before the exception reaches the caller.
        /// </summary>
        private async Task RunWithWriteLockAsync(Func<Task> func)
        {
            using (await asyncLock.WriterLockAsync())
                await func();
        }

        /// <summary>
        /// Same as the non-generic writer path, passing the inner result back once the lock is
        /// released.
        /// </summary>
        private async Task<T> RunWithWriteLockAsync<T>(Func<Task<T>> func)
        {
            using (await asyncLock.WriterLockAsync())
                return await func();
        }

        /// <summary>
        /// Reader counterpart of the writer path: shared with other readers, but waits for any
        /// writer to finish first.
        /// </summary>
        private async Task RunWithReadLockAsync(Func<Task> func)
        {
            using (await asyncLock.ReaderLockAsync())
                await func();
        }

        private async Task<T> RunWithReadLockAsync<T>(Func<Task<T>> func)
        {
            using (await asyncLock.ReaderLockAsync())
                return await func();
        }
    }
}
