/*
 * Owns one reader, one main writer and one journal writer, each created once from a factory, and
 * serialises writes to each writer with its own single-slot semaphore. Callers get write access
 * only through the UseWriterAsync and UseJournalWriterAsync methods, which take the needed lock,
 * open a transaction, run the caller's action and commit. The Reader property is handed out
 * without any lock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal abstract class StoragePool<TReader, TWriter, TJournalWriter> : IStoragePool<TReader, TWriter, TJournalWriter> 
        where TReader: IDisposable 
        where TWriter: ITransactionStorage, IDisposable
        where TJournalWriter: ITransactionStorage, IDisposable
    {
        private readonly SemaphoreSlim _locker = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _journalLocker = new SemaphoreSlim(1, 1);
        protected readonly TWriter _writer;
        protected readonly TJournalWriter _journalWriter;
        /// <summary>
        /// In seconds; used when the constructor gets no timeout.
        /// </summary>
        private const int DEFAULT_LOCK_TIMEOUT = 120;
        private readonly TimeSpan _writeLockTimeout;

        protected StoragePool(Func<TReader> readerFactory, 
            Func<TWriter> writerFactory, 
            Func<TJournalWriter> journalWriterFactory,
            int? writeLockTimeoutSeconds)
        {
            // Example: null gives 120 seconds and 30 gives 30 seconds; the same span bounds the
            // wait on both locks.
            _writeLockTimeout = writeLockTimeoutSeconds.HasValue ? TimeSpan.FromSeconds(writeLockTimeoutSeconds.Value) : TimeSpan.FromSeconds(DEFAULT_LOCK_TIMEOUT);
            Reader = readerFactory();
            _writer = writerFactory();
            _journalWriter = journalWriterFactory();
        }

        public TReader Reader { get; }

        public async Task<T> UseWriterAsync<T>(Func<TWriter, TJournalWriter, Task<T>> action)
        {
            // Takes the storage lock before the journal lock, the order any path needing both must
            // follow so two callers never each hold one lock while waiting for the other.
            if (!await _locker.WaitAsync(_writeLockTimeout).ConfigureAwait(false))
                throw new TimeoutException("storage write lock");
            try
            {
                if (!await _journalLocker.WaitAsync(_writeLockTimeout).ConfigureAwait(false))
                    throw new TimeoutException("journal write lock");
                try
                {
                    using ITransaction transaction = await _writer.BeginTransactionAsync().ConfigureAwait(false);
                    using ITransaction journalTransaction = await _journalWriter.BeginTransactionAsync().ConfigureAwait(false);
                    // If the action throws, neither commit runs and both transactions are disposed
                    // uncommitted when the using scope ends; the storage transaction commits
                    // before the journal transaction.
                    var result = await action(_writer, _journalWriter).ConfigureAwait(false);
                    await transaction.CommitAsync().ConfigureAwait(false);
                    await journalTransaction.CommitAsync().ConfigureAwait(false);
                    return result;
                }
                finally
                {
                    // Runs after both transactions are disposed, since their using scope ends
                    // inside this try.
                    _journalLocker.Release();
                }
            }
            finally
            {
                _locker.Release();
            }
        }

        /// <summary>
        /// Holds only the storage lock, so it can run at the same time as UseJournalWriterAsync.
        /// </summary>
        public async Task<T> UseWriterAsync<T>(Func<TWriter, Task<T>> action)
        {
            if (!await _locker.WaitAsync(_writeLockTimeout).ConfigureAwait(false))
                throw new TimeoutException("storage write lock");
            try
            {
                using ITransaction transaction = await _writer.BeginTransactionAsync().ConfigureAwait(false);
                var result = await action(_writer).ConfigureAwait(false);
                await transaction.CommitAsync().ConfigureAwait(false);
                return result;
            }
            finally
            {
                _locker.Release();
            }
        }

        public async Task<T> UseJournalWriterAsync<T>(Func<TJournalWriter, Task<T>> action)
        {
            if (!await _journalLocker.WaitAsync(_writeLockTimeout).ConfigureAwait(false))
                throw new TimeoutException("journal write lock");
            try
            {
                using ITransaction transaction = await _journalWriter.BeginTransactionAsync();
                var result = await action(_journalWriter);
                await transaction.CommitAsync();
                return result;
            }
            finally
            {
                _journalLocker.Release();
            }
        }

        /// <summary>
        /// Disposes the writers before the semaphores; calling any UseWriterAsync or
        /// UseJournalWriterAsync overload afterwards fails on a disposed semaphore.
        /// </summary>
        public void Dispose()
        {
            Reader.Dispose();
            _writer.Dispose();
            _journalWriter?.Dispose();
            _journalLocker.Dispose();
            _locker.Dispose();
        }
    }
}
