/*
 * Every public method follows one pattern. It takes the shared lock, creates a short-lived
 * selector, updater, inserter or deletor over the single SQLiteConnection, runs it, and disposes
 * it before the lock is released. Rows come back as D* transfer objects and are mostly wrapped in
 * the N* classes. Every list is built with ToList inside the lock, so callers never enumerate a
 * query after its command or the lock is gone. Selectors with async methods are waited on
 * synchronously while the lock is held.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// The client's local cache of one server database in a SQLite file: metadata, objects,
    /// changesets, local (not yet saved) changesets, people, organisation units, notifications,
    /// settings, history items and annotation read history. Opening runs the upgrade scripts of
    /// LocalStorageDatabaseConnector. One connection serves every call, so calls are serialized
    /// by a lock.
    /// </summary>
    public class LocalStorage : ILocalStorage
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LocalStorage));

        /// <summary>
        /// Held for the whole of each call, so one long query blocks every other caller. Monitor is
        /// re-entrant, so the holding thread may call in again.
        /// </summary>
        private readonly object _lock = new object();
        private readonly SQLiteConnection _connection;

        public LocalStorage(string fileName)
        {
            // The connector opens the file and upgrades its schema before any query can run; if it
            // throws, no instance is created.
            _connection = new LocalStorageDatabaseConnector().Connect(fileName);
            Logger.InfoFormat("Local storage {0} opened", fileName);
        }

        public INMetadata LoadMetadata()
        {
            lock (_lock)
            using (var selector = new MetadataSelector(_connection))
            {
                var metadata = selector.Select();
                // Null when no metadata row is stored; otherwise the transfer object is wrapped.
                return metadata == null ? null : new NMetadata(metadata);
            }
        }

        public void UpdateMetadata(INMetadata metadata)
        {
            lock (_lock)
            using (var updater = new MetadataUpdater(_connection))
                updater.Update(metadata);
        }

        public INObject LoadObject(Guid id)
        {
            lock (_lock)
            using (var selector = new ObjectSelector(_connection))
            {
                var obj = selector.Select(id);
                // Null for an unknown id instead of an exception.
                return obj == null ? null : new NObject(obj);
            }
        }

        public long GetObjectsCount()
        {
            lock (_lock)
            using (var selector = new ObjectsCountSelector(_connection))
                return selector.Select();
        }

        public IReadOnlyList<INObject> LoadObjects(int limit, int offset)
        {
            // Waited on synchronously, with no cancellation, because C# does not allow an await
            // inside a lock.
            lock (_lock)
            using (var selector = new ObjectsAllSelectorLimit(_connection))
                return selector.SelectAsync(limit, offset, CancellationToken.None).GetAwaiter().GetResult()
                    .Select(o => (INObject)new NObject(o)).ToList();
        }

        public Task<IReadOnlyList<Guid>> GetAllObjectsGuidsAsync()
        {
            // The query finishes before the method returns, so the returned task is already
            // complete and the lock is already released.
            lock (_lock)
            using (var selector = new ObjectsAllGuidsSelector(_connection))
                return Task.FromResult(selector.SelectAsync().GetAwaiter().GetResult());
        }

        /// <summary>
        /// Stores the object and lists the files of all its snapshots under its id and type, which
        /// GetFileIds reads.
        /// </summary>
        public void UpdateObject(INObject obj)
        {
            lock (_lock)
            using (var updater = new ObjectUpdater(_connection))
            using (var fileUpdater = new FileUpdater(_connection))
            {
                // The object row is written before its file rows, all under one lock hold.
                updater.Update(obj);
                // Files are gathered from every snapshot, not just the current one, each tagged
                // with the object's id and type id.
                foreach (var file in obj.AllSnapshots().SelectMany(s => s.Files))
                    fileUpdater.Update(file.Id, obj.Id, obj.TypeId);
            }
        }

        public INHistoryItem LoadHistoryItem(Guid id)
        {
            lock (_lock)
            using (var selector = new HistoryItemSelector(_connection))
                return selector.Select(id);
        }

        public void UpdateHistoryItem(INHistoryItem item)
        {
            // Only the item's transfer object is stored.
            lock (_lock)
            using (var updater = new HistoryItemUpdater(_connection))
                updater.Update(item.Dto);
        }

        public INChangeset GetChangeset(long changesetId)
        {
            lock (_lock)
            using (var selector = new ChangesetSelector(_connection))
            {
                var changeset = selector.Select(changesetId);
                // Null for an unknown changeset id.
                return changeset == null ? null : new NChangeset(changeset);
            }
        }

        public Guid GetChangesetIdentity(long changesetId)
        {
            lock (_lock)
            using (var selector = new ChangesetIdentitySelector(_connection))
                return selector.Select(changesetId);
        }

        public long GetMaxKnownChangesetId()
        {
            // GetMax and GetMin use the same selector class, each with its own instance and lock
            // hold.
            lock (_lock)
            using (var selector = new ChangesetMinMaxKnownSelector(_connection))
                return selector.SelectMax();
        }

        public long GetMinKnownChangesetId()
        {
            lock (_lock)
            using (var selector = new ChangesetMinMaxKnownSelector(_connection))
                return selector.SelectMin();
        }

        public long GetMaxChangesetIdByObject(Guid objectId)
        {
            lock (_lock)
            using (var selector = new MaxChangesetByObjectIdSelector(_connection))
                return selector.Select(objectId);
        }

        public IReadOnlyList<long> GetChangesetIds(long from)
        {
            lock (_lock)
            using (var selector = new LostChangesetSelector(_connection))
                return selector.Select(from);
        }

        public void AddChangesets(IReadOnlyList<INChangeset> changesets)
        {
            // The whole list goes to one updater call under a single lock hold.
            lock (_lock)
            using (var updater = new ChangesetUpdater(_connection))
                updater.Update(changesets);
        }

        public void RemoveChangeset(long id)
        {
            lock (_lock)
            using (var deletor = new ChangesetDeletor(_connection))
                deletor.Delete(id);
        }

        public IEnumerable<INChangesetData> LoadLocalChangesets()
        {
            // Materialized inside the lock, because a lazy sequence would read from a command that
            // is already disposed.
            lock (_lock)
            using (var selector = new LocalChangesetSelector(_connection))
                return selector.Select().Select(c => (INChangesetData)new NChangesetData(c)).ToList();
        }

        public void AddLocalChangeset(INChangesetData changeset)
        {
            lock (_lock)
            using (var inserter = new LocalChangesetInserter(_connection))
                inserter.Insert(changeset);
        }

        public void UpdateLocalChangeset(INChangesetData changeset)
        {
            lock (_lock)
            using (var updater = new LocalChangesetUpdater(_connection))
                updater.Update(changeset);
        }

        public void RemoveLocalChangeset(Guid identity)
        {
            // Local changesets are removed by identity Guid, whereas server changesets are removed
            // by their numeric id.
            lock (_lock)
            using (var deletor = new LocalChangesetDeletor(_connection))
                deletor.Delete(identity);
        }

        public void UpdatePeople(IEnumerable<INPerson> people)
        {
            lock (_lock)
            using (var updater = new PersonUpdater(_connection))
            {
                // All people go through one updater within one lock hold, so no other call on this
                // storage interleaves with them.
                foreach (var person in people)
                    updater.Update(person);
            }
        }

        public IReadOnlyList<INPerson> LoadPeople()
        {
            lock (_lock)
            using (var selector = new PersonSelector(_connection))
                return selector.Select().Select(p => (INPerson)new NPerson(p)).ToList();
        }

        public INPerson CurrentPerson()
        {
            lock (_lock)
            using (var currentPerson = new CurrentPerson(_connection))
            {
                // Only the first row counts; null when none is stored.
                var person = currentPerson.Select().FirstOrDefault();
                return person == null ? null : new NPerson(person);
            }
        }

        public void SetCurrentPerson(INPerson person)
        {
            lock (_lock)
            using (var currentPerson = new CurrentPerson(_connection))
                currentPerson.Update(person);
        }

        public IReadOnlyList<INOrganisationUnit> LoadOrganisationUnits()
        {
            lock (_lock)
            using (var selector = new OrganisationUnitSelector(_connection))
                return selector.Select().Select(u => (INOrganisationUnit)new NOrganisationUnit(u)).ToList();
        }

        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits)
        {
            lock (_lock)
            using (var updater = new OrganisationUnitUpdater(_connection))
            {
                foreach (var unit in organisationUnits)
                    updater.Update(unit);
            }
        }

        public IEnumerable<INNotification> GetAllNotifications()
        {
            lock (_lock)
            using (var selector = new NotificationAllSelector(_connection))
                return selector.Select().Select(n => (INNotification)new NNotification(n)).ToList();
        }

        public void AddNotifications(IEnumerable<INNotification> notifications)
        {
            lock (_lock)
            using (var inserter = new NotificationInserter(_connection))
            {
                // Inserted one by one through a single inserter; an empty sequence writes nothing.
                foreach (var notification in notifications)
                    inserter.Insert(notification);
            }
        }

        public void DeleteNotifications(IEnumerable<Guid> ids)
        {
            lock (_lock)
            using (var deletor = new NotificationDeletor(_connection))
            {
                // One delete per id, all within one lock hold.
                foreach (var id in ids)
                    deletor.Delete(id);
            }
        }

        public void DeleteAllNotifications()
        {
            lock (_lock)
            using (var deletor = new NotificationAllDeletor(_connection))
                deletor.Delete();
        }

        public IEnumerable<string> GetSettingsUserKeys()
        {
            lock (_lock)
            using (var selector = new SettingsAllKeysSelector(_connection))
                return selector.Select().ToList();
        }

        public DSettingsCollection GetSettings(string userKey)
        {
            lock (_lock)
            using (var selector = new SettingsSelector(_connection))
                return selector.Select(userKey);
        }

        public void UpdateSettings(string userKey, INSettingsCollection settings)
        {
            lock (_lock)
            using (var updater = new SettingsUpdater(_connection))
                updater.Update(userKey, settings);
        }

        public void AddLocalSettingsChange(INSettingsChange change)
        {
            lock (_lock)
            using (var inserter = new LocalSettingsChangesInserter(_connection))
                inserter.Insert(change);
        }

        public void RemoveLocalSettingsChange(INSettingsChange change)
        {
            // Only the change's Identity is used to find the row.
            lock (_lock)
            using (var deletor = new LocalSettingsChangesDeletor(_connection))
                deletor.Delete(change.Identity);
        }

        public IEnumerable<INSettingsChange> LoadLocalSettingsChanges()
        {
            lock (_lock)
            using (var selector = new LocalSettingsChangesSelector(_connection))
                return selector.Select().Select(c => (INSettingsChange)new NSettingsChange(c)).ToList();
        }

        public void DeleteAnnotationReadHistory(Guid annotationId)
        {
            lock (_lock)
            using (var deleter = new AnnotationCorrespondenceHistoryDeleter(_connection))
                deleter.Delete(annotationId);
        }

        public void UpdateAnnotationReadHistory(INAnnotationReadHistory annotationReadHistory)
        {
            lock (_lock)
            using (var updater = new AnnotationCorrespondenceHistoryUpdater(_connection))
                updater.Update(annotationReadHistory);
        }

        public IEnumerable<Guid> SelectAnnotationReadHistory(Guid annotationId)
        {
            // A history with null CorrespondenceIds contributes nothing, and the ids of all
            // matching histories are flattened into one list.
            lock (_lock)
            using (var selector = new AnnotationCorrespondenceHistorySelector(_connection))
                return selector.Select(annotationId).SelectMany(h => h.CorrespondenceIds ?? Enumerable.Empty<Guid>()).ToList();
        }

        public void EnumerateObjects(int batchSize, Action<IEnumerable<DObject>> processObjects)
        {
            // Pages by limit and offset: with batchSize 100 it reads offsets 0, 100, 200 and so
            // on, and stops at the first empty batch, so a final short batch is still processed.
            var offset = 0;
            while (true)
            {
                IReadOnlyList<DObject> batch;
                // The lock covers only the read of one batch. processObjects runs outside it, so
                // other threads can use the storage between batches.
                lock (_lock)
                using (var selector = new ObjectsAllSelectorLimit(_connection))
                    batch = selector.SelectAsync(batchSize, offset, CancellationToken.None).GetAwaiter().GetResult();

                if (batch.Count == 0)
                    break;

                processObjects(batch);
                offset += batchSize;
            }
        }

        public IEnumerable<INChangesetData> GetNotAppliedChangesets()
        {
            lock (_lock)
            using (var selector = new NotAppliedChangesetSelector(_connection))
                return selector.Select().Select(c => (INChangesetData)new NChangesetData(c)).ToList();
        }

        public void AddNotAppliedChangeset(INChangesetData changeset)
        {
            lock (_lock)
            using (var updater = new NotAppliedChangesetUpdater(_connection))
                updater.Update(changeset);
        }

        public void ClearNotAppliedChangesets()
        {
            lock (_lock)
            using (var deletor = new NotAppliedChangesetAllDeletor(_connection))
                deletor.Delete();
        }

        public IEnumerable<Guid> GetFileIds(int typeToExclude)
        {
            lock (_lock)
            using (var selector = new AllFileIdsExcludeTypeSelector(_connection))
                return selector.Select(typeToExclude).ToList();
        }

        public ITransaction BeginTransaction()
        {
            // The lock covers only starting the transaction. Until the caller ends it, every
            // command issued on this shared connection, from any caller, runs inside that
            // transaction.
            lock (_lock)
                return new SqliteTransaction(_connection.BeginTransaction());
        }

        public void Dispose()
        {
            // Taking the lock makes disposal wait for any call already running.
            lock (_lock)
                _connection.Dispose();
        }
    }
}
