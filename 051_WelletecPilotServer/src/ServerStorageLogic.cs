/*
 * Exposes one facade for the server's persistence work: database id and version, backups,
 * transactions, objects, access records, changesets, people, organisation units, notifications,
 * settings, counters, rules, history, file archives and subscriptions. Every call goes to the
 * storage returned by the abstract Storage property, which subclasses supply, and nearly every
 * method awaits that call and returns its result unchanged. Three places add behaviour.
 * Transactions call Recreate first, object updates raise ObjectUpdated after storing, and person
 * and organisation unit updates raise Version before writing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Subclasses decide which storage the Storage property yields and what Recreate does. This
    /// base reads Storage afresh on every call, so a change in what the property returns takes
    /// effect on the next operation.
    /// </summary>
    internal abstract class ServerStorageLogic : IServerStorageLogic, IServerStorageHooks
    {
        /// <summary>
        /// Dispose releases only this field, not the Storage property. A subclass must assign it
        /// for disposal to reach a storage, and if it stays null, Dispose does nothing.
        /// </summary>
        protected IServerStorage _storage;

        protected abstract IServerStorage Storage { get; }

        /// <summary>
        /// Called at the start of both BeginTransaction overloads, before Storage is read. Whatever
        /// it sets up is therefore in place for the storage that opens the transaction.
        /// </summary>
        protected abstract void Recreate();

        /// <summary>
        /// Raised only by UpdateObjectAsync, after the storage has accepted the change. The event
        /// args carry this instance and the change itself.
        /// </summary>
        public event EventHandler<ObjectUpdatedHookEventArgs> ObjectUpdated;

        public void Dispose()
        {
            // The null-conditional call lets Dispose run safely when _storage was never assigned.
            // It does not go through the Storage property at all.
            _storage?.Dispose();
        }

        public async Task<long> GetDatabaseVersionAsync()
        {
            return await Storage.GetDatabaseVersionAsync();
        }

        public async Task<Guid> GetDatabaseIdAsync()
        {
            return await Storage.GetDatabaseIdAsync();
        }

        public async Task<IReadOnlyCollection<int>> GetSubscribersAsync(IEnumerable<Guid> objIds)
        {
            return await Storage.GetSubscribersAsync(objIds);
        }

        public void BackupDatabase(string backupname)
        {
            // Runs synchronously on the caller's thread, unlike most members. The backup name goes
            // to the storage without any check here.
            Storage.BackupDatabase(backupname);
        }

        public ITransaction BeginTransaction()
        {
            // Recreate runs first so that the Storage read on the next line sees whatever Recreate
            // changed. Swapping the two steps would open the transaction on the earlier state.
            Recreate();
            return Storage.BeginTransaction();
        }

        public async Task<ITransaction> BeginTransactionAsync()
        {
            // Keeps the synchronous overload's order: Recreate finishes before the storage begins
            // the transaction asynchronously.
            Recreate();
            return await Storage.BeginTransactionAsync();
        }

        public async Task<IReadOnlyList<AccessRecord>> LoadInheritableAccessAsync(Guid objectId)
        {
            return await Storage.LoadInheritableAccessAsync(objectId);
        }

        /// <summary>
        /// Получить наследуемые права доступа для объектов
        /// </summary>
        /// <param name="objIds">идентификаторы объектов</param>
        public async Task<IReadOnlyDictionary<Guid, IReadOnlyList<AccessRecord>>> LoadInheritableAccessAsync(IEnumerable<Guid> objIds)
        {
            // The ids pass through without deduplication or null checks, and the dictionary comes
            // back keyed exactly as the storage builds it.
            return await Storage.LoadInheritableAccessAsync(objIds);
        }

        /// <summary>
        /// Обновить наследуемые права доступа объекта
        /// </summary>
        /// <param name="objectId">id объекта</param>
        public async Task UpdateInheritableAccessAsync(Guid objectId, List<AccessRecord> records)
        {
            await Storage.UpdateInheritableAccessAsync(objectId, records);
        }

        public async Task<DMetadata> LoadMetadataAsync()
        {
            return await Storage.LoadMetadataAsync();
        }

        public async Task UpdateMetadataAsync(DMetadata metadata)
        {
            await Storage.UpdateMetadataAsync(metadata);
        }

        public async Task<DObject> LoadObjectAsync(Guid id)
        {
            return await Storage.LoadObjectAsync(id);
        }

        public async Task<long> GetObjectsCountAsync()
        {
            return await Storage.GetObjectsCountAsync();
        }

        public async Task<IReadOnlyList<DObject>> LoadObjectsAsync(int limit, int offset, System.Threading.CancellationToken ct)
        {
            // limit and offset go through unchanged, so the storage alone decides how zero or
            // negative values behave. ct is passed along so a caller can cancel a long page read.
            return await Storage.LoadObjectsAsync(limit, offset, ct);
        }

        public async Task UpdateObjectAsync(INChange change)
        {
            // The await comes before the event, so handlers only see changes that were stored. If
            // the storage throws, the exception leaves the method and no event is raised.
            await Storage.UpdateObjectAsync(change);
            // Handlers run synchronously on the continuation after the store completes. If a
            // handler throws, the exception reaches the UpdateObjectAsync caller even though the
            // change is already stored. With no subscribers, the null-conditional skips the call.
            ObjectUpdated?.Invoke(this, new ObjectUpdatedHookEventArgs(this, change));
        }

        public async Task<IReadOnlyList<Guid>> LoadAllObjectIdsAsync()
        {
            return await Storage.LoadAllObjectIdsAsync();
        }

        public async Task<IReadOnlyList<DChangeset>> LoadChangesetsAsync(long first, long last)
        {
            return await Storage.LoadChangesetsAsync(first, last);
        }

        public async Task AddChangesetAsync(DChangeset changeset)
        {
            await Storage.AddChangesetAsync(changeset);
        }

        public async Task<DChangeset> FindChangesetByIdentityAsync(Guid identity)
        {
            return await Storage.FindChangesetByIdentityAsync(identity);
        }

        public async Task<DChangeset> GetLastChangesetAsync()
        {
            return await Storage.GetLastChangesetAsync();
        }

        /// <summary>
        /// Запросить id последнего изменения
        /// </summary>
        public Task<long> GetLastChangesetIdAsync()
        {
            // Unlike its neighbours, this returns the storage task directly, without async and
            // await. The result and any asynchronous fault arrive through that same task. An
            // exception thrown synchronously by the storage call, however, surfaces at this call
            // site rather than inside a task.
            return Storage.GetLastChangesetIdAsync();
        }

        public async Task DeleteChangesetDataAsync(Guid changeId, Guid ruleId)
        {
            await Storage.DeleteChangesetDataAsync(changeId, ruleId);
        }


        public async Task<long> GetMaxPersonIdAsync()
        {
            return await Storage.GetMaxPersonIdAsync();
        }

        public async Task<long> GetMaxOrganisationUnitIdAsync()
        {
            return await Storage.GetMaxOrganisationUnitIdAsync();
        }

        public async Task<IReadOnlyList<DPerson>> LoadPeopleAsync()
        {
            return await Storage.LoadPeopleAsync();
        }

        public async Task<(DPerson person, string hash)> LoadPersonAsync(string login)
        {
            return await Storage.LoadPersonAsync(login);
        }

        public async Task<(DPerson person, string hash)> LoadPersonAsync(int id)
        {
            return await Storage.LoadPersonAsync(id);
        }

        public async Task UpdatePersonAsync(DPerson person, string hash)
        {
            // Version is raised on the caller's own object before the write; for example, a person
            // at Version 4 is stored as 5. The increment stays on the object even if the storage
            // call fails, and each call adds one more.
            person.Version++;
            await Storage.UpdatePersonAsync(person, hash);
        }

        public async Task UpdateOrganisationUnitAsync(DOrganisationUnit organisationUnit)
        {
            // Follows the same rule as people: the caller's organisation unit is bumped (7 becomes
            // 8) before the storage sees it, and a failed write leaves the bumped value in place.
            organisationUnit.Version++;
            await Storage.UpdateOrganisationUnitAsync(organisationUnit);
        }

        public async Task<DOrganisationUnit> GetOrganisationUnitAsync(int id)
        {
            return await Storage.GetOrganisationUnitAsync(id);
        }

        public async Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsAsync()
        {
            return await Storage.LoadOrganisationUnitsAsync();
        }

        public async Task DeleteNotificationsAsync(int personId)
        {
            await Storage.DeleteNotificationsAsync(personId);
        }

        public async Task<IReadOnlyList<DNotificationChangeset>> GetNotificationsAsync(int personId)
        {
            return await Storage.GetNotificationsAsync(personId);
        }

        public async Task InsertNotificationAsync(int userId, DNotificationChangeset notifications)
        {
            await Storage.InsertNotificationAsync(userId, notifications);
        }

        public async Task<DSettingsCollection> GetSettingsAsync(string userKey)
        {
            return await Storage.GetSettingsAsync(userKey);
        }

        public async Task UpdateSettingsAsync(string userKey, DSettingsCollection value)
        {
            await Storage.UpdateSettingsAsync(userKey, value);
        }

        public async Task<IReadOnlyList<string>> GetSettingsUserKeysAsync()
        {
            return await Storage.GetSettingsUserKeysAsync();
        }

        public async Task<IReadOnlyList<string>> GetCommonSettingsUserKeysAsync()
        {
            return await Storage.GetCommonSettingsUserKeysAsync();
        }

        public async Task<IReadOnlyList<string>> GetCounterNamesAsync()
        {
            return await Storage.GetCounterNamesAsync();
        }

        public async Task<IReadOnlyList<DCounter>> GetCountersAsync()
        {
            return await Storage.GetCountersAsync();
        }

        public async Task<DCounter> GetCounterAsync(string name)
        {
            return await Storage.GetCounterAsync(name);
        }

        public async Task UpdateCounterAsync(DCounter counter)
        {
            await Storage.UpdateCounterAsync(counter);
        }

        public async Task DeleteCounterAsync(string name)
        {
            await Storage.DeleteCounterAsync(name);
        }

        public async Task AddRuleAsync(DRule dRule)
        {
            await Storage.AddRuleAsync(dRule);
        }

        public async Task<IReadOnlyList<DRule>> GetRulesAsync()
        {
            return await Storage.GetRulesAsync();
        }

        public async Task AddChangesetRuleAsync(Guid ruleId, DChangesetData changeset)
        {
            await Storage.AddChangesetRuleAsync(ruleId, changeset);
        }

        public async Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule)
        {
            return await Storage.GetChangesetsByRuleAsync(rule);
        }

        public async Task<DHistoryItem> GetHistoryItemAsync(Guid id)
        {
            return await Storage.GetHistoryItemAsync(id);
        }

        public async Task AddHistoryItemAsync(DHistoryItem historyItem)
        {
            await Storage.AddHistoryItemAsync(historyItem);
        }

        public async Task DeleteHistoryItemsByObjectIdAsync(Guid objectId)
        {
            await Storage.DeleteHistoryItemsByObjectIdAsync(objectId);
        }

        // Файловые архивы

        public async Task<long> CountAllFilesArchiveEntriesAsync()
        {
            return await Storage.CountAllFilesArchiveEntriesAsync();
        }

        
        /// <summary>
        /// Returns the storage's list of (fileId, objectId, faId) tuples as is; nothing here
        /// filters or orders it.
        /// </summary>
        public async Task<IReadOnlyList<(Guid fileId, Guid objectId, Guid faId)>> GetAllFilesArchiveEntriesAsync()
        {
            return await Storage.GetAllFilesArchiveEntriesAsync();
        }

        public async Task<IReadOnlyList<(Guid faId, string name, DateTime date, bool isWritable)>> GetFileArchivesAsync()
        {
            return await Storage.GetFileArchivesAsync();
        }

        public async Task<long> CountFilesArchiveEntriesAsync(Guid faId)
        {
            return await Storage.CountFilesArchiveEntriesAsync(faId);
        }

        public async Task AddFileArchiveRecordAsync(Guid id, string name)
        {
            await Storage.AddFileArchiveRecordAsync(id, name);
        }
        
        public async Task DeleteFileArchiveRecordAsync(Guid id)
        {
            await Storage.DeleteFileArchiveRecordAsync(id);
        }
        
        public async Task UpdateFileArchiveRecordAsync(Guid id, string newName, DateTime date, bool isWritable)
        {
            await Storage.UpdateFileArchiveRecordAsync(id, newName, date, isWritable);
        }

        /// <summary>
        /// None of the three Mediate methods adds checks here. Whether the file or target archive
        /// exists, and what happens on an unknown id, is decided entirely by the storage.
        /// </summary>
        public async Task MediateMoveFileBetweenFasAsync(Guid fileId, Guid objectId, Guid toFaId)
        {
            await Storage.MediateMoveFileBetweenFasAsync(fileId, objectId, toFaId);
        }

        public async Task MediateAddFileToFileArchiveAsync(Guid fileId, Guid objectId, Guid toFaId)
        {
            await Storage.MediateAddFileToFileArchiveAsync(fileId, objectId, toFaId);
        }

        public async Task MediateRemoveFileFromFileArchiveAsync(Guid fileId)
        {
            await Storage.MediateRemoveFileFromFileArchiveAsync(fileId);
        }


        /// <summary>
        /// Добавляет в базу подписку на объект с идентификатором objId от имени пользователя с идентификатором personId
        /// </summary>
        public async Task AddSubscriptionAsync(Guid objId, int personId)
        {
            // Nothing here guards against duplicates, so adding the same objId and personId pair
            // twice leaves the outcome to the storage.
            await Storage.AddSubscriptionAsync(objId, personId);
        }

        /// <summary>
        /// Убирает подписку
        /// </summary>
        public async Task RemoveSubscriptionAsync(Guid objId, int personId)
        {
            await Storage.RemoveSubscriptionAsync(objId, personId);
        }

        public async Task<(Guid faId, Guid objId)> GetFaInfoByFileAsync(Guid fileId)
        {
            // Returns the storage's (faId, objId) pair for the file unchanged. A file id with no
            // archive entry is handled however the storage handles it.
            return await Storage.GetFaInfoByFileAsync(fileId);
        }
    }
}
