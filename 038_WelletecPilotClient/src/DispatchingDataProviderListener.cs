/*
 * Forwards every data-provider callback to a wrapped listener through a context dispatcher. Each
 * method wraps its call in a lambda and hands it to BeginInvoke, so the wrapped listener receives
 * the same arguments in a deferred call instead of on the caller's stack. No method inspects,
 * filters or copies its arguments. The constructor stores both parameters without null checks.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Client
{
    internal class DispatchingDataProviderListener : IDataProviderListener
    {
        /// <summary>
        /// Every callback is posted through this dispatcher; the wrapped listener is never called
        /// directly from this class.
        /// </summary>
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IDataProviderListener _listener;

        public DispatchingDataProviderListener(IContextThreadDispatcher dispatcher, IDataProviderListener listener)
        {
            _dispatcher = dispatcher;
            _listener = listener;
        }

        public void UpdateMetadata(INMetadata metadata)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateMetadata(metadata));
        }

        /// <summary>
        /// The sequence reference is captured, not materialized, so a lazy or later-modified
        /// sequence is enumerated by the wrapped listener when the dispatched call runs, not when
        /// UpdateObjects was called.
        /// </summary>
        public void UpdateObjects(IEnumerable<INObject> updated)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateObjects(updated));
        }
        
        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateNonExistentObjects(ids));
        }

        public void NotInCache(IEnumerable<Guid> ids)
        {
            _dispatcher.BeginInvoke(() => _listener.NotInCache(ids));
        }
        
        public void UpdatePeople(IEnumerable<INPerson> people)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdatePeople(people));
        }

        public void UpdatePerson(INPerson person)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdatePerson(person));
        }
        
        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateOrganisationUnits(organisationUnits));
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateLocalSearchResult(searchResult));
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateRemoteSearchResult(searchResult));
        }

        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateGeometrySearchResult(searchResult));
        }

        /// <summary>
        /// The identity and change list are handed on unchanged; the list is read by the wrapped
        /// listener only when the dispatched call runs.
        /// </summary>
        public void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
            _dispatcher.BeginInvoke(() => _listener.LocalChangeCompleted(identity, changes));
        }

        public void RemoteChangeCompleted(Guid identity)
        {
            _dispatcher.BeginInvoke(() => _listener.RemoteChangeCompleted(identity));
        }

        public void LocalChangeError(Guid identity, Exception exception)
        {
            _dispatcher.BeginInvoke(() => _listener.LocalChangeError(identity, exception));
        }

        public void RemoteChangeError(Guid identity, Exception exception)
        {
            _dispatcher.BeginInvoke(() => _listener.RemoteChangeError(identity, exception));
        }

        /// <summary>
        /// Progress values are captured per call, so each report reaches the wrapped listener as
        /// its own dispatched call with the numbers it was made with; e.g. (40, 100) then (80, 100)
        /// arrive as two separate calls.
        /// </summary>
        public void UploadProgress(long completed, long total)
        {
            _dispatcher.BeginInvoke(() => _listener.UploadProgress(completed, total));
        }

        public void UpdateDatabaseInfo(Guid databaseId)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateDatabaseInfo(databaseId));
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateNotifications(notifications));
        }

        /// <summary>
        /// The output path string and both data objects are captured as they are at the time of the
        /// call.
        /// </summary>
        public void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
            _dispatcher.BeginInvoke(() => _listener.NotifyOfRestoredObject(nObject, type, outputPath));
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
            _dispatcher.BeginInvoke(() => _listener.NotifySyncStateChanged(ids));
        }

        public void UpdateLocalSettings(Guid requestId, INSettings settings)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateLocalSettings(requestId, settings));
        }

        public void UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateRemoteSettings(requestId, settings));
        }

        public void SettingsChangeCompleted(Guid identity)
        {
            _dispatcher.BeginInvoke(() => _listener.SettingsChangeCompleted(identity));
        }


        /// <summary>
        /// The history sequence is forwarded without enumeration here, like every other IEnumerable
        /// argument in this class.
        /// </summary>
        public void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> history)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateReadAnnotationCorrespondence(annotationId, history));
        }

        public void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateCleanableFileIds(requestId, ids));
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> items)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateHistoryItems(items));
        }

        /// <summary>
        /// The byte array is passed by reference, so any change the caller makes to it before the
        /// dispatched call runs is what the wrapped listener sees.
        /// </summary>
        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateCommandResult(requestId, data, result));
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateCommandError(requestId, exception));
        }

        public void NotifyInheritableAccessChanged(Guid objectId)
        {
            _dispatcher.BeginInvoke(() => _listener.NotifyInheritableAccessChanged(objectId));
        }
    }
}
