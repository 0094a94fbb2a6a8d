/*
 * Implements the data-provider listener interface as a pure forwarder. Each callback wraps the
 * matching call on an inner listener in a lambda and hands that lambda to the dispatcher's
 * BeginInvoke, so the inner listener is reached only through the dispatcher and never called
 * directly by this class. No callback filters, transforms or copies its arguments, and none
 * reports back whether the inner call succeeded. The dispatcher and the inner listener are fixed
 * by the constructor for the object's whole life and are shared by every callback.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class DispatchingDataProviderListener : IDataProviderListener
    {
        /// <summary>
        /// The single dispatcher that every callback goes through.
        /// </summary>
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// The listener that actually handles the callbacks; it is only invoked from inside a
        /// dispatched lambda.
        /// </summary>
        private readonly IDataProviderListener _listener;

        public DispatchingDataProviderListener(IContextThreadDispatcher dispatcher, IDataProviderListener listener)
        {
            _dispatcher = dispatcher;
            _listener = listener;
        }

        public void UpdateMetadata(INMetadata metadata)
        {
            // The lambda captures the metadata reference, not a snapshot, so the inner listener
            // sees the object as it is when the lambda runs.
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateMetadata(metadata)
            );
        }

        public void UpdateObjects(IEnumerable<INObject> updated)
        {
            // The sequence is passed on without being enumerated. A lazy IEnumerable is evaluated
            // only when the inner listener iterates it inside the dispatched lambda, so a source
            // that changes in between yields its later contents.
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateObjects(updated)
            );
        }

        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
            // The same deferred enumeration applies to the id sequence here and in the other
            // callbacks that take IEnumerable arguments.
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateNonExistentObjects(ids)
            );
        }

        public void NotInCache(IEnumerable<Guid> ids)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.NotInCache(ids)
            );
        }

        public void UpdatePeople(IEnumerable<INPerson> people)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdatePeople(people)
            );
        }

        public void UpdatePerson(INPerson person)
        {
            _dispatcher.BeginInvoke(() =>
                 _listener.UpdatePerson(person)
            );
        }

        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits)
        {
            _dispatcher.BeginInvoke(() =>
                 _listener.UpdateOrganisationUnits(organisationUnits)
            );
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            _dispatcher.BeginInvoke(() =>
                 _listener.UpdateLocalSearchResult(searchResult)
            );
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateRemoteSearchResult(searchResult)
            );
        }

        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateGeometrySearchResult(searchResult)
            );
        }

        /// <summary>
        /// The changes list is handed over by reference, without copying.
        /// </summary>
        public void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
            _dispatcher.BeginInvoke(() =>
                 _listener.LocalChangeCompleted(identity, changes)
            );
        }

        public void RemoteChangeCompleted(Guid identity)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.RemoteChangeCompleted(identity)
            );
        }

        /// <summary>
        /// The exception arrives as an argument and is not rethrown here, so it surfaces only
        /// through the inner listener's own handling.
        /// </summary>
        public void LocalChangeError(Guid identity, Exception exception)
        {
            _dispatcher.BeginInvoke(() =>
                 _listener.LocalChangeError(identity, exception)
            );
        }

        public void RemoteChangeError(Guid identity, Exception exception)
        {
            _dispatcher.BeginInvoke(() =>
                 _listener.RemoteChangeError(identity, exception)
            );
        }

        /// <summary>
        /// Both longs are value copies held by the closure, so later progress calls cannot alter
        /// the values this call delivers. Nothing here checks that completed is no greater than
        /// total.
        /// </summary>
        public void UploadProgress(long completed, long total)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UploadProgress(completed, total)
            );
        }

        public void UpdateDatabaseInfo(Guid databaseId)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateDatabaseInfo(databaseId)
            );
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateNotifications(notifications)
            );
        }

        /// <summary>
        /// All three arguments, including the output path, are captured together, so the inner call
        /// receives them as one set.
        /// </summary>
        public void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.NotifyOfRestoredObject(nObject, type, outputPath)
            );
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.NotifySyncStateChanged(ids)
            );
        }

        /// <summary>
        /// requestId is forwarded unchanged, as in every other callback that takes one.
        /// </summary>
        public void UpdateLocalSettings(Guid requestId, INSettings settings)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateLocalSettings(requestId, settings)
            );
        }

        public void UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateRemoteSettings(requestId, settings)
            );
        }

        public void SettingsChangeCompleted(Guid identity)
        {
            _dispatcher.BeginInvoke(() =>
                    _listener.SettingsChangeCompleted(identity)
                );
        }

        public void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> history)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateReadAnnotationCorrespondence(annotationId, history)
            );
        }

        public void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateCleanableFileIds(requestId, ids)
            );
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> items)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateHistoryItems(items)
            );
        }

        /// <summary>
        /// data is an array shared by reference with the closure, so any write the caller makes to
        /// it before the lambda runs is visible to the inner listener.
        /// </summary>
        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateCommandResult(requestId, data, result)
            );
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.UpdateCommandError(requestId, exception)
            );
        }

        public void NotifyInheritableAccessChanged(Guid objectId)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.NotifyInheritableAccessChanged(objectId)
                );
        }

        /// <summary>
        /// name and data are forwarded as given, with no null or empty check.
        /// </summary>
        public void NotifyCustomNotification(string name, byte[] data)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.NotifyCustomNotification(name, data)
            );
        }
    }
}
