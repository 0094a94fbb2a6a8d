/*
 * Declares read-only queries over server storage: metadata, objects, changesets, people,
 * organisation units, notifications, settings, counters, rules, history items, inheritable access
 * and file archive entries, plus a database backup. Implementations are disposable. The writer
 * interface inherits all of these methods, so reads can run on either a reader or a writer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IServerStorageReader : IDisposable
    {
        DMetadata LoadMetadata();
        DObject LoadObject(Guid id);
        long GetObjectsCount();
        /// <summary>
        /// Objects are paged by limit and offset. Combined with GetObjectsCount, this lets a caller
        /// walk every object page by page, and the token lets the load be cancelled.
        /// </summary>
        IReadOnlyList<DObject> LoadObjects(int limit, int offset, CancellationToken ct);
        IReadOnlyList<Guid> LoadAllObjectIds();
        /// <summary>
        /// Changesets are requested by a numeric range running from first to last.
        /// </summary>
        IReadOnlyList<DChangeset> LoadChangesets(long first, long last);
        DChangeset FindChangesetByIdentity(Guid identity);
        DChangeset GetLastChangeset();
        long GetMaxPersonId();
        long GetMaxOrganisationUnitId();
        IReadOnlyList<DPerson> LoadPeople();
        DPerson LoadPerson(string login, out string hash);
        DPerson LoadPerson(int id, out string hash);
        DOrganisationUnit GetOrganisationUnit(int id);
        IReadOnlyList<DOrganisationUnit> LoadOrganisationUnits();
        long GetDatabaseVersion();
        Guid GetDatabaseId();
        IReadOnlyList<DNotificationChangeset> GetNotifications(int personId);
        DSettingsCollection GetSettings(string userKey);
        IReadOnlyList<string> GetSettingsUserKeys();
        IReadOnlyList<string> GetCommonSettingsUserKeys();
        IReadOnlyList<string> GetCounterNames();
        DCounter GetCounter(string name);
        IReadOnlyList<DCounter> GetCounters();
        IReadOnlyList<DChangesetData> GetChangesetsByRule(Guid rule);
        IReadOnlyList<DRule> GetRules();
        DHistoryItem GetHistoryItem(Guid id);
        Dictionary<Guid, List<AccessRecord>> LoadInheritableAccess();
        IReadOnlyList<Tuple<Guid, string, long, bool>> GetFileArchives();
        IReadOnlyList<Tuple<Guid, Guid, Guid>> GetAllFilesArchiveEntries();
        long CountAllFilesArchiveEntries();
        long CountFilesArchiveEntries(Guid faId);
        Guid GetFaByFile(Guid fileId);
        void BackupDatabase(string backupname);
    }
}
