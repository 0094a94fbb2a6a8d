/*
 * Writes chat and message data to an SQLite file through one shared connection, while reading is
 * inherited from the reader base class. Each write method hands its arguments to one prebuilt
 * updater object, and every updater is created on that same connection in the constructor.
 * Transactions are also opened on that connection, so they and the updaters work through one
 * handle. Disposal releases the updaters first, then the connection, then the base.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Messages;

namespace Welletec.Pilot.Server
{
    public class MessagesStorage : MessagesStorageReader, IMessageStorage
    {
        private readonly SQLiteConnection _connection;
        private readonly ChatUpdater _chatUpdater;
        private readonly MessageUpdater _messageUpdater;
        private readonly ChatMemberUpdater _chatMemberUpdater;
        private readonly MessagePersonUpdater _messagePersonUpdater;
        private readonly MessagePersonMentionUpdater _messagePersonMentionUpdater;
        private readonly MessageIsSentStatusUpdater _messageIsSentStatusUpdater;
        private readonly MessageAllIsSentStatusUpdater _messageAllIsSentStatusUpdater;
        private readonly MessageIsReadStatusUpdater _messageIsReadStatusUpdater;
        private readonly ChatRelationUpdater _chatRelationUpdater;
        private readonly ThirdPartyInserter _thirdPartyInserter;
        private readonly MessageReadUpdater _messageReadUpdater;
        /// <summary>
        /// Chains to the private constructor so that one connection, built from the file name,
        /// serves both the base reader and all updaters.
        /// </summary>
        public MessagesStorage(string fileName)
            : this(CreateConnection(fileName))
        {
        }

        /// <summary>
        /// The base receives a pool view of the same connection, so reads and writes go through one
        /// SQLite handle.
        /// </summary>
        MessagesStorage(SQLiteConnection connection) : base(connection.AsConnectionPool())
        {
            _connection = connection;
            _messageUpdater = new MessageUpdater(_connection);
            _chatUpdater = new ChatUpdater(_connection);
            _chatMemberUpdater = new ChatMemberUpdater(_connection);
            _messagePersonUpdater = new MessagePersonUpdater(_connection);
            _messagePersonMentionUpdater = new MessagePersonMentionUpdater(_connection);
            _messageIsSentStatusUpdater = new MessageIsSentStatusUpdater(_connection);
            _messageIsReadStatusUpdater = new MessageIsReadStatusUpdater(_connection);
            _chatRelationUpdater = new ChatRelationUpdater(_connection);
            _messageAllIsSentStatusUpdater = new MessageAllIsSentStatusUpdater(_connection);
            _messageReadUpdater = new MessageReadUpdater(_connection);
            _thirdPartyInserter = new ThirdPartyInserter(_connection);
        }

        /// <summary>
        /// The shared connection is disposed only after every updater built on it, and the base
        /// class is disposed last.
        /// </summary>
        public override void Dispose()
        {
            _chatUpdater.Dispose();
            _messageUpdater.Dispose();
            _chatMemberUpdater.Dispose();
            _messagePersonUpdater.Dispose();
            _messagePersonMentionUpdater.Dispose();
            _messageIsSentStatusUpdater.Dispose();
            _messageIsReadStatusUpdater.Dispose();
            _chatRelationUpdater.Dispose();
            _messageAllIsSentStatusUpdater.Dispose();
            _thirdPartyInserter.Dispose();
            _messageReadUpdater.Dispose();
            _connection.Dispose(); 
            base.Dispose();
        }

        public async Task UpdateChatAsync(DChat chat)
        {
            await _chatUpdater.ExecuteAsync(chat);
        }

        public async Task AddMessageAsync(DMessage message)
        {
            await _messageUpdater.ExecuteAsync(message);
        }

        /// <summary>
        /// Writes one row per person, in sequence, each awaited before the next, so an empty
        /// personIds writes nothing.
        /// </summary>
        public async Task AddMessagePersonsAsync(Guid messageId, IReadOnlyCollection<int> personIds, Guid chatId, bool markAsUnread, DateTime messageDateTime, IReadOnlyCollection<int> mentionedPersonIds)
        {
            foreach (var personId in personIds)
            {
                // A person counts as mentioned only if mentionedPersonIds is non-null and contains
                // them: with personIds {1,2} and mentions {2}, person 1 gets false and person 2
                // gets true.
                await _messagePersonUpdater.UpdateAsync(personId, messageId, chatId, markAsUnread, messageDateTime, mentionedPersonIds?.Contains(personId) ?? false);
            }
        }

        public async Task SetMessagePersonsMentionAsync(Guid messageId, IReadOnlyCollection<int> mentionedPersonIds)
        {
            await _messagePersonMentionUpdater.ExecuteAsync(messageId, mentionedPersonIds);
        }

        public async Task SetMessagePersonSentAsync(Guid messageId, int personId)
        {
            // The updater takes the person id first and the message id second, the reverse of this
            // method's parameters.
            await _messageIsSentStatusUpdater.ExecuteAsync(personId, messageId);
        }

        /// <summary>
        /// Same update as the single-person method, repeated once per id in sequence; a failure
        /// stops the loop and leaves earlier persons already marked.
        /// </summary>
        public async Task SetMessagePersonsSentAsync(Guid messageId, IReadOnlyCollection<int> personIds)
        {
            foreach (var personId in personIds)
            {
                await _messageIsSentStatusUpdater.ExecuteAsync(personId, messageId);
            }
        }

        public async Task SetMessagePersonReadAsync(Guid messageId, int personId)
        {
            await _messageIsReadStatusUpdater.ExecuteAsync(personId, messageId);
        }

        public async Task UpdateChatRelationAsync(DChatRelation relation, Guid chatId)
        {
            await _chatRelationUpdater.ExecuteAsync(relation, chatId);
        }

        public async Task SetAllIsSentAsync(int personId, DateTime toDate)
        {
            await _messageAllIsSentStatusUpdater.ExecuteAsync(personId, toDate);
        }

        public async Task SaveThirdPartyInfoAsync(string messageDataThirdPartyInfo, Guid messageId)
        {
            await _thirdPartyInserter.ExecuteAsync(messageId, messageDataThirdPartyInfo);
        }

        public async Task MarkAllAsReadAsync(Guid chatId, int personId, DateTime readTillDate)
        {
            await _messageReadUpdater.ExecuteAsync(chatId, personId, readTillDate);
        }

        /// <summary>
        /// The caller's object is modified: its update time is set to the current UTC time before
        /// it is written.
        /// </summary>
        public async Task UpdateChatMemberAsync(DChatMember chatMember)
        {
            chatMember.DateUpdatedUtc = DateTime.UtcNow;
            await _chatMemberUpdater.UpdateAsync(chatMember);
        }

        /// <summary>
        /// The transaction uses read-committed isolation on the shared connection, so only one can
        /// be open on this storage at a time.
        /// </summary>
        public ITransaction BeginTransaction()
        {
            return new SqliteTransaction(_connection.BeginTransaction(IsolationLevel.ReadCommitted));
        }

        /// <summary>
        /// Begins the transaction synchronously and returns an already completed task wrapping it.
        /// </summary>
        public Task<ITransaction> BeginTransactionAsync()
        {
            return Task.FromResult((ITransaction)new SqliteTransaction(_connection.BeginTransaction(IsolationLevel.ReadCommitted)));
        }

        private static SQLiteConnection CreateConnection(string filePath)
        {
            return new DatabaseConnector().Connect(filePath, false);
        }
    }
}
