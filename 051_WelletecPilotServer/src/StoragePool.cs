/*
 * Owns one reader, one writer and one journal writer, and serializes all writes to them with two
 * one-slot semaphores, one per writer. Callers pass a delegate that receives the writer or writers
 * inside a freshly begun transaction, and the transaction is committed only if the delegate
 * completes. Once acquired, each semaphore is released in every outcome. The combined overload
 * takes the storage lock first and then the journal lock, the same order Dispose uses.
 * Journal-only writes take just the journal lock, and Reader is never locked.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal abstract class StoragePool<TReader, TWriter, TJournalWriter> : IStoragePool<TReader, TWriter, TJournalWriter>
        where TReader : IDisposable
        where TWriter : ITransactionStorage, IDisposable
        where TJournalWriter : ITransactionStorage, IDisposable
    {
        /// <summary>
        /// Seconds, used when the constructor gets null: null gives 120 s, while 30 gives 30 s.
        /// </summary>
        private const int DEFAULT_LOCK_TIMEOUT = 120;
        private readonly TimeSpan _writeLockTimeout;
        private readonly SemaphoreSlim _locker = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _journalLocker = new SemaphoreSlim(1, 1);
        protected readonly TWriter _writer;
        protected readonly TJournalWriter _journalWriter;
        private bool _disposed;

        protected StoragePool(Func<TReader> readerFactory, Func<TWriter> writerFactory, Func<TJournalWriter> journalWriterFactory, int? writeLockTimeoutSeconds)
        {
            _writeLockTimeout = writeLockTimeoutSeconds.HasValue ? TimeSpan.FromSeconds(writeLockTimeoutSeconds.Value) : TimeSpan.FromSeconds(DEFAULT_LOCK_TIMEOUT);
            Reader = readerFactory();
            _writer = writerFactory();
            _journalWriter = journalWriterFactory();
        }

        public TReader Reader { get; }

        public async Task<T> UseWriterAsync<T>(Func<TWriter, TJournalWriter, Task<T>> action)
        {
            // A wait that times out throws instead of running the delegate, and nothing has to be
            // released because the slot was never taken.
            if (!await _locker.WaitAsync(_writeLockTimeout).ConfigureAwait(false))
                throw new TimeoutException("storage write lock");
            try
            {
                // The timeout applies to each lock on its own, so this overload can wait up to
                // twice the configured value, for example 240 s by default.
                if (!await _journalLocker.WaitAsync(_writeLockTimeout).ConfigureAwait(false))
                    throw new TimeoutException("journal write lock");
                try
                {
                    using (var transaction = await _writer.BeginTransactionAsync().ConfigureAwait(false))
                    using (var journalTransaction = await _journalWriter.BeginTransactionAsync().ConfigureAwait(false))
                    {
                        // If the delegate or the first commit throws, the later commits are
                        // skipped and both transaction objects are disposed by the using blocks.
                        var result = await action(_writer, _journalWriter).ConfigureAwait(false);
                        await transaction.CommitAsync().ConfigureAwait(false);
                        await journalTransaction.CommitAsync().ConfigureAwait(false);
                        return result;
                    }
                }
                finally
                {
                    _journalLocker.Release();
                }
            }
            finally
            {
                _locker.Release();
            }
        }

        public async Task<T> UseWriterAsync<T>(Func<TWriter, Task<T>> action)
        {
            if (!await _locker.WaitAsync(_writeLockTimeout).ConfigureAwait(false))
                throw new TimeoutException("storage write lock");
            try
            {
                using (var transaction = await _writer.BeginTransactionAsync().ConfigureAwait(false))
                {
                    var result = await action(_writer).ConfigureAwait(false);
                    await transaction.CommitAsync().ConfigureAwait(false);
                    return result;
                }
            }
            finally
            {
                _locker.Release();
            }
        }

        /// <summary>
        /// Takes the same single storage lock as UseWriterAsync; the journal lock is not taken.
        /// </summary>
        public Task<T> UseExclusiveWriterAsync<T>(Func<TWriter, Task<T>> action)
            => UseWriterAsync(action);

        public async Task<T> UseJournalWriterAsync<T>(Func<TJournalWriter, Task<T>> action)
        {
            if (!await _journalLocker.WaitAsync(_writeLockTimeout).ConfigureAwait(false))
                throw new TimeoutException("journal write lock");
            try
            {
                using (var transaction = await _journalWriter.BeginTransactionAsync())
                {
                    var result = await action(_journalWriter);
                    await transaction.CommitAsync();
                    return result;
                }
            }
            finally
            {
                _journalLocker.Release();
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            // Set first so a second Dispose call returns at once.
            _disposed = true;
            _locker.Wait(_writeLockTimeout);
            _journalLocker.Wait(_writeLockTimeout);
            Reader.Dispose();
            _writer.Dispose();
            _journalWriter?.Dispose();
            _journalLocker.Dispose();
            _locker.Dispose();
        }
    }
}
