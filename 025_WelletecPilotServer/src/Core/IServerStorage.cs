/*
 * Write side of server storage, layered over the object reader, the journal reader and
 * ITransactionStorage. It updates objects, changesets, metadata, persons, organisation units,
 * notifications, settings, counters, rules, history, inheritable access, subscriptions, external
 * tasks and file archive records, and it mediates moving files between archives. Tables are locked
 * through the LockPeopleTable, LockOrgUnitTable and LockMetadataTable calls, and
 * TryAcquireLockAsync takes a lock by numeric id.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public interface IServerStorage : IServerStorageReader, IJournalStorageReader, ITransactionStorage
    {
        Task UpdateMetadataAsync(DMetadata metadata);
        /// <summary>
        /// Each object update carries its previousLastChange value, and the batch overloads below
        /// pair each change with its own value in the same way.
        /// </summary>
        Task UpdateObjectAsync(INChange obj, long previousLastChange);
        Task UpdateObjectsAsync(List<(DChange changes, long previousLastChange)> items);
        Task UpdateChangesetAsync(DChangeset changeset);
        /// <summary>
        /// Unlike the overload above, this one also takes the changed objects with their last
        /// change values, and it returns a long.
        /// </summary>
        Task<long> UpdateChangesetAsync(DChangeset changeset, List<(DChange change, long lastChange)> items);
        Task UpdatePersonAsync(DPerson person, string hash);
        Task UpdatePersonDataAsync(DPerson person);
        Task UpdatePersonPasswordAsync(int personId, string hash);
        Task LockPeopleTableAsync();
        Task LockOrgUnitTableAsync();
        Task LockMetadataTableAsync();
        Task UpdateOrganisationUnitAsync(DOrganisationUnit organisationUnit);
        Task DeleteNotificationsAsync(int personId);
        Task InsertNotificationAsync(int userId, DNotificationChangeset notifications);
        Task UpdateSettingsAsync(string userKey, DSettingsCollection value);
        Task UpdateCounterAsync(DCounter counter);
        Task DeleteCounterAsync(string name);
        Task AddRuleAsync(DRule dRule);
        Task AddChangesetRuleAsync(Guid ruleId, DChangesetData changeset);
        Task DeleteChangesetDataAsync(Guid changeId, Guid ruleId);
        Task AddHistoryItemAsync(DHistoryItem historyItem);
        Task DeleteHistoryItemsByObjectIdAsync(Guid objectId);
        Task UpdateInheritableAccessAsync(Guid objectId, List<AccessRecord> records);
        Task AddFileArchiveRecordAsync(Guid id, string name);
        Task DeleteFileArchiveRecordAsync(Guid id);
        Task UpdateFileArchiveRecordAsync(Guid id, string newName, DateTime date, bool newIsWritable);
        Task MediateMoveFileBetweenFasAsync(Guid fileId, Guid objectId, Guid toFaId);
        Task MediateAddFileToFileArchiveAsync(Guid fileId, Guid objectId, Guid toFaId);
        Task MediateRemoveFileFromFileArchiveAsync(Guid fileId);
        Task UpdateDatabaseIdAsync(Guid databaseId);
        Task AddSubscriptionAsync(Guid objId, int personId);
        Task RemoveSubscriptionAsync(Guid objId, int personId);
        Task CreateExternalTaskAsync(DExternalTask task);
        /// <summary>
        /// Among the external task calls, only the update returns a bool; create and cancel return
        /// no value.
        /// </summary>
        Task<bool> UpdateExternalTaskAsync(DExternalTask task);
        Task CancelExternalTaskAsync(Guid id);

        Task TryAcquireLockAsync(long lockId);
    }
}
