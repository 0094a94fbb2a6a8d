using System;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class ServerStoragePoolPg : IServerStoragePool
    {
        public IServerStorageReader Reader { get; }

        private readonly NpgsqlDataSource _dataSource;
        private readonly long? _maxRequestSize;
        private readonly IInheritableAccessApplier _inheritableAccess;

        public ServerStoragePoolPg(NpgsqlDataSource dataSource, IInheritableAccessApplier inheritableAccess, long? maxRequestSize)
        {
            // The reader created from this data source is shared across all callers of the pool.
            _dataSource = dataSource ?? throw new ArgumentNullException(nameof(dataSource));
            _inheritableAccess = inheritableAccess ?? throw new ArgumentNullException(nameof(inheritableAccess));
            _maxRequestSize = maxRequestSize;
            Reader = new ServerStorageReaderPg(_dataSource);
        }

        public async Task<T> UseWriterAsync<T>(Func<IServerStorage, IJournalStorage, Task<T>> action)
        {
            // Each call builds its own storage, logic and transaction; the using declarations
            // dispose them in reverse order, transaction first, when the method returns or throws.
            using var storage = new ServerStoragePg(_dataSource, _maxRequestSize);
            using var logic = new ServerStorageLogicPg(storage, _inheritableAccess);
            using var transaction = await logic.BeginTransactionAsync();
            // The callback gets the same logic object twice, so main and journal work share one
            // transaction; if the callback throws, CommitAsync is skipped and disposal ends the
            // transaction uncommitted.
            var result = await action(logic, logic);
            await transaction.CommitAsync();

            return result;
        }

        public async Task<T> UseWriterAsync<T>(Func<IServerStorage, Task<T>> action)
        {
            using var storage = new ServerStoragePg(_dataSource, _maxRequestSize);
            using var logic = new ServerStorageLogicPg(storage, _inheritableAccess);
            using var transaction = await logic.BeginTransactionAsync();
            var result = await action.Invoke(logic);
            await transaction.CommitAsync();

            return result;
        }

        public async Task<T> UseJournalWriterAsync<T>(Func<IJournalStorage, Task<T>> action)
        {
            // No request-size limit is passed here, unlike the two main-storage writers.
            using var storage = new ServerStoragePg(_dataSource);
            using var logic = new ServerStorageLogicPg(storage, _inheritableAccess);
            using var transaction = await logic.BeginTransactionAsync();
            var result = await action.Invoke(logic);
            await transaction.CommitAsync();

            return result;
        }

        /// <summary>
        /// Nothing to release: the data source is supplied by the caller and not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
