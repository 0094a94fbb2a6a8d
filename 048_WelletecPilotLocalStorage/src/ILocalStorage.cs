/*
 * Disposable local database contract. It covers metadata, objects, history items, server and local
 * changesets, people, organisation units, notifications, per-user settings and pending settings
 * changes, annotation read history, and changesets not yet applied. Objects can be read singly, by
 * limit and offset, as an async Guid list, or in batches through a callback. BeginTransaction
 * returns an ITransaction that groups writes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public interface ILocalStorage : IDisposable
    {
        INMetadata LoadMetadata();
        void UpdateMetadata(INMetadata metadata);

        INObject LoadObject(Guid id);

        long GetObjectsCount();

        /// <summary>
        /// Paged read that takes limit before offset; GetObjectsCount gives the total to page
        /// against.
        /// </summary>
        IReadOnlyList<INObject> LoadObjects(int limit, int offset);

        Task<IReadOnlyList<Guid>> GetAllObjectsGuidsAsync();

        void UpdateObject(INObject obj);

        INHistoryItem LoadHistoryItem(Guid id);
        void UpdateHistoryItem(INHistoryItem item);

        /// <summary>
        /// Server changesets are keyed by long ids, with minimum and maximum known ids and a
        /// per-object maximum, while the local changesets below use a Guid identity instead.
        /// </summary>
        INChangeset GetChangeset(long changesetId);

        Guid GetChangesetIdentity(long changesetId);

        long GetMaxKnownChangesetId();

        long GetMinKnownChangesetId();

        long GetMaxChangesetIdByObject(Guid objectId);

        /// <summary>
        /// Lists changeset ids counted from the given long id.
        /// </summary>
        IReadOnlyList<long> GetChangesetIds(long from);

        void AddChangesets(IReadOnlyList<INChangeset> changesets);

        void RemoveChangeset(long id);

        IEnumerable<INChangesetData> LoadLocalChangesets();

        void AddLocalChangeset(INChangesetData changeset);

        void UpdateLocalChangeset(INChangesetData changeset);

        void RemoveLocalChangeset(Guid identity);

        void UpdatePeople(IEnumerable<INPerson> people);

        IReadOnlyList<INPerson> LoadPeople();

        INPerson CurrentPerson();

        void SetCurrentPerson(INPerson person);

        IReadOnlyList<INOrganisationUnit> LoadOrganisationUnits();

        void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits);

        IEnumerable<INNotification> GetAllNotifications();
        void AddNotifications(IEnumerable<INNotification> notifications);
        void DeleteNotifications(IEnumerable<Guid> ids);
        void DeleteAllNotifications();

        IEnumerable<string> GetSettingsUserKeys();
        DSettingsCollection GetSettings(string userKey);
        void UpdateSettings(string userKey, INSettingsCollection settings);
        void AddLocalSettingsChange(INSettingsChange change);
        void RemoveLocalSettingsChange(INSettingsChange change);
        IEnumerable<INSettingsChange> LoadLocalSettingsChanges();
        void DeleteAnnotationReadHistory(Guid annotationId);
        void UpdateAnnotationReadHistory(INAnnotationReadHistory annotationReadHistory);
        IEnumerable<Guid> SelectAnnotationReadHistory(Guid annotationId);

        /// <summary>
        /// Passes the stored objects to the callback as DObject batches sized by batchSize, instead
        /// of returning one list.
        /// </summary>
        void EnumerateObjects(int batchSize, Action<IEnumerable<DObject>> processObjects);

        /// <summary>
        /// Not-applied changesets can be read, added one at a time, or cleared together.
        /// </summary>
        IEnumerable<INChangesetData> GetNotAppliedChangesets();

        void AddNotAppliedChangeset(INChangesetData changeset);
        void ClearNotAppliedChangesets();
        /// <summary>
        /// Takes an integer type whose files are excluded from the returned ids.
        /// </summary>
        IEnumerable<Guid> GetFileIds(int typeToExclude);
        ITransaction BeginTransaction();
    }
}
