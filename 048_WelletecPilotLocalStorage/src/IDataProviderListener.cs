/*
 * Callback contract through which a data provider pushes results to its consumer: metadata,
 * objects, people, organisation units, search results, notifications, settings, history and server
 * command outcomes. Change and settings operations report back by a Guid identity, with separate
 * completion and error callbacks for the local and remote stages. Settings, cleanable-file and
 * command callbacks carry a Guid request id, so the receiver can tell which request each result
 * answers.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    public interface IDataProviderListener
    {
        void UpdateMetadata(INMetadata metadata);
        void UpdateObjects(IEnumerable<INObject> updated);
        void UpdateNonExistentObjects(IEnumerable<Guid> ids);
        /// <summary>
        /// Both this and UpdateNonExistentObjects take only a list of ids, with no object data.
        /// </summary>
        void NotInCache(IEnumerable<Guid> ids);
        void UpdatePeople(IEnumerable<INPerson> people);
        void UpdatePerson(INPerson person);
        void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits);
        void UpdateLocalSearchResult(INSearchResult searchResult);
        void UpdateRemoteSearchResult(INSearchResult searchResult);
        void UpdateGeometrySearchResult(INGeometrySearchResult searchResult);
        /// <summary>
        /// Local completion carries the read-only list of applied changes, while
        /// RemoteChangeCompleted gets only the identity.
        /// </summary>
        void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes);
        void RemoteChangeCompleted(Guid identity);
        void LocalChangeError(Guid identity, Exception exception);
        void RemoteChangeError(Guid identity, Exception exception);
        /// <summary>
        /// Progress is passed as two longs, so the sizes are not limited to the int range.
        /// </summary>
        void UploadProgress(long completed, long total);
        void UpdateDatabaseInfo(Guid databaseId);
        void UpdateNotifications(IEnumerable<INNotification> notifications);
        /// <summary>
        /// Along with the object, its type is passed and an output path string is given for the
        /// restored copy.
        /// </summary>
        void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath);
        void NotifySyncStateChanged(IEnumerable<Guid> ids);
        void UpdateLocalSettings(Guid requestId, INSettings settings);
        void UpdateRemoteSettings(Guid requestId, INSettings settings);
        void SettingsChangeCompleted(Guid identity);
        void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> correspondenceIds);
        void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids);
        void UpdateHistoryItems(IEnumerable<INHistoryItem> items);
        /// <summary>
        /// The result brings raw bytes plus a ServerCommandResult, and failures for the same
        /// request id arrive through UpdateCommandError.
        /// </summary>
        void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result);
        void UpdateCommandError(Guid requestId, Exception exception);
        void NotifyInheritableAccessChanged(Guid objectId);        
        void NotifyCustomNotification(string name, byte[] data);
    }
}
