/*
 * Implements the SQLite write side of server storage on top of ServerStorageReader. One
 * SQLiteConnection is opened from a file, handed to the reader base through AsConnectionPool and
 * given to a set of single-purpose command objects (updaters, deleters, inserters). Each public
 * write method takes the AsyncLock _writeLock and then delegates to one or a few of those objects,
 * so statements from concurrent callers run one at a time. Callers start transactions through
 * BeginTransaction, while the two rule/changeset-data methods open their own because they must
 * change two tables together. The table-lock and numbered-lock methods do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common.Utils;

namespace Welletec.Pilot.Server;

internal class ServerStorage : ServerStorageReader, IServerStorage
{
    /// <summary>
    /// Owned by this instance: every command object below is built on it, and Dispose closes it
    /// after them.
    /// </summary>
    private readonly SQLiteConnection _connection;

    /// <summary>
    /// Each of these is constructed once on the connection and reused for every call to the
    /// matching method below. MetadataUpdater, for example, keeps one command and one parameter
    /// across calls.
    /// </summary>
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
    /// Serializes the statements issued on the shared connection. Command objects such as
    /// MetadataUpdater reuse a single parameter, so without this lock two overlapping calls could
    /// overwrite each other's values before executing.
    /// </summary>
    private readonly AsyncLock _writeLock = new();

    /// <summary>
    /// Opens the database file through CreateConnection and chains to the private constructor, so
    /// one connection object reaches both the base reader and the command objects.
    /// </summary>
    public ServerStorage(string filename, IJournalStorage journalStorage) : this(CreateConnection(filename), journalStorage) { }

    /// <summary>
    /// The base reader receives this same connection object, wrapped by AsConnectionPool, before
    /// any command object is created on it.
    /// </summary>
    private ServerStorage(SQLiteConnection connection, IJournalStorage journalStorage)
        : base(connection.AsConnectionPool(), journalStorage)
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
        _counterDeleter = new CounterDeleter(_connection);
        _ruleUpdater = new RuleUpdater(_connection);
        _changesetDataUpdater = new ChangesetDataUpdater(_connection);
        _ruleChangesetDataUpdater = new RuleChangesetDataUpdater(_connection);
        _ruleChangesetDataDeletor = new RuleChangesetDataDeletor(_connection);
        _changesetDataDeletor = new ChangesetDataDeletor(_connection);
        _ruleChangesetChecker = new RuleChangesetChecker(_connection);
        _historyItemUpdater = new HistoryItemUpdater(_connection);
        _historyItemDeletor = new HistoryItemDeletor(_connection);
        _inheritableAccessUpdater = new InheritableAccessUpdater(_connection);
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
    /// Command objects are disposed before the connection they were built on, and the base reader
    /// is disposed last, after this class has released its own resources.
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
            _connection.Dispose();
        }
        base.Dispose();
    }
    /// <summary>
    /// The write lock is held only while the transaction is begun and is released when the method
    /// returns, so it does not span the transaction. Each later write made inside that transaction
    /// takes the lock again on its own. ReadCommitted is the requested isolation level.
    /// </summary>
    public ITransaction BeginTransaction()
    {
        using var l = _writeLock.Lock();
        return new SqliteTransaction(_connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted));
    }

    /// <summary>
    /// Async counterpart of BeginTransaction, with the same short lock scope.
    /// </summary>
    public async Task<ITransaction> BeginTransactionAsync()
    {
        using var l = await _writeLock.LockAsync();
        return new SqliteTransaction(_connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted));
    }

    public async Task UpdateMetadataAsync(DMetadata metadata)
    {
        using var l = await _writeLock.LockAsync();

        await _metadataUpdater.UpdateAsync(metadata);
    }

    /// <summary>
    /// Only the new state of the change (change.New) is written. previousLastChange is passed
    /// through to the updater unchanged.
    /// </summary>
    public async Task UpdateObjectAsync(INChange change, long previousLastChange)
    {
        using var l = await _writeLock.LockAsync();
        await _objectUpdater.UpdateAsync(change.New, previousLastChange);
    }

    /// <summary>
    /// One lock acquisition covers the whole list, so no other write on this instance can run
    /// between items. No transaction is opened here, so whether the list is applied all-or-nothing
    /// depends on the caller's transaction.
    /// </summary>
    public async Task UpdateObjectsAsync(List<(DChange change, long previousLastChangeset)> items)
    {
        using var l = await _writeLock.LockAsync();
        foreach(var item in items)
            await _objectUpdater.UpdateAsync(item.change.New, item.previousLastChangeset);
    }

    /// <summary>
    /// Creates the changeset first to obtain its id, then writes the changeset. For each item it
    /// calls the last-change updater with the object's id, the new id and that item's previous last
    /// change. Example: with objects A and B whose previous values are 7 and 9 and a new id of 12,
    /// the calls are (A, 12, 7) and (B, 12, 9), and 12 is returned.
    /// </summary>
    public async Task<long> UpdateChangesetAsync(DChangeset changeset, List<(DChange change, long previousLastChange)> items)
    {
        using var l = await _writeLock.LockAsync();
        var id = await _changesetCreator.CreateAsync(changeset);
        await _changesetUpdater.UpdateAsync(changeset);
        foreach (var item in items)
            await _lastChangeUpdater.UpdateAsync(item.change.New.Id, id, item.previousLastChange);

        return id;
    }

    /// <summary>
    /// This overload only rewrites an existing changeset. It neither creates one nor touches any
    /// last-change values.
    /// </summary>
    public async Task UpdateChangesetAsync(DChangeset changeset)
    {
        using var l = await _writeLock.LockAsync();
        await _changesetUpdater.UpdateAsync(changeset);
    }

    /// <summary>
    /// Person writes come in three widths: this one passes the person together with a password
    /// hash, UpdatePersonDataAsync passes only the person, and UpdatePersonPasswordAsync passes
    /// only the id and hash.
    /// </summary>
    public async Task UpdatePersonAsync(DPerson person, string hash)
    {
        using var l = await _writeLock.LockAsync();
        await _personUpdater.UpdateAsync(person, hash);
    }

    public async Task UpdatePersonDataAsync(DPerson person)
    {
        using var l = await _writeLock.LockAsync();
        await _personDataUpdater.UpdateAsync(person);
    }

    public async Task UpdatePersonPasswordAsync(int personId, string hash)
    {
        using var l = await _writeLock.LockAsync();
        await _personPasswordUpdater.UpdateAsync(personId, hash);
    }

    public Task LockPeopleTableAsync()
    {
        // Нет необходимости для Sqlite, т.к. он файловый и однопоточный 
        return Task.CompletedTask;
    }

    public Task LockOrgUnitTableAsync()
    {
        // Нет необходимости для Sqlite, т.к. он файловый и однопоточный 
        return Task.CompletedTask;
    }

    public async Task UpdateOrganisationUnitAsync(DOrganisationUnit organisationUnit)
    {
        using var l = await _writeLock.LockAsync();
        await _organizationUnitUpdater.UpdateAsync(organisationUnit);
    }

    public async Task DeleteNotificationsAsync(int personId)
    {
        using var l = await _writeLock.LockAsync();
        await _notificationDeleter.DeleteAsync(personId);
    }

    public async Task InsertNotificationAsync(int userId, DNotificationChangeset notification)
    {
        using var l = await _writeLock.LockAsync();
        await _notificationUpdater.InsertAsync(userId, notification);
    }

    public async Task UpdateSettingsAsync(string userKey, DSettingsCollection value)
    {
        using var l = await _writeLock.LockAsync();
        await _settingsUpdater.UpdateAsync(userKey, value);
    }

    public async Task UpdateCounterAsync(DCounter counter)
    {
        using var l = await _writeLock.LockAsync();
        await _counterUpdater.UpdateAsync(counter);
    }

    public async Task DeleteCounterAsync(string name)
    {
        using var l = await _writeLock.LockAsync();
        await _counterDeleter.DeleteAsync(name);
    }
    
    public async Task AddRuleAsync(DRule dRule)
    {
        using var l = await _writeLock.LockAsync();
        await _ruleUpdater.UpdateAsync(dRule);
    }

    /// <summary>
    /// Opens its own ReadCommitted transaction under the write lock so the changeset data and its
    /// rule link are written together. If either write throws, CommitAsync is never reached and the
    /// transaction is disposed uncommitted.
    /// </summary>
    public async Task AddChangesetRuleAsync(Guid ruleId, DChangesetData changeset)
    {
        using var l = await _writeLock.LockAsync();
        using ITransaction tran = new SqliteTransaction(_connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted));
        await _changesetDataUpdater.UpdateAsync(changeset);
        await _ruleChangesetDataUpdater.UpdateAsync(ruleId, changeset.Identity);
        
        await tran.CommitAsync();
    }

    /// <summary>
    /// This method takes (changesetDataId, ruleId), but the deletor takes (ruleId,
    /// changesetDataId). The rule link is removed before the check runs, so the check sees the
    /// table without it. The changeset data row is deleted only when CheckAsync then returns false,
    /// and both steps commit together or not at all.
    /// </summary>
    public async Task DeleteChangesetDataAsync(Guid changesetDataId, Guid ruleId)
    {
        using var l = await _writeLock.LockAsync();
        using ITransaction tran = new SqliteTransaction(_connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted));
        await _ruleChangesetDataDeletor.DeleteAsync(ruleId, changesetDataId);
        if (!await _ruleChangesetChecker.CheckAsync(changesetDataId))
            await _changesetDataDeletor.DeleteAsync(changesetDataId);

        await tran.CommitAsync();
    }

    public async Task AddHistoryItemAsync(DHistoryItem historyItem)
    {
        using var l = await _writeLock.LockAsync();
        await _historyItemUpdater.UpdateAsync(historyItem);
    }

    public async Task DeleteHistoryItemsByObjectIdAsync(Guid objectId)
    {
        using var l = await _writeLock.LockAsync();
        await _historyItemDeletor.DeleteAsync(objectId);
    }

    public async Task UpdateInheritableAccessAsync(Guid objectId, List<AccessRecord> records)
    {
        using var l = await _writeLock.LockAsync();
        await _inheritableAccessUpdater.UpdateAsync(objectId, records);
    }

    /// <summary>
    /// Each of the three Mediate methods takes the write lock and forwards its arguments unchanged
    /// to one mediator-files command. Removal is keyed by file id alone.
    /// </summary>
    public async Task MediateMoveFileBetweenFasAsync(Guid fileId, Guid objectId, Guid toFaId)
    {
        using var l = await _writeLock.LockAsync();
        await _faEntryListUpdater.UpdateAsync(fileId, objectId, toFaId);
    }

    public async Task MediateAddFileToFileArchiveAsync(Guid fileId, Guid toObjectId, Guid toFaId)
    {
        using var l = await _writeLock.LockAsync();
        await _faEntryListAdder.AddAsync(fileId, toObjectId, toFaId);
    }

    public async Task MediateRemoveFileFromFileArchiveAsync(Guid fileId)
    {
        using var l = await _writeLock.LockAsync();
        await _faEntryListDeleter.DeleteAsync(fileId);
    }

    /// <summary>
    /// The record's date is the current time converted to UTC, and the final argument is always
    /// false for records created here. UpdateFileArchiveRecordAsync instead takes its date and
    /// newIsWritable from the caller.
    /// </summary>
    public async Task AddFileArchiveRecordAsync(Guid faId, string name)
    {
        using var l = await _writeLock.LockAsync();
        await _faListInserter.InsertAsync(faId, name, DateTime.Now.ToUniversalTime(), false);
    }

    public async Task UpdateDatabaseIdAsync(Guid databaseId)
    {
        using var l = await _writeLock.LockAsync();
        await _databaseIdUpdater.UpdateAsync(databaseId);   
    }

    public async Task AddSubscriptionAsync(Guid objId, int personId)
    {
        using var l = await _writeLock.LockAsync();
        await _subscriptionsUpdater.UpdateAsync(objId, personId);
    }

    public async Task RemoveSubscriptionAsync(Guid objId, int personId)
    {
        using var l = await _writeLock.LockAsync();
        await _subscriptionsDeletor.DeleteAsync(objId, personId);
    }

    public Task TryAcquireLockAsync(long lockNumber)
    {
        //Не используется для sqlite.
        return Task.CompletedTask;
        
    }

    /// <summary>
    /// Task fields are passed positionally, so the creator's parameter order must match this list
    /// exactly.
    /// </summary>
    public async Task CreateExternalTaskAsync(DExternalTask task)
    {
        using var l = await _writeLock.LockAsync();
        await _externalTasksCreator.CreateAsync(task.Id, task.Type, task.SourceId, task.ObjectId, task.ProjectId, task.GroupId, task.InitiatorId, task.DateCreated, task.TaskData);
    }

    /// <summary>
    /// Returns the updater's boolean unchanged to the caller.
    /// </summary>
    public async Task<bool> UpdateExternalTaskAsync(DExternalTask task)
    {
        using var l = await _writeLock.LockAsync();
        return await _externalTaskUpdater.UpdateAsync(task);
    }

    public async Task CancelExternalTaskAsync(Guid id)
    {
        using var l = await _writeLock.LockAsync();
        await _externalTaskCanceler.ExecuteAsync(id);
    }

    /// <summary>
    /// Writes the new name, date and newIsWritable in one call, all supplied by the caller.
    /// </summary>
    public async Task UpdateFileArchiveRecordAsync(Guid faId, string newName, DateTime date, bool newIsWritable)
    {
        using var l = await _writeLock.LockAsync();
        await _faListRenamer.RenameAsync(faId, newName, date, newIsWritable);
    }

    public async Task DeleteFileArchiveRecordAsync(Guid faId)
    {
        using var l = await _writeLock.LockAsync();
        await _faListDeleter.DeleteAsync(faId);
    }

    /// <summary>
    /// Static so it can run in the constructor chain before any instance field exists.
    /// </summary>
    private static SQLiteConnection CreateConnection(string filePath)
    {
        return new DatabaseConnector().Connect(filePath, false);
    }
}
