/*
 * Wraps a server storage backend and a journal store behind IServerStorageLogic, forwarding nearly
 * every call unchanged to the Storage property that derived classes supply. User-action writes go
 * to JournalStorage, while reads of user actions come from Storage. Two object-updating paths add
 * a step: once the store has accepted a change, the inheritable-access applier runs on it with
 * this instance, so access records are applied only to changes already persisted. Derived classes
 * pick the concrete backends by overriding Storage and JournalStorage, and Dispose releases only
 * what sits in the protected _storage field.
 */
using ITransaction = Welletec.Pilot.Core.ITransaction;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core
{
    public abstract class ServerStorageLogic : IServerStorageLogic
    {
        /// <summary>
        /// Dispose acts on this field rather than on the Storage property, so a derived class that
        /// wants the backend released on Dispose must assign it here.
        /// </summary>
        protected IServerStorage _storage;
        protected IJournalStorage _journal;
        /// <summary>
        /// Set once in the constructor and never null afterwards; used by UpdateObjectAsync and the
        /// batch UpdateChangesetAsync overload.
        /// </summary>
        private readonly IInheritableAccessApplier _inheritableAccessApplier;

        /// <summary>
        /// Read afresh on every forwarded call rather than cached by this class.
        /// </summary>
        protected abstract IServerStorage Storage { get; }

        /// <summary>
        /// Target only of AddUserActionAsync; every read, including GetUserActionsAsync, goes to
        /// Storage.
        /// </summary>
        protected abstract IJournalStorage JournalStorage { get; }

        protected ServerStorageLogic(IInheritableAccessApplier inheritableAccessApplier)
        {
            // Fails fast with ArgumentNullException so the update paths never meet a null applier.
            _inheritableAccessApplier = inheritableAccessApplier ?? throw new ArgumentNullException(nameof(inheritableAccessApplier));
        }

        public void Dispose()
        {
            // The null-conditional call makes Dispose a no-op when a derived class never assigned
            // _storage.
            _storage?.Dispose();
        }

        /// <summary>
        /// All filters pass straight through; how null optional filters, fromId and count are
        /// interpreted is left to the storage implementation.
        /// </summary>
        public async Task<List<DUserAction>> GetUserActionsAsync(int? personId,
            EventKind[] eventKinds,
            DateTime? startDate,
            DateTime? endDate,
            ulong? fromId,
            int count,
            int[] objectTypesIds)
        {
            return await Storage.GetUserActionsAsync(personId, eventKinds, startDate, endDate, fromId, count, objectTypesIds);
        }

        public async Task AddUserActionAsync(DUserAction userAction)
        {
            // Writes to the journal store, not to the main storage used by every other member.
            await JournalStorage.AddUserActionAsync(userAction);
        }

        public async Task<long> GetDatabaseVersionAsync()
        {
            return await Storage.GetDatabaseVersionAsync();
        }

        public async Task<Guid> GetDatabaseIdAsync()
        {
            return await Storage.GetDatabaseIdAsync();
        }

        /// <summary>
        /// The id sequence is handed on without being enumerated here, so any deferred query runs
        /// inside the storage call.
        /// </summary>
        public async Task<IReadOnlyCollection<int>> GetSubscribersAsync(IEnumerable<Guid> objIds)
        {
            return await Storage.GetSubscribersAsync(objIds);
        }

        /// <summary>
        /// Synchronous, unlike most members: the caller blocks until storage returns.
        /// </summary>
        public void BackupDatabase(string backupname)
        {
            Storage.BackupDatabase(backupname);
        }

        public async Task<DExternalTask> GetExternalTaskAsync(Guid id)
        {
            return await Storage.GetExternalTaskAsync(id);
        }

        /// <summary>
        /// The date window and the limit/offset paging are interpreted by storage; this layer adds
        /// no validation.
        /// </summary>
        public async Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset)
        {
            return await Storage.LoadExternalTasksAsync(type, initiatorId,  dateCreatedStart,  dateCreatedEnd,  limit, offset);
        }

        public async Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid guid)
        {
            return await Storage.LoadExternalTasksByStateAndGroupIdAsync(state, guid);
        }

        public async Task<DExternalTask> LoadFirstWaitingExternalTasksInGroupAsync(Guid guid)
        {
            return await Storage.LoadFirstWaitingExternalTasksInGroupAsync(guid);
        }

        /// <summary>
        /// Both the sync and async forms return the storage's own ITransaction unchanged; this
        /// class never commits or disposes it.
        /// </summary>
        public ITransaction BeginTransaction()
        {
            return Storage.BeginTransaction();
        }

        public async Task<ITransaction> BeginTransactionAsync()
        {
            return await Storage.BeginTransactionAsync();
        }

        #region IServerStorageReader
        /// <summary>
        /// Most members from here return the storage Task directly instead of awaiting it, which
        /// skips an extra async state machine; any exception still surfaces when the caller awaits.
        /// </summary>
        public Task<IReadOnlyList<AccessRecord>> LoadInheritableAccessAsync(Guid objectId)
        {
            return Storage.LoadInheritableAccessAsync(objectId);
        }

        /// <summary>
        /// Batch overload keyed by object id; the dictionary is returned exactly as storage built
        /// it.
        /// </summary>
        public Task<IReadOnlyDictionary<Guid, IReadOnlyList<AccessRecord>>> LoadInheritableAccessAsync(IEnumerable<Guid> objIds)
        {
            return Storage.LoadInheritableAccessAsync(objIds);
        }

        /// <summary>
        /// Goes straight to storage without calling the applier, so writing access records here
        /// does not itself trigger the applier.
        /// </summary>
        public Task UpdateInheritableAccessAsync(Guid objectId, List<AccessRecord> records)
        {
            return Storage.UpdateInheritableAccessAsync(objectId, records);
        }

        public Task<DMetadata> LoadMetadataAsync()
        {
            return Storage.LoadMetadataAsync();
        }

        public Task UpdateMetadataAsync(DMetadata metadata)
        {
            return Storage.UpdateMetadataAsync(metadata);
        }

        public Task<DObject> LoadObjectAsync(Guid id)
        {
            return Storage.LoadObjectAsync(id);
        }

        public Task<long> GetObjectsCountAsync()
        {
            return Storage.GetObjectsCountAsync();
        }

        public Task<IReadOnlyList<DObject>> LoadObjectsAsync(int limit, int offset, CancellationToken ct)
        {
            return Storage.LoadObjectsAsync(limit, offset, ct);
        }

        /// <summary>
        /// Order matters: the change is persisted first, with previousLastChange passed through to
        /// storage, and only then does the applier run with this instance, so it works through the
        /// same forwarding methods. If storage throws, the applier is never called.
        /// </summary>
        public async Task UpdateObjectAsync(INChange change, long previousLastChange)
        {
            await Storage.UpdateObjectAsync(change, previousLastChange);
            await _inheritableAccessApplier.ApplyAsync(this, change);
        }

        /// <summary>
        /// The batch goes straight to storage; unlike UpdateObjectAsync, no applier call follows.
        /// </summary>
        public async Task UpdateObjectsAsync(List<(DChange changes, long previousLastChange)> items)
        {
            await Storage.UpdateObjectsAsync(items);
        }

        public async Task UpdateChangesetAsync(DChangeset changeset)
        {
            await Storage.UpdateChangesetAsync(changeset);
        }

        public Task<IReadOnlyList<Guid>> LoadAllObjectIdsAsync()
        {
            return Storage.LoadAllObjectIdsAsync();
        }

        public Task<IReadOnlyList<DObject>> LoadObjectsAsync(IReadOnlyList<Guid> ids)
        {
            return Storage.LoadObjectsAsync(ids);
        }

        /// <summary>
        /// first and last bound a range of changeset ids; whether the bounds are inclusive is
        /// decided by storage.
        /// </summary>
        public Task<IReadOnlyList<DChangeset>> LoadChangesetsAsync(long first, long last)
        {
            return Storage.LoadChangesetsAsync(first, last);
        }

        /// <summary>
        /// Saves the changeset and all its changes in a single storage call, which returns the new
        /// changeset id.
        /// </summary>
        public async Task<long> UpdateChangesetAsync(DChangeset changeset, List<(DChange change, long lastChange)> items)
        {
            long id = await Storage.UpdateChangesetAsync(changeset, items).ConfigureAwait(false);
            // Changes are applied one at a time in list order, and only after the whole batch has
            // been stored.
            foreach(var change in items)
            {
                // Stamps the id into each change's New state before applying, so the applier sees
                // the final value; if storage returns 42, every change's New.LastChange becomes 42
                // whatever it held before.
                change.change.New.LastChange = id;
                // ConfigureAwait(false) keeps continuations off any captured context. An exception
                // from one change stops the loop, leaving later changes unapplied although the
                // changeset is already stored.
                await _inheritableAccessApplier.ApplyAsync(this, change.change).ConfigureAwait(false);
            }

            return id;
        }

        public Task<DChangeset> FindChangesetByIdentityAsync(Guid identity)
        {
            return Storage.FindChangesetByIdentityAsync(identity);
        }

        public Task<DChangeset> GetLastChangesetAsync()
        {
            return Storage.GetLastChangesetAsync();
        }

        public Task<long> GetLastChangesetIdAsync()
        {
            return Storage.GetLastChangesetIdAsync();
        }

        public Task DeleteChangesetDataAsync(Guid changeId, Guid ruleId)
        {
            return Storage.DeleteChangesetDataAsync(changeId, ruleId);
        }

        public Task<int> GetMaxPersonIdAsync()
        {
            return Storage.GetMaxPersonIdAsync();
        }

        public Task<int> GetMaxOrganisationUnitIdAsync()
        {
            return Storage.GetMaxOrganisationUnitIdAsync();
        }

        public Task<IReadOnlyList<DPerson>> LoadPeopleAsync()
        {
            return Storage.LoadPeopleAsync();
        }

        /// <summary>
        /// Passes the caller's last known change value to storage as the filter;
        /// LoadOrganisationUnitsChangedAsync does the same for units.
        /// </summary>
        public Task<IReadOnlyList<DPerson>> LoadPeopleChangedAsync(long lastKnownChange)
        {
            return Storage.LoadPeopleChangedAsync(lastKnownChange);
        }

        /// <summary>
        /// Returns the person and a string as a tuple; the two overloads differ only in the lookup
        /// key, login or id.
        /// </summary>
        public Task<(DPerson, string)> LoadPersonAsync(string login)
        {
            return Storage.LoadPersonAsync(login);
        }

        public Task<(DPerson, string)> LoadPersonAsync(int id)
        {
            return Storage.LoadPersonAsync(id);
        }

        public async Task UpdatePersonAsync(DPerson person, string hash)
        {
            await Storage.UpdatePersonAsync(person, hash);
        }

        /// <summary>
        /// update all person field but password
        /// </summary>
        public async Task UpdatePersonDataAsync(DPerson person)
        {
            await Storage.UpdatePersonDataAsync(person);
        }

        /// <summary>
        /// Counterpart to UpdatePersonDataAsync: takes the person id and hash rather than a whole
        /// DPerson.
        /// </summary>
        public Task UpdatePersonPasswordAsync(int personId, string hash)
        {
            return Storage.UpdatePersonPasswordAsync(personId, hash);
        }

        /// <summary>
        /// The three Lock*Async methods only forward; what each lock covers and how long it holds
        /// is decided by the storage backend.
        /// </summary>
        public async Task LockPeopleTableAsync()
        {
            await Storage.LockPeopleTableAsync();
        }

        public async Task LockOrgUnitTableAsync()
        {
            await Storage.LockOrgUnitTableAsync();
        }

        public async Task LockMetadataTableAsync()
        {
            await Storage.LockMetadataTableAsync();
        }


        public async Task UpdateOrganisationUnitAsync(DOrganisationUnit organisationUnit)
        {
            await Storage.UpdateOrganisationUnitAsync(organisationUnit);
        }

        public Task<DOrganisationUnit> GetOrganisationUnitAsync(int id)
        {
            return Storage.GetOrganisationUnitAsync(id);
        }

        public Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsChangedAsync(long lastKnownChange)
        {
            return Storage.LoadOrganisationUnitsChangedAsync(lastKnownChange);
        }

        public Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsAsync()
        {
            return Storage.LoadOrganisationUnitsAsync();
        }

        #region notifications
        public Task DeleteNotificationsAsync(int personId)
        {
            return Storage.DeleteNotificationsAsync(personId);
        }

        public Task<IReadOnlyList<DNotificationChangeset>> GetNotificationsAsync(int personId)
        {
            return Storage.GetNotificationsAsync(personId);
        }

        public Task InsertNotificationAsync(int userId, DNotificationChangeset notifications)
        {
            return Storage.InsertNotificationAsync(userId, notifications);
        }

        #endregion

        #region Settings

        public Task<DSettingsCollection> GetSettingsAsync(string userKey)
        {
            return Storage.GetSettingsAsync(userKey);
        }

        public Task UpdateSettingsAsync(string userKey, DSettingsCollection value)
        {
            return Storage.UpdateSettingsAsync(userKey, value);
        }

        public Task<IReadOnlyList<string>> GetSettingsUserKeysAsync()
        {
            return Storage.GetSettingsUserKeysAsync();
        }

        public Task<IReadOnlyList<string>> GetCommonSettingsUserKeysAsync()
        {
            return Storage.GetCommonSettingsUserKeysAsync();
        }

        #endregion

        #region Counters

        public Task<IReadOnlyList<string>> GetCounterNamesAsync()
        {
            return Storage.GetCounterNamesAsync();
        }

        public Task<IReadOnlyList<DCounter>> GetCountersAsync()
        {
            return Storage.GetCountersAsync();
        }

        public Task<DCounter> GetCounterAsync(string name)
        {
            return Storage.GetCounterAsync(name);
        }

        public Task UpdateCounterAsync(DCounter counter)
        {
            return Storage.UpdateCounterAsync(counter);
        }

        public Task DeleteCounterAsync(string name)
        {
            return Storage.DeleteCounterAsync(name);
        }

        #endregion

        #region Rules

        public Task AddRuleAsync(DRule dRule)
        {
            return Storage.AddRuleAsync(dRule);
        }

        public Task<IReadOnlyList<DRule>> GetRulesAsync()
        {
            return Storage.GetRulesAsync();
        }

        public Task AddChangesetRuleAsync(Guid ruleId, DChangesetData changeset)
        {
            return Storage.AddChangesetRuleAsync(ruleId, changeset);
        }

        public Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule)
        {
            return Storage.GetChangesetsByRuleAsync(rule);
        }

        public Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule, int changesetsLimit)
        {
            return Storage.GetChangesetsByRuleAsync(rule, changesetsLimit);
        }

        #endregion

        public Task<DHistoryItem> GetHistoryItemAsync(Guid id)
        {
            return Storage.GetHistoryItemAsync(id);
        }

        public Task AddHistoryItemAsync(DHistoryItem historyItem)
        {
            return Storage.AddHistoryItemAsync(historyItem);
        }

        public Task DeleteHistoryItemsByObjectIdAsync(Guid objectId)
        {
            return Storage.DeleteHistoryItemsByObjectIdAsync(objectId);
        }

        public Task<long> CountAllFilesArchiveEntriesAsync()
        {
            return Storage.CountAllFilesArchiveEntriesAsync();
        }

        /// <summary>
        /// Entries are tuples of file, owning object and file-archive ids; this overload narrows
        /// the result to one archive, the next returns every archive's entries.
        /// </summary>
        public Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> GetAllFilesArchiveEntriesAsync(Guid faId)
        {
            return Storage.GetAllFilesArchiveEntriesAsync(faId);
        }

        public Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> GetAllFilesArchiveEntriesAsync()
        {
            return Storage.GetAllFilesArchiveEntriesAsync();
        }

        public Task<IReadOnlyList<(Guid Id, string Name, DateTime CreationDate, bool IsWritable)>> GetFileArchivesAsync()
        {
            return Storage.GetFileArchivesAsync();
        }

        public Task<long> CountFilesArchiveEntriesAsync(Guid faId)
        {
            return Storage.CountFilesArchiveEntriesAsync(faId);
        }

        public Task AddFileArchiveRecordAsync(Guid id, string name)
        {
            return Storage.AddFileArchiveRecordAsync(id, name);
        }

        public Task DeleteFileArchiveRecordAsync(Guid id)
        {
            return Storage.DeleteFileArchiveRecordAsync(id);
        }

        public Task UpdateFileArchiveRecordAsync(Guid id, string newName, DateTime date, bool isWritable)
        {
            return Storage.UpdateFileArchiveRecordAsync(id, newName, date, isWritable);
        }

        /// <summary>
        /// The Mediate* methods pass file moves, additions and removals between archives to
        /// storage, one call each.
        /// </summary>
        public Task MediateMoveFileBetweenFasAsync(Guid fileId, Guid objectId, Guid toFaId)
        {
            return Storage.MediateMoveFileBetweenFasAsync(fileId, objectId, toFaId);
        }

        public Task MediateAddFileToFileArchiveAsync(Guid fileId, Guid objectId, Guid toFaId)
        {
            return Storage.MediateAddFileToFileArchiveAsync(fileId, objectId, toFaId);
        }

        public Task MediateRemoveFileFromFileArchiveAsync(Guid fileId)
        {
            return Storage.MediateRemoveFileFromFileArchiveAsync(fileId);
        }

        public Task UpdateDatabaseIdAsync(Guid databaseId)
        {
            return Storage.UpdateDatabaseIdAsync(databaseId);
        }

        public Task AddSubscriptionAsync(Guid objId, int personId)
        {
            return Storage.AddSubscriptionAsync(objId, personId);
        }

        public Task RemoveSubscriptionAsync(Guid objId, int personId)
        {
            return Storage.RemoveSubscriptionAsync(objId, personId);
        }
        #endregion

        public Task CreateExternalTaskAsync(DExternalTask task)
        {
           return Storage.CreateExternalTaskAsync(task);
        }

        /// <summary>
        /// Returns storage's bool unchanged; this class attaches no meaning to false.
        /// </summary>
        public Task<bool> UpdateExternalTaskAsync(DExternalTask task)
        {
            return Storage.UpdateExternalTaskAsync(task);
        }

        public Task CancelExternalTaskAsync(Guid id)
        {
           return Storage.CancelExternalTaskAsync(id);
        }

        /// <summary>
        /// The signature carries no result, so whether the lock was obtained is not reported
        /// through a return value here.
        /// </summary>
        public Task TryAcquireLockAsync(long lockId)
        {
            return Storage.TryAcquireLockAsync(lockId);
        }

        public Task<(Guid ObjectId, Guid FaId)> GetFaInfoByFileAsync(Guid fileId)
        {
            return Storage.GetFaInfoByFileAsync(fileId);
        }
    }
}
