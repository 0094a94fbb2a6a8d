/*
 * Defines the read side of server storage, with asynchronous loads of metadata, objects,
 * changesets, people, organisation units, settings, counters, rules, access records, file archives
 * and external tasks, plus one synchronous backup call. Objects can be read one at a time, by a
 * list of ids, or in pages through limit and offset with cancellation. The people and organisation
 * unit queries have overloads that take a last known change number. The interface also extends the
 * journal reader and is disposable.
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
        /// Paging overload: limit bounds the page size, offset skips that many objects, and the
        /// token lets a long scan be cancelled.
        /// </summary>
        Task<IReadOnlyList<DObject>> LoadObjectsAsync(int limit, int offset, CancellationToken ct);
        Task<IReadOnlyList<Guid>> LoadAllObjectIdsAsync();

        Task<IReadOnlyList<DObject>> LoadObjectsAsync(IReadOnlyList<Guid> ids);

        /// <summary>
        /// Takes a range of changeset numbers from first to last, using the same long numbering
        /// that GetLastChangesetIdAsync returns.
        /// </summary>
        Task<IReadOnlyList<DChangeset>> LoadChangesetsAsync(long first, long last);
        Task<DChangeset> FindChangesetByIdentityAsync(Guid identity);

        Task<DChangeset> GetLastChangesetAsync();
        Task<long> GetLastChangesetIdAsync();

        Task<int> GetMaxPersonIdAsync();
        Task<int> GetMaxOrganisationUnitIdAsync();

        Task<IReadOnlyList<DPerson>> LoadPeopleAsync();
        Task<IReadOnlyList<DPerson>> LoadPeopleChangedAsync(long lastKnownChange);

        /// <summary>
        /// Both overloads, by login or by numeric id, return the person and a password string
        /// together as a tuple.
        /// </summary>
        Task<(DPerson dPerson, string password)> LoadPersonAsync(string login);
        Task<(DPerson dPerson, string password)> LoadPersonAsync(int id);

        Task<DOrganisationUnit> GetOrganisationUnitAsync(int id);

        Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsAsync();
        Task<IReadOnlyList<DOrganisationUnit>> LoadOrganisationUnitsChangedAsync(long lastKnownChange);

        // system related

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
        Task<IReadOnlyList<DChangesetData>> GetChangesetsByRuleAsync(Guid rule, int changesetsLimit);
        Task<IReadOnlyList<DRule>> GetRulesAsync();

        Task<DHistoryItem> GetHistoryItemAsync(Guid id);

        Task<IReadOnlyList<AccessRecord>> LoadInheritableAccessAsync(Guid objectId);
        Task<IReadOnlyDictionary<Guid, IReadOnlyList<AccessRecord>>> LoadInheritableAccessAsync(IEnumerable<Guid> objIds);

        /// <summary>
        /// Each archive tuple carries its id, a database name, a date and a flag that marks a
        /// server archive.
        /// </summary>
        Task<IReadOnlyList<(Guid id, string databasename, DateTime date, bool isServer)>> GetFileArchivesAsync();
        Task<IReadOnlyList<(Guid fileId, Guid version, Guid storageId)>> GetAllFilesArchiveEntriesAsync(Guid faId);

        Task<IReadOnlyList<(Guid fileId, Guid version, Guid storageId)>> GetAllFilesArchiveEntriesAsync();

        Task<long> CountAllFilesArchiveEntriesAsync();
        Task<long> CountFilesArchiveEntriesAsync(Guid faId);

        Task<(Guid faId, Guid storageId)> GetFaInfoByFileAsync(Guid fileId);

        Task<IReadOnlyCollection<int>> GetSubscribersAsync(IEnumerable<Guid> objIds);
        /// <summary>
        /// Unlike the other members, this call is synchronous and returns nothing.
        /// </summary>
        void BackupDatabase(string backupname);

        Task<DExternalTask> GetExternalTaskAsync(Guid id);
        /// <summary>
        /// Filters by type, by an optional initiator, whose nullable type allows null, and by a
        /// creation date window, then pages with limit and offset.
        /// </summary>
        Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset);
        Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid guid);
        Task<DExternalTask> LoadFirstWaitingExternalTasksInGroupAsync(Guid guid);

    }
}
