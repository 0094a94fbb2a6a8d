/*
 * Declares the write side of server storage. It also inherits every read method of
 * IServerStorageReader, a transaction starter and disposal. A single writer can therefore read
 * data, begin a transaction and then update metadata, objects, people, settings, counters, rules,
 * history, access records and file archives.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IServerStorage : IServerStorageReader, IDisposable, ITransactionStorage
    {
        void UpdateMetadata(DMetadata metadata);
        void UpdateObject(INObject obj);
        void AddChangeset(DChangeset changeset);
        /// <summary>
        /// The hash is passed as a separate argument rather than inside DPerson, which matches the
        /// reader's LoadPerson overloads that hand it back through an out parameter.
        /// </summary>
        void UpdatePerson(DPerson person, string hash);
        void UpdateOrganisationUnit(DOrganisationUnit organisationUnit);
        void DeleteNotifications(int personId);
        void InsertNotification(int userId, DNotificationChangeset notifications);
        void UpdateSettings(string userKey, DSettingsCollection value);
        void UpdateCounter(DCounter counter);
        void DeleteCounter(string name);
        void AddRule(DRule dRule);
        void AddChangesetRule(Guid ruleId, DChangesetData changeset);
        void DeleteChangesetData(Guid changeId, Guid ruleId);
        void AddHistoryItem(DHistoryItem historyItem);
        void DeleteHistoryItemsByObjectId(Guid objectId);
        void UpdateInheritableAccess(Guid objectId, List<AccessRecord> records);
        void AddFileArchiveRecord(Guid id, string name);
        void DeleteFileArchiveRecord(Guid id);
        void UpdateFileArchiveRecord(Guid id, string newName, long ticks, bool newIsWritable);
        void MediateMoveFileBetweenFas(Guid fileId, Guid objectId, Guid toFaId);
        void MediateAddFileToFileArchive(Guid fileId, Guid objectId, Guid toFaId);
        void MediateRemoveFileFromFileArchive(Guid fileId);

    }
}
