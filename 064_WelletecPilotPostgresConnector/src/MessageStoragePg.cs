/*
 * Message and chat writes for PostgreSQL, layered on the reader base class and its
 * NpgsqlDataSource. Each write builds one updater, inserter or command object, runs it and
 * disposes it, all through UseConnectionAsync. Before BeginTransactionAsync, every call opens and
 * disposes its own connection. After it, the held connection with its ReadCommitted transaction
 * serves all calls until the next BeginTransactionAsync or Dispose. DateTime arguments are
 * relabelled as UTC before they reach the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Npgsql;
using DChat = Welletec.Pilot.DataClasses.DChat;
using DChatMember = Welletec.Pilot.DataClasses.DChatMember;
using DChatRelation = Welletec.Pilot.DataClasses.DChatRelation;
using DMessage = Welletec.Pilot.DataClasses.DMessage;

namespace Welletec.Pilot.PostgresConnector
{
    [MessageServerReader(DatabaseType.Postgres)]
    [MessageServerWriter(DatabaseType.Postgres)]
    internal class MessageStoragePg : MessageStorageReaderPg, IMessageStorage, ITransactionStorage
    {
        /// <summary>
        /// Null until BeginTransactionAsync; from then on it is the only connection
        /// UseConnectionAsync hands out.
        /// </summary>
        private NpgsqlConnection _connection;

        public MessageStoragePg(NpgsqlDataSource dataSource)
            : base(dataSource)
        {
        }

        public ITransaction BeginTransaction() => throw new NotSupportedException("use the BeginTransactionAsync instead");

        public async Task<ITransaction> BeginTransactionAsync()
        {
            // Any previously held connection is disposed first, which ends its transaction, so one
            // instance holds at most one open transaction.
            _connection?.Dispose();
            _connection = _dataSource.CreateConnection();

            await _connection.OpenAsync();
            // The returned PgTransaction wraps the transaction, but the connection remains owned
            // by this instance and is disposed only here or in Dispose.
            return new PgTransaction(_connection.BeginTransaction(IsolationLevel.ReadCommitted));
        }

        /// <summary>
        /// Adapts a void action to the generic overload by returning a dummy true.
        /// </summary>
        private Task UseConnectionAsync(Func<NpgsqlConnection, Task> action)
        {
            return UseConnectionAsync(async c =>
            {
                await action(c);
                return true;
            });
        }

        /// <summary>
        /// Overrides the base class's hook. Without a held connection, a short-lived one is opened
        /// and disposed after the awaited action finishes; otherwise the held connection is reused
        /// and stays open.
        /// </summary>
        protected override async Task<T> UseConnectionAsync<T>(Func<NpgsqlConnection, Task<T>> action)
        {
            if (_connection == null)
            {
                using var connection = _dataSource.CreateConnection();
                await connection.OpenAsync();
                return await action(connection);
            }

            return await action(_connection);
        }

        public Task AddMessageAsync(DMessage message)
        {
            return UseConnectionAsync(async connection =>
            {
                using var updater = new MessageUpdater(connection);
                await updater.UpdateAsync(message);
            });
        }

        /// <summary>
        /// Unlike AddMessageAsync, this returns the long that MessageWithSequenceUpdater produces.
        /// </summary>
        public Task<long> AddMessageWithSequenceAsync(DMessage message)
        {
            return UseConnectionAsync(async connection =>
            {
                using var updater = new MessageWithSequenceUpdater(connection);
                return await updater.UpdateAsync(message);
            });
        }

        public Task AddMessageWithoutSequenceAsync(DMessage message)
        {
            return UseConnectionAsync(async connection =>
            {
                using var updater = new MessageUpdaterWithoutSequence(connection);
                await updater.UpdateAsync(message);
            });
        }

        public Task AddMessagePersonsAsync(Guid messageId, IReadOnlyCollection<int> personIds, Guid chatId, bool markAsUnread, DateTime messageDateTime,
            IReadOnlyCollection<int> mentionedPersonIds)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new MessagePersonsUpdater(connection);
                // SpecifyKind changes only the Kind flag and does not shift the clock time; a
                // local 10:00 is passed on as 10:00 UTC.
                await command.UpdateAsync(personIds, messageId, chatId, markAsUnread, DateTime.SpecifyKind(messageDateTime, DateTimeKind.Utc), mentionedPersonIds);
            });
        }

        public Task SetMessagePersonsMentionAsync(Guid messageId, IReadOnlyCollection<int> mentionedPersonIds)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new MessagePersonsMentionUpdater(connection);
                await command.UpdateAsync(messageId, mentionedPersonIds);
            });
        }

        public Task SetMessagePersonSentAsync(Guid messageId, int personId)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new MessageIsSentStatusUpdater(connection);
                await command.UpdateAsync(personId, messageId);
            });
        }

        public Task SetMessagePersonsSentAsync(Guid messageId, IReadOnlyCollection<int> personIds)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new MessagePersonsIsSentStatusUpdater(connection);
                await command.UpdateAsync(personIds, messageId);
            });
        }

        public Task SetMessagePersonReadAsync(Guid messageId, int personId)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new MessageIsReadStatusUpdater(connection);
                await command.UpdateAsync(personId, messageId);
            });
        }

        public Task UpdateChatAsync(DChat chat)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new ChatUpdater(connection);
                await command.UpdateAsync(chat);
            });
        }

        public Task UpdateChatMemberAsync(DChatMember chatMember)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new ChatMemberUpdater(connection);
                await command.UpdateAsync(chatMember);
            });
        }

        public Task UpdateChatRelationAsync(DChatRelation relation, Guid chatId)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new ChatRelationUpdater(connection);
                await command.UpdateAsync(relation, chatId);
            });
        }

        public Task SetAllIsSentAsync(int personId, DateTime selectFromDate)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new MessageAllIsSentStatusUpdater(connection);
                // selectFromDate is relabelled as UTC in the same way, without any time
                // conversion.
                await command.UpdateAsync(personId, DateTime.SpecifyKind(selectFromDate, DateTimeKind.Utc));
            });
        }

        public Task SaveThirdPartyInfoAsync(string dataThirdPartyInfo, Guid messageId)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new ThirdPartyInserter(connection);
                await command.InsertAsync(messageId, dataThirdPartyInfo);
            });
        }

        public Task MarkAllAsReadAsync(Guid chatId, int personId, DateTime readTillDate)
        {
            return UseConnectionAsync(async connection =>
            {
                using var command = new MessageReadUpdater(connection);
                // readTillDate is relabelled as UTC and then passed, together with the chat and
                // the person, to MessageReadUpdater.
                await command.UpdateAsync(chatId, personId, DateTime.SpecifyKind(readTillDate, DateTimeKind.Utc));
            });
        }

        public override void Dispose()
        {
            // The base class is disposed first, then any connection still held from
            // BeginTransactionAsync.
            base.Dispose();
            _connection?.Dispose();
        }
    }
}
