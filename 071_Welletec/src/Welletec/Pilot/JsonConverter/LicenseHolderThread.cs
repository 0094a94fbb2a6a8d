/*
 * Wraps another ILicenseHolder so that each call runs under one shared async reader-writer lock.
 * Calls that change licences or consumption take the writer lock, and read-only queries take the
 * reader lock. The inner holder is reached only through the four lock helpers, and the lock is
 * held until the inner task finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.JsonConverter.PublicNamespace;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.JsonConverter;

internal class LicenseHolderThread : ILicenseHolder
{
    private readonly ILicenseHolder _licenseHolder;
    /// <summary>
    /// Each wrapper has its own lock, so two wrappers around the same holder would not exclude each
    /// other.
    /// </summary>
    private readonly AsyncReaderWriterLock _locker;

    public LicenseHolderThread(ILicenseHolder licenseHolder)
    {
        _licenseHolder = licenseHolder;
        _locker = new AsyncReaderWriterLock();
    }

    /// <summary>
    /// Consuming and releasing change session counts, so they take the writer lock even though they
    /// return data.
    /// </summary>
    public Task<(List<UserSession>? Sessions, bool IsNew)> ConsumeAsync(UserSession userSession, List<ReservationRule>? reservationRules = null)
    {
        return SafeSetAsync(() => _licenseHolder.ConsumeAsync(userSession, reservationRules));
    }

    public Task<bool> ReleaseAsync(Guid sessionId, int licenseType)
    {
        return SafeSetAsync(() => _licenseHolder.ReleaseAsync(sessionId, licenseType));
    }

    public Task<int> GetCurrentWorkplacesCountAsync(int licenseType)
    {
        return SafeGetAsync(() => _licenseHolder.GetCurrentWorkplacesCountAsync(licenseType));
    }

    public Task<IReadOnlyList<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType, Guid licenseId)
    {
        return SafeGetAsync(() => _licenseHolder.GetConsumedLicensesAsync(licenseType, licenseId));
    }

    public Task<int> GetConsumedCountAsync(int licenseType, Guid licenseId)
    {
        return SafeGetAsync(() => _licenseHolder.GetConsumedCountAsync(licenseType, licenseId));
    }
    
    public Task<List<int>> GetLicenseCodesAsync()
    {
        return SafeGetAsync(() => _licenseHolder.GetLicenseCodesAsync());
    }
    
    public Task<List<int>> GetLicenseCodesAsync(Guid licenseId)
    {
        return SafeGetAsync(() => _licenseHolder.GetLicenseCodesAsync(licenseId));
    }

    public Task<List<LicenseDataEx>> GetLicenseDataExAsync()
    {
        return SafeGetAsync(() => _licenseHolder.GetLicenseDataExAsync());
    }

    public Task<List<byte[]>> GetLicenseDataAsync()
    {
        return SafeGetAsync(() => _licenseHolder.GetLicenseDataAsync());
    }

    /// <summary>
    /// Only reads state, though the inner call may throw, so it shares the reader lock with the
    /// other queries.
    /// </summary>
    public Task CheckClientUpdatePermissionAsync()
    {
        return SafeGetAsync(() => _licenseHolder.CheckClientUpdatePermissionAsync());
    }

    public Task AddLicenseAsync(Stream licenseStream, string name)
    {
        return SafeSetAsync(() => _licenseHolder.AddLicenseAsync(licenseStream, name));
    }

    public Task RemoveLicensesAsync()
    {
        return SafeSetAsync(() => _licenseHolder.RemoveLicensesAsync());
    }

    public Task RemoveLicenseAsync(Guid id)
    {
        return SafeSetAsync(() => _licenseHolder.RemoveLicenseAsync(id));
    }

    /// <summary>
    /// The using block releases the lock even when the inner task throws, and the exception still
    /// reaches the caller.
    /// </summary>
    private async Task<T> SafeSetAsync<T>(Func<Task<T>> setAction)
    {
        using (await _locker.WriterLockAsync())
        {
            return await setAction();
        }
    }

    private async Task SafeSetAsync(Func<Task> setAction)
    {
        using (await _locker.WriterLockAsync())
        {
            await setAction();
        }
    }

    /// <summary>
    /// The lock is held across the await, so a writer waits until every running query has finished.
    /// </summary>
    private async Task<T> SafeGetAsync<T>(Func<Task<T>> getAction)
    {
        using (await _locker.ReaderLockAsync())
        {
            return await getAction();
        }
    }

    private async Task SafeGetAsync(Func<Task> getAction)
    {
        using (await _locker.ReaderLockAsync())
        {
            await getAction();
        }
    }
}
