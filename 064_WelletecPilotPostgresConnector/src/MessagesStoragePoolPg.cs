/*
 * Hands out message-storage readers and writers over one shared PostgreSQL data source. Writers
 * run under the semaphore, each inside a transaction that is committed only if the caller's action
 * completes; the semaphore is released in every case once it has been taken. Because the semaphore
 * starts with one free slot and each release follows a successful wait, only one writer, ordinary
 * or exclusive, runs at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector;

public partial class MessagesStoragePoolPg : IMessagesStoragePool
{
    private const int DEFAULT_LOCK_TIMEOUT = 120;
    private readonly SemaphoreSlim _exclusiveLocker = new(1, 1);
    /// <summary>
    /// Shared and exclusive writers both wait on this semaphore, so an exclusive writer runs only
    /// while no ordinary writer holds it, and the other way round.
    /// </summary>
    private readonly SemaphoreSlim _locker = new(1, 15);

    private readonly NpgsqlDataSource _dataSource;
    private readonly TimeSpan _writeLockTimeout;

    public MessagesStoragePoolPg(NpgsqlDataSource dataSource)
    {
        _dataSource = dataSource;
        // Converts the 120 second constant into the wait time used by both writer methods.
        _writeLockTimeout = TimeSpan.FromSeconds(DEFAULT_LOCK_TIMEOUT);
    }

    /// <summary>
    /// Each access builds a new reader; it shares the data source but no connection.
    /// </summary>
    public IMessageStorageReader Reader =>
        new MessageStorageReaderPg(_dataSource);

    public Task<T> UseWriterAsync<T>(Func<IMessageStorage, IJournalStorage, Task<T>> action)
    {
        throw new NotImplementedException("Use UseWriterAsync without logger for messages write actions");
    }

    public async Task<T> UseWriterAsync<T>(Func<IMessageStorage, Task<T>> action)
    {
        // On timeout a TimeoutException is thrown before the try block, so no release happens for
        // a slot that was never taken.
        if (! await _locker.WaitAsync(_writeLockTimeout).ConfigureAwait(false))
            throw new TimeoutException("storage write lock");
        try
        {
            using var writer = new MessageStoragePg(_dataSource);
            using var transaction = await writer.BeginTransactionAsync();
            var result = await action(writer);
            // If the action throws, CommitAsync is skipped; the transaction is disposed before the
            // writer, in reverse order of the using declarations.
            await transaction.CommitAsync();
            return result;
        }
        finally
        {
            _locker.Release();
        }
    }

    public async Task<T> UseExclusiveWriterAsync<T>(Func<IMessageStorage, Task<T>> action)
    {
        // Same wait as UseWriterAsync, on the same semaphore and with the same timeout.
        if (! await _locker.WaitAsync(_writeLockTimeout).ConfigureAwait(false))
            throw new TimeoutException("storage write lock");
        try
        {
            using var writer = new MessageStoragePg(_dataSource);
            using var transaction = await writer.BeginTransactionAsync();
            var result = await action(writer);
            await transaction.CommitAsync();
            return result;
        }
        finally
        {
            _locker.Release();
        }
    }

    public Task<T> UseJournalWriterAsync<T>(Func<IJournalStorage, Task<T>> action)
    {
        throw new NotImplementedException();
    }

    public void Dispose()
    {
    }
}
