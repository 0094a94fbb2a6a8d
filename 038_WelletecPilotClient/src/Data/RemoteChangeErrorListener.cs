/*
 * Implements the data provider listener interface only to react to failed remote changes. The
 * reported exception is rethrown inside a delegate queued on the context thread dispatcher, so it
 * surfaces on that thread rather than on the thread that reported it. Every other notification is
 * accepted and ignored, including local change errors, completions, search results, metadata,
 * settings and upload progress. Registering this listener therefore adds no handling beyond remote
 * change failures.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Client.Data
{
    /// <summary>
    /// Прерывает выполнение при ошибках отправки изменений на сервер
    /// </summary>
    internal class RemoteChangeErrorListener : IDataProviderListener
    {
        /// <summary>
        /// Dispatcher on whose thread remote change errors are rethrown.
        /// </summary>
        private readonly IContextThreadDispatcher _dispatcher;

        public RemoteChangeErrorListener(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void RemoteChangeError(Guid identity, Exception exception)
        {
            // The identity of the failed change is not passed on; only the exception object is
            // captured. Throwing that same instance from the delegate replaces its stack trace
            // with one taken at this throw.
            _dispatcher.BeginInvoke(() => { throw exception; });
        }

        public void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
        }

        /// <summary>
        /// Unlike remote ones, local change failures are dropped here and never reach the
        /// dispatcher.
        /// </summary>
        public void LocalChangeError(Guid identity, Exception exception)
        {
        }

        public void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
        }

        public void NotInCache(IEnumerable<Guid> ids)
        {
        }

        public void RemoteChangeCompleted(Guid identity)
        {
        }

        public void SettingsChangeCompleted(Guid identity)
        {
        }

        public void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> items)
        {
        }

        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
        }

        public void NotifyInheritableAccessChanged(Guid objectId)
        {
        }

        public void UpdateDatabaseInfo(Guid databaseId)
        {
        }

        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
        }

        public void UpdateLocalSettings(Guid requestId, INSettings settings)
        {
        }

        public void UpdateMetadata(INMetadata metadata)
        {
        }

        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
        }

        public void UpdateObjects(IEnumerable<INObject> updated)
        {
        }

        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits)
        {
        }

        public void UpdatePeople(IEnumerable<INPerson> people)
        {
        }

        public void UpdatePerson(INPerson person)
        {
        }

        public void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> correspondenceIds)
        {
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
        }

        public void UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
        }

        public void UploadProgress(long completed, long total)
        {
        }
    }
}
