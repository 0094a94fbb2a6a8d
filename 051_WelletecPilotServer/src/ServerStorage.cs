/*
 * Provides the SQLite write side of the server storage on top of the read side it inherits. One
 * connection is opened from a file path and shared by the base reader and by a set of
 * single-purpose updater objects, each built on that connection. Each write method awaits the
 * async _writeLock and then forwards to an updater, so calls into the updaters never overlap. A
 * few methods group several updater calls inside one lock hold or one transaction. Dispose
 * releases the updaters, then the connection, then the base.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Transport;
using System.Data.SQLite;
using DChangeset = Welletec.Pilot.DataClasses.DChangeset;

namespace Welletec.Pilot.Server
{
    internal class ServerStorage : ServerStorageReader, IServerStorage
    {
        /// <summary>
        /// Async mutex that serializes writes on the shared connection. Updaters keep reusable
        /// command state: MetadataUpdater, for one, overwrites a single parameter value before each
        /// execution. Two writes running at once on the same updater could therefore mix their
        /// values.
        /// </summary>
        private readonly AsyncLock _writeLock = new AsyncLock();
        /// <summary>
        /// Owned by this instance: it is created by CreateConnection through the public constructor
        /// and disposed last in Dispose.
        /// </summary>
        private readonly SQLiteConnection _connection;

        private readonly MetadataUpdater _metadataUpdater;
        private readonly ObjectUpdater _objectUpdater;
        private readonly ChangesetUpdater _changesetUpdater;
        private readonly LastChangeUpdater _lastChangeUpdater;
        private readonly PersonUpdater _personUpdater;
        private readonly PersonDataUpdater _personDataUpdater;
        private readonly PersonPasswordUpdater _personPasswordUpdater;
        private readonly OrganizationUnitUpdater _organizationUnitUpdater;
        private readonly NotificationDeleter _notificationDeleter;
        private readonly NotificationInserter _notificationUpdater;
        private readonly SettingsUpdater _settingsUpdater;
        private readonly CounterUpdater _counterUpdater;
        private readonly CounterDeleter _counterDeleter;
        private readonly RuleUpdater _ruleUpdater;
        private readonly ChangesetDataUpdater _changesetDataUpdater;
        private readonly ChangesetDataDeletor _changesetDataDeletor;
        private readonly RuleChangesetDataUpdater _ruleChangesetDataUpdater;
        private readonly RuleChangesetDataDeletor _ruleChangesetDataDeletor;
        private readonly RuleChangesetChecker _ruleChangesetChecker;
        private readonly HistoryItemUpdater _historyItemUpdater;
        private readonly HistoryItemDeletor _historyItemDeletor;
        private readonly InheritableAccessUpdater _inheritableAccessUpdater;
        private readonly FAListEntryInserter _faListInserter;
        private readonly FAListEntryDeleter _faListDeleter;
        private readonly FAListEntryRenamer _faListRenamer;
        private readonly FArMediatorFilesUpdater _faEntryListUpdater;
        private readonly FAMediatorFilesAdder _faEntryListAdder;
        private readonly FAMediatorFilesDeleter _faEntryListDeleter;
        private readonly DatabaseIdUpdater _databaseIdUpdater;
        private readonly SubscriptionsUpdater _subscriptionsUpdater;
        private readonly SubscriptionsDeletor _subscriptionsDeletor;
        private readonly ChangesetCreator _changesetCreator;
        private readonly ExternalTasksCreator _externalTasksCreator;
        private readonly ExternalTaskUpdater _externalTaskUpdater;
        private readonly ExternalTaskCanceler _externalTaskCanceler;

        /// <summary>
        /// Opens the database file first and hands the connection to the private constructor. The
        /// base class needs the connection in the constructor initializer, before any field of this
        /// class can be set.
        /// </summary>
        public ServerStorage(string filename, IJournalStorage journalStorage) : this(CreateConnection(filename), journalStorage)
        {
        }

        /// <summary>
        /// The base reader gets the same connection, wrapped by AsConnectionPool, so reads and
        /// writes run on one SQLite connection object. Every updater below is built on it too.
        /// </summary>
        private ServerStorage(SQLiteConnection connection, IJournalStorage journalStorage) : base(connection.AsConnectionPool(), journalStorage)
        {
            _connection = connection;
            _metadataUpdater = new MetadataUpdater(_connection);
            _objectUpdater = new ObjectUpdater(_connection);
            _changesetUpdater = new ChangesetUpdater(_connection);
            _lastChangeUpdater = new LastChangeUpdater(_connection);
            _changesetCreator = new ChangesetCreator(_connection);
            _personUpdater = new PersonUpdater(_connection);
            _personDataUpdater = new PersonDataUpdater(_connection);
            _personPasswordUpdater = new PersonPasswordUpdater(_connection);
            _organizationUnitUpdater = new OrganizationUnitUpdater(_connection);
            _notificationDeleter = new NotificationDeleter(_connection);
            _notificationUpdater = new NotificationInserter(_connection);
            _settingsUpdater = new SettingsUpdater(_connection);
            _counterUpdater = new CounterUpdater(_connection);
            _counterDeleter =  new CounterDeleter(_connection);
            _ruleUpdater = new RuleUpdater(_connection);
            _changesetDataUpdater = new ChangesetDataUpdater(_connection);
            _ruleChangesetDataUpdater = new RuleChangesetDataUpdater(_connection);
            _ruleChangesetDataDeletor = new RuleChangesetDataDeletor(_connection);
            _changesetDataDeletor = new ChangesetDataDeletor(_connection);
            _ruleChangesetChecker = new RuleChangesetChecker(_connection);
            _historyItemUpdater = new HistoryItemUpdater(_connection);
            _historyItemDeletor = new HistoryItemDeletor(_connection);
            _inheritableAccessUpdater = new InheritableAccessUpdater(_connection);
            // From here the file archive and database id updaters take the constructor parameter
            // rather than the field. Both refer to the same connection object.
            _faListInserter = new FAListEntryInserter(connection);
            _faListDeleter = new FAListEntryDeleter(connection);
            _faListRenamer = new FAListEntryRenamer(connection);
            _faEntryListUpdater = new FArMediatorFilesUpdater(connection);
            _faEntryListAdder = new FAMediatorFilesAdder(connection);
            _faEntryListDeleter = new FAMediatorFilesDeleter(connection);
            _databaseIdUpdater = new DatabaseIdUpdater(connection);
            _subscriptionsUpdater = new SubscriptionsUpdater(_connection);
            _subscriptionsDeletor = new SubscriptionsDeletor(_connection);
            _externalTasksCreator = new ExternalTasksCreator(_connection);
            _externalTaskUpdater = new ExternalTaskUpdater(_connection);
            _externalTaskCanceler = new ExternalTaskCanceler(_connection);
        }

        /// <summary>
        /// Runs under a monitor lock on the _writeLock object. It disposes the updaters before the
        /// connection they were built on, then lets the base reader release its own part.
        /// </summary>
        public override void Dispose()
        {
            lock (_writeLock)
            {
                _metadataUpdater.Dispose();
                _objectUpdater.Dispose();
                _changesetUpdater.Dispose();
                _lastChangeUpdater.Dispose();
                _changesetCreator.Dispose();
                _personUpdater.Dispose();
                _personDataUpdater.Dispose();
                _personPasswordUpdater.Dispose();
                _organizationUnitUpdater.Dispose();
                _notificationUpdater.Dispose();
                _notificationDeleter.Dispose();
                _settingsUpdater.Dispose();
                _counterUpdater.Dispose();
                _counterDeleter.Dispose();
                _ruleUpdater.Dispose();
                _changesetDataUpdater.Dispose();
                _ruleChangesetDataDeletor.Dispose();
                _ruleChangesetDataUpdater.Dispose();
                _changesetDataDeletor.Dispose();
                _ruleChangesetChecker.Dispose();
                _historyItemUpdater.Dispose();
                _historyItemDeletor.Dispose();
                _inheritableAccessUpdater.Dispose();
                _faListInserter.Dispose();
                _faListDeleter.Dispose();
                _faListRenamer.Dispose();
                _faEntryListUpdater.Dispose();
                _faEntryListAdder.Dispose();
                _faEntryListDeleter.Dispose();
                _subscriptionsDeletor.Dispose();
                _subscriptionsUpdater.Dispose();
                _externalTasksCreator.Dispose();
                _externalTaskUpdater.Dispose();
                _externalTaskCanceler.Dispose();
                // The connection goes last because the updaters' commands were created on it.
                _connection.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// The lock covers only the start of the transaction. It is released when the method
        /// returns, while the transaction stays open, so the caller owns the returned ITransaction
        /// and is responsible for committing or disposing it.
        /// </summary>
        public ITransaction BeginTransaction()
        {
            using (_writeLock.Lock())
                return new SqliteTransaction(_connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted));
        }

        /// <summary>
        /// Async twin of BeginTransaction, with the same ReadCommitted isolation and the same short
        /// lock hold that covers only the start.
        /// </summary>
        public async Task<ITransaction> BeginTransactionAsync()
        {
            using (await _writeLock.LockAsync())
            {
                return new SqliteTransaction(_connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted));
            }
        }

        /// <summary>
        /// Replaces the single metadata row through MetadataUpdater while holding the write lock,
        /// so the updater's shared parameter is not overwritten mid-call.
        /// </summary>
        public async Task UpdateMetadataAsync(DMetadata metadata)
        {
            using (await _writeLock.LockAsync())
            {
                await _metadataUpdater.UpdateAsync(metadata);
            }
        }

        /// <summary>
        /// Only change.New is written. previousLastChange is handed to the updater unchanged.
        /// </summary>
        public async Task UpdateObjectAsync(INChange change, long previousLastChange)
        {
            using (await _writeLock.LockAsync())
            {
                await _objectUpdater.UpdateAsync(change.New, previousLastChange);
            }
        }

        /// <summary>
        /// Holds the lock once for the whole list, so no other write can slip between items. The
        /// method opens no transaction of its own: unless the caller has one, a failure partway
        /// leaves the earlier items written. An empty list takes the lock and writes nothing.
        /// </summary>
        public async Task UpdateObjectsAsync(List<(DChange changes, long previousLastChange)> items)
        {
            using (await _writeLock.LockAsync())
            {
                foreach(var item in items)
                {
                    await _objectUpdater.UpdateAsync(item.changes.New, item.previousLastChange);
                }
            }
        }

        /// <summary>
        /// Creates the changeset row, updates it, then points each changed object at the new id,
        /// all within one lock hold. Example: if CreateAsync returns 42 and items holds two
        /// changes, each object's id is passed with 42 and its own lastChange value, and 42 is
        /// returned.
        /// </summary>
        public async Task<long> UpdateChangesetAsync(DChangeset changeset, List<(DChange change, long lastChange)> items)
        {
            using (await _writeLock.LockAsync())
            {
                var id = await _changesetCreator.CreateAsync(changeset);
                await _changesetUpdater.UpdateAsync(changeset);
                foreach (var item in items)
                {
                    await _lastChangeUpdater.UpdateAsync(item.change.New.Id, id, item.lastChange);
                }
                return id;
            }
        }

        /// <summary>
        /// Updates an existing changeset only. It creates no row and touches no object last-change
        /// records.
        /// </summary>
        public async Task UpdateChangesetAsync(DChangeset changeset)
        {
            using (await _writeLock.LockAsync())
            {
                await _changesetUpdater.UpdateAsync(changeset);
            }
        }

        /// <summary>
        /// Writes the person together with the given hash in one updater call.
        /// </summary>
        public async Task UpdatePersonAsync(DPerson person, string hash)
        {
            using (await _writeLock.LockAsync())
            {
                await _personUpdater.UpdateAsync(person, hash);
            }
        }

        /// <summary>
        /// Unlike UpdatePersonAsync, no hash is passed, so only the person's data goes through
        /// PersonDataUpdater.
        /// </summary>
        public async Task UpdatePersonDataAsync(DPerson person)
        {
            using (await _writeLock.LockAsync())
            {
                await _personDataUpdater.UpdateAsync(person);
            }
        }

        /// <summary>
        /// Changes only the stored hash for the given person id.
        /// </summary>
        public async Task UpdatePersonPasswordAsync(int personId, string hash)
        {
            using (await _writeLock.LockAsync())
            {
                await _personPasswordUpdater.UpdateAsync(personId, hash);
            }
        }

        /// <summary>
        /// No-op that returns an already completed task. The write methods in this class serialize
        /// through _writeLock rather than table locks.
        /// </summary>
        public Task LockPeopleTableAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same no-op as LockPeopleTableAsync.
        /// </summary>
        public Task LockOrgUnitTableAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same no-op as LockPeopleTableAsync.
        /// </summary>
        public Task LockMetadataTableAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the organisation unit through its updater under the write lock.
        /// </summary>
        public async Task UpdateOrganisationUnitAsync(DOrganisationUnit organisationUnit)
        {
            using (await _writeLock.LockAsync())
            {
                await _organizationUnitUpdater.UpdateAsync(organisationUnit);
            }
        }

        /// <summary>
        /// Removes the notifications stored for the given person id.
        /// </summary>
        public async Task DeleteNotificationsAsync(int personId)
        {
            using (await _writeLock.LockAsync())
            {
                await _notificationDeleter.DeleteAsync(personId);
            }
        }

        /// <summary>
        /// The field named _notificationUpdater holds a NotificationInserter. This call adds one
        /// notification for userId and does not replace existing ones through a separate path.
        /// </summary>
        public async Task InsertNotificationAsync(int userId, DNotificationChangeset notification)
        {
            using (await _writeLock.LockAsync())
            {
                await _notificationUpdater.InsertAsync(userId, notification);
            }
        }

        /// <summary>
        /// Stores the settings collection under userKey.
        /// </summary>
        public async Task UpdateSettingsAsync(string userKey, DSettingsCollection value)
        {
            using (await _writeLock.LockAsync())
            {
                await _settingsUpdater.UpdateAsync(userKey, value);
            }
        }

        /// <summary>
        /// Writes the counter object as a whole. DeleteCounterAsync below removes a counter by
        /// name.
        /// </summary>
        public async Task UpdateCounterAsync(DCounter counter)
        {
            using (await _writeLock.LockAsync())
            {
                await _counterUpdater.UpdateAsync(counter);
            }
        }

        public async Task DeleteCounterAsync(string name)
        {
            using (await _writeLock.LockAsync())
            {
                await _counterDeleter.DeleteAsync(name);
            }
        }

        /// <summary>
        /// Adding a rule is done by RuleUpdater.UpdateAsync; this class has no separate insert
        /// path.
        /// </summary>
        public async Task AddRuleAsync(DRule dRule)
        {
            using (await _writeLock.LockAsync())
            {
                await _ruleUpdater.UpdateAsync(dRule);
            }
        }

        /// <summary>
        /// Writes the changeset data and then links it to ruleId inside its own ReadCommitted
        /// transaction, so both rows are committed together. If either write throws, CommitAsync is
        /// skipped and the transaction is disposed uncommitted.
        /// </summary>
        public async Task AddChangesetRuleAsync(Guid ruleId, DChangesetData changeset)
        {
            using (await _writeLock.LockAsync())
            {
                using (ITransaction tran = new SqliteTransaction(_connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted)))
                {
                    await _changesetDataUpdater.UpdateAsync(changeset);
                    // The link uses changeset.Identity, so the row written just before is the one
                    // linked to the rule.
                    await _ruleChangesetDataUpdater.UpdateAsync(ruleId, changeset.Identity);
                    await tran.CommitAsync();
                }
            }
        }

        /// <summary>
        /// Removes this rule's link first, then, in the same transaction, asks the checker about
        /// the changeset data. When CheckAsync returns false, the data row itself is deleted as
        /// well. Because the check runs after the link is gone, it sees the state without this
        /// rule.
        /// </summary>
        public async Task DeleteChangesetDataAsync(Guid changesetDataId, Guid ruleId)
        {
            using(await _writeLock.LockAsync())
            {
                using(ITransaction tran = new SqliteTransaction(_connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted)))
                {
                    await _ruleChangesetDataDeletor.DeleteAsync(ruleId, changesetDataId);
                    if(!await _ruleChangesetChecker.CheckAsync(changesetDataId))
                        await _changesetDataDeletor.DeleteAsync(changesetDataId);
                    await tran.CommitAsync();
                }
            }
        }

        /// <summary>
        /// Stores one history item through HistoryItemUpdater.
        /// </summary>
        public async Task AddHistoryItemAsync(DHistoryItem historyItem)
        {
            using (await _writeLock.LockAsync())
            {
                await _historyItemUpdater.UpdateAsync(historyItem);
            }
        }

        /// <summary>
        /// Deletes the history items keyed by the object id in one call.
        /// </summary>
        public async Task DeleteHistoryItemsByObjectIdAsync(Guid objectId)
        {
            using (await _writeLock.LockAsync())
            {
                await _historyItemDeletor.DeleteAsync(objectId);
            }
        }

        /// <summary>
        /// Passes the whole record list for objectId to the updater in a single call under one lock
        /// hold.
        /// </summary>
        public async Task UpdateInheritableAccessAsync(Guid objectId, List<AccessRecord> records)
        {
            using (await _writeLock.LockAsync())
            {
                await _inheritableAccessUpdater.UpdateAsync(objectId, records);
            }
        }

        /// <summary>
        /// Moves a file entry between archives by handing the file, object and target archive ids
        /// to FArMediatorFilesUpdater.
        /// </summary>
        public async Task MediateMoveFileBetweenFasAsync(Guid fileId, Guid objectId, Guid toFaId)
        {
            using (await _writeLock.LockAsync())
            {
                await _faEntryListUpdater.UpdateAsync(fileId, objectId, toFaId);
            }
        }

        /// <summary>
        /// Adds a file entry for the target object and archive through FAMediatorFilesAdder.
        /// </summary>
        public async Task MediateAddFileToFileArchiveAsync(Guid fileId, Guid toObjectId, Guid toFaId)
        {
            using (await _writeLock.LockAsync())
            {
                await _faEntryListAdder.AddAsync(fileId, toObjectId, toFaId);
            }
        }

        /// <summary>
        /// Removes the file entry by file id alone.
        /// </summary>
        public async Task MediateRemoveFileFromFileArchiveAsync(Guid fileId)
        {
            using (await _writeLock.LockAsync())
            {
                await _faEntryListDeleter.DeleteAsync(fileId);
            }
        }

        /// <summary>
        /// The timestamp is the current time converted to UTC, and false is passed as the final
        /// flag.
        /// </summary>
        public async Task AddFileArchiveRecordAsync(Guid faId, string name)
        {
            using (await _writeLock.LockAsync())
            {
                await _faListInserter.InsertAsync(faId, name, DateTime.Now.ToUniversalTime(), false);
            }
        }

        /// <summary>
        /// Uses the updater that was built from the constructor parameter rather than the field;
        /// both hold the same connection.
        /// </summary>
        public async Task UpdateDatabaseIdAsync(Guid databaseId)
        {
            using (await _writeLock.LockAsync())
            {
                await _databaseIdUpdater.UpdateAsync(databaseId);
            }
        }

        /// <summary>
        /// Stores the subscription pair of object id and person id. RemoveSubscriptionAsync deletes
        /// by the same pair.
        /// </summary>
        public async Task AddSubscriptionAsync(Guid objId, int personId)
        {
            using (await _writeLock.LockAsync())
            {
                await _subscriptionsUpdater.UpdateAsync(objId, personId);
            }
        }

        public async Task RemoveSubscriptionAsync(Guid objId, int personId)
        {
            using (await _writeLock.LockAsync())
            {
                await _subscriptionsDeletor.DeleteAsync(objId, personId);
            }
        }

        /// <summary>
        /// No-op: lockNumber is ignored and a completed task is returned.
        /// </summary>
        public Task TryAcquireLockAsync(long lockNumber)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unpacks DExternalTask into the separate arguments ExternalTasksCreator expects, in the
        /// order shown.
        /// </summary>
        public async Task CreateExternalTaskAsync(DExternalTask task)
        {
            using(await _writeLock.LockAsync())
            {
                await _externalTasksCreator.CreateAsync(task.Id, task.Type, task.SourceId, task.ObjectId, task.ProjectId, task.GroupId, task.InitiatorId, task.DateCreated, task.TaskData);
            }
        }

        /// <summary>
        /// Returns the updater's bool result unchanged while the lock is still held.
        /// </summary>
        public async Task<bool> UpdateExternalTaskAsync(DExternalTask task)
        {
            using(await _writeLock.LockAsync())
            {
                return await _externalTaskUpdater.UpdateAsync(task);
            }
        }

        /// <summary>
        /// Cancels the external task by id through ExternalTaskCanceler.ExecuteAsync.
        /// </summary>
        public async Task CancelExternalTaskAsync(Guid id)
        {
            using (await _writeLock.LockAsync())
            {
                await _externalTaskCanceler.ExecuteAsync(id);
            }
        }

        /// <summary>
        /// Writes the new name, date and writable flag for the archive in one call.
        /// </summary>
        public async Task UpdateFileArchiveRecordAsync(Guid faId, string newName, DateTime date, bool newIsWritable)
        {
            using (await _writeLock.LockAsync())
            {
                await _faListRenamer.RenameAsync(faId, newName, date, newIsWritable);
            }
        }

        /// <summary>
        /// Deletes the archive record by its id.
        /// </summary>
        public async Task DeleteFileArchiveRecordAsync(Guid faId)
        {
            using (await _writeLock.LockAsync())
            {
                await _faListDeleter.DeleteAsync(faId);
            }
        }

        /// <summary>
        /// Builds the connection used by the public constructor through DatabaseConnector.Connect,
        /// passing false as its second argument.
        /// </summary>
        private static SQLiteConnection CreateConnection(string filePath)
        {
            return new DatabaseConnector().Connect(filePath, false);
        }
    }
}
