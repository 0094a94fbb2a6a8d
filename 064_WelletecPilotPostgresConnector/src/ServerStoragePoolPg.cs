/*
 * Exposes PostgreSQL storage through one shared reader and writer methods that each build a fresh
 * storage and logic pair, open a transaction, run the caller's delegate against the logic object,
 * then commit. If the delegate throws, the commit is skipped. The exclusive writer first takes a
 * semaphore with a timeout, so callers queue behind one another.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public partial class ServerStoragePoolPg : IServerStoragePool
    {
        private readonly NpgsqlDataSource _dataSource;
        
        /// <summary>
        /// Passed to every ServerStoragePg the general writers create; the journal writer passes
        /// null instead.
        /// </summary>
        private readonly long? _maxRequestSize;
        private readonly IInheritableAccessApplier _inheritableAccess;
        //Lock-объект для записи
        
        private readonly SemaphoreSlim _locker = new SemaphoreSlim(1, AVAILABLE_PARALLEL_POOL);
        
        /// <summary>
        /// How long UseExclusiveWriterAsync waits for the semaphore; a null constructor argument
        /// gives 120 seconds.
        /// </summary>
        private readonly TimeSpan _writeLockTimeout;
        private const int DEFAULT_LOCK_TIMEOUT = 120;
        /// <summary>
        /// Maximum semaphore count; the initial count of 1 lets only one exclusive writer run at a
        /// time.
        /// </summary>
        private const int AVAILABLE_PARALLEL_POOL = 15;

        public ServerStoragePoolPg(NpgsqlDataSource dataSource, IInheritableAccessApplier inheritableAccess, long? maxRequestSize, int? writeLockTimeoutSeconds)
        {
            _dataSource = dataSource ?? throw new ArgumentNullException(nameof(dataSource));
            _inheritableAccess = inheritableAccess ?? throw new ArgumentNullException(nameof(inheritableAccess));
            _maxRequestSize = maxRequestSize;
            _writeLockTimeout = writeLockTimeoutSeconds.HasValue
                ? TimeSpan.FromSeconds(writeLockTimeoutSeconds.Value)
                : TimeSpan.FromSeconds(DEFAULT_LOCK_TIMEOUT);
            
            // Built once and shared by all callers, unlike the per-call writer objects.
            Reader = new ServerStorageReaderPg(_dataSource);
        }

        public IServerStorageReader Reader { get; }

        public async Task<T> UseWriterAsync<T>(Func<IServerStorage, IJournalStorage, Task<T>> action)
        {
            // Each call gets its own storage, disposed when the method returns.
            using var storage = new ServerStoragePg(_dataSource, _maxRequestSize);
            using var logic = new ServerStorageLogicPg(storage, _inheritableAccess);
            using (ITransaction t = await logic.BeginTransactionAsync())
            {
                // One logic object serves as both storage and journal, so writes through either
                // share this transaction.
                T result = await action(logic, logic);
                // Reached only if the action completes; an exception leaves the using block
                // uncommitted.
                await t.CommitAsync();
                
                return result;
            }
        }

        public async Task<T> UseWriterAsync<T>(Func<IServerStorage, Task<T>> action)
        {
            using var storage = new ServerStoragePg(_dataSource, _maxRequestSize);
            using var logic = new ServerStorageLogicPg(storage, _inheritableAccess);
            using (ITransaction t = await logic.BeginTransactionAsync())
            {
                T result = await action(logic);
                await t.CommitAsync();
                
                return result;
            }
        }

        public async Task<T> UseExclusiveWriterAsync<T>(Func<IServerStorage, Task<T>> action)
        {
            // On timeout the exception is thrown before the try, so the finally does not release a
            // slot this call never took.
            if (!await _locker.WaitAsync(_writeLockTimeout).ConfigureAwait(false))
                throw new TimeoutException("storage write lock");
            try
            {
                return await UseWriterAsync(action);
            }
            finally
            {
                // Runs even when the write fails, so later exclusive writers are not blocked.
                _locker.Release();
            }
        }

        public async Task<T> UseJournalWriterAsync<T>(Func<IJournalStorage, Task<T>> action)
        {
            using var storage = new ServerStoragePg(_dataSource, null);
            using var logic = new ServerStorageLogicPg(storage, _inheritableAccess);
            using (ITransaction t = await logic.BeginTransactionAsync())
            {
                T result = await action(logic);
                await t.CommitAsync();
                return result;
            }
        }

        /// <summary>
        /// The pool does not dispose the data source it was given.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
