/*
 * Declares the read side of the server's storage: metadata, objects, changesets, people,
 * organisation units, settings, counters, rules, history items, access records, file archive
 * entries, subscribers and external tasks, plus the journal reads inherited from
 * IJournalStorageReader. Nearly every read returns a Task, and BackupDatabase is the only
 * synchronous member. Callers that page through objects can pair GetObjectsCountAsync with the
 * limit-and-offset overload of LoadObjectsAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public interface IServerStorageReader : IJournalStorageReader, IDisposable
    {
        Task<DMetadata> LoadMetadataAsync();

        Task<DObject> LoadObjectAsync(Guid id);

        Task<long> GetObjectsCountAsync();

        /// <summary>
        /// Reads one page of objects selected by limit and offset; this is the only read here that
        /// accepts a CancellationToken.
        /// </summary>
        Task<IReadOnlyList<DObject>> LoadObjectsAsync(int limit, int offset, CancellationToken ct);

        Task<IReadOnlyList<Guid>> LoadAllObjectIdsAsync();

        Task<IReadOnlyList<DObject>> LoadObjectsAsync(IReadOnlyList<Guid> ids);

        /// <summary>
        /// Loads changesets for a range given by two long bounds, the same numeric type that
        /// GetLastChangesetIdAsync returns.
        /// </summary>
        Task<IReadOnlyList<DChangeset>> LoadChangesetsAsync(long first, long last);

        Task<DChangeset> FindChangesetByIdentityAsync(Guid identity);

        Task<DChangeset> GetLastChangesetAsync();

        Task<long> GetLastChangesetIdAsync();

        Task<int> GetMaxPersonIdAsync();

        Task<int> GetMaxOrganisationUnitIdAsync();

        Task<IReadOnlyList<DPerson>> LoadPeopleAsync();

        /// <summary>
        /// Takes the last change number the caller already knows, so a caller can refresh people
        /// without reloading the full list from LoadPeopleAsync.
        /// </summary>
        Task<IReadOnlyList<DPerson>> LoadPeopleChangedAsync(long lastKnownChange);

        /// <summary>
        /// Both overloads return the person together with the stored password hash as one tuple, so
        /// a credential check needs no second read.
        /// </summary>
        Task<(DPerson person, string passwordHash)> LoadPersonAsync(string login);

        Task<(DPerson person, string passwordHash)> LoadPersonAsync(int id);

        Task<DOrganisationUnit> GetOrganisationUnitAsync(int id);

        Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsAsync();

        Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsChangedAsync(long lastKnownChange);

        Task<long> GetDatabaseVersionAsync();

        Task<Guid> GetDatabaseIdAsync();

        Task<IReadOnlyList<DNotificationChangeset>> GetNotificationsAsync(int personId);

        Task<DSettingsCollection> GetSettingsAsync(string userKey);

        Task<IReadOnlyList<string>> GetSettingsUserKeysAsync();

        Task<IReadOnlyList<string>> GetCommonSettingsUserKeysAsync();

        Task<IReadOnlyList<string>> GetCounterNamesAsync();

        Task<DCounter> GetCounterAsync(string name);

        Task<IReadOnlyList<DCounter>> GetCountersAsync();

        Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule);

        /// <summary>
        /// Same query as the overload above, with changesetsLimit bounding how many changesets come
        /// back.
        /// </summary>
        Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule, int changesetsLimit);

        Task<IReadOnlyList<DRule>> GetRulesAsync();

        Task<DHistoryItem> GetHistoryItemAsync(Guid id);

        Task<IReadOnlyList<AccessRecord>> LoadInheritableAccessAsync(Guid objectId);

        Task<IReadOnlyDictionary<Guid, IReadOnlyList<AccessRecord>>> LoadInheritableAccessAsync(IEnumerable<Guid> objIds);

        Task<IReadOnlyList<(Guid Id, string Name, DateTime CreationDate, bool IsWritable)>> GetFileArchivesAsync();

        Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> GetAllFilesArchiveEntriesAsync(Guid faId);

        Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> GetAllFilesArchiveEntriesAsync();

        Task<long> CountAllFilesArchiveEntriesAsync();

        Task<long> CountFilesArchiveEntriesAsync(Guid faId);

        Task<(Guid ObjectId, Guid FaId)> GetFaInfoByFileAsync(Guid fileId);

        Task<IReadOnlyCollection<int>> GetSubscribersAsync(IEnumerable<Guid> objIds);

        void BackupDatabase(string backupname);

        Task<DExternalTask> GetExternalTaskAsync(Guid id);

        Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset);

        Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid guid);

        Task<DExternalTask> LoadFirstWaitingExternalTasksInGroupAsync(Guid guid);
    }
}
