using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    [MessageServerPool(DatabaseType.Postgres)]
    public class MessagesStoragePoolPg : IMessagesStoragePool
    {
        private readonly NpgsqlDataSource _dataSource;

        public MessagesStoragePoolPg(NpgsqlDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        /// <summary>
        /// Each access builds a new reader over the shared data source.
        /// </summary>
        public IMessageStorageReader Reader => new MessageStorageReaderPg(_dataSource);

        public Task<T> UseWriterAsync<T>(Func<IMessageStorage, IJournalStorage, Task<T>> action) => throw new NotImplementedException("Use UseWriterAsync without logger for messages write actions");

        /// <summary>
        /// All writes made by the action share one transaction; when the action throws, CommitAsync
        /// is skipped and disposal rolls the writes back.
        /// </summary>
        public async Task<T> UseWriterAsync<T>(Func<IMessageStorage, Task<T>> action)
        {
            using var writer = new MessageStoragePg(_dataSource);
            using var transaction = await writer.BeginTransactionAsync();
            var result = await action(writer);
            await transaction.CommitAsync();
            return result;
        }

        public Task<T> UseJournalWriterAsync<T>(Func<IJournalStorage, Task<T>> action) => throw new NotImplementedException();

        public void Dispose()
        {
        }
    }
}
