/*
 * Stands in for an IDataProviderListener that may not be attached yet: every interface method
 * forwards its arguments unchanged to the Listener property, and when that property is null the
 * call does nothing and returns. Events raised while no listener is attached are lost, not stored,
 * so a consumer has to set Listener before it can receive updates. The Listener property is the
 * only state and carries no locking, so whatever value it holds at the moment of a call decides
 * where that call goes.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    internal class NullableDataProviderListener : IDataProviderListener
    {
        /// <summary>
        /// May be set to null or replaced at any time; each forwarding method reads it once through
        /// the null-conditional operator, so a swap takes effect from the next call and a missing
        /// listener never causes an exception.
        /// </summary>
        public IDataProviderListener Listener { get; set; }

        #region Implementation of IDataProviderListener

        public void UpdateMetadata(INMetadata metadata)
        {
            // With no listener, metadata updates are dropped; nothing is queued for replay later.
            Listener?.UpdateMetadata(metadata);
        }

        public void UpdateObjects(IEnumerable<INObject> updated)
        {
            Listener?.UpdateObjects(updated);
        }

        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
            Listener?.UpdateNonExistentObjects(ids);
        }

        public void NotInCache(IEnumerable<Guid> ids)
        {
            Listener?.NotInCache(ids);
        }

        public void UpdatePeople(IEnumerable<INPerson> people)
        {
            Listener?.UpdatePeople(people);
        }

        public void UpdatePerson(INPerson person)
        {
            Listener?.UpdatePerson(person);
        }

        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits)
        {
            Listener?.UpdateOrganisationUnits(organisationUnits);
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            Listener?.UpdateLocalSearchResult(searchResult);
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            Listener?.UpdateRemoteSearchResult(searchResult);
        }

        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            Listener?.UpdateGeometrySearchResult(searchResult);
        }

        /// <summary>
        /// The identity and changes list are passed through untouched, so the listener sees the
        /// same list instance the caller supplied.
        /// </summary>
        public void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
            Listener?.LocalChangeCompleted(identity, changes);
        }

        public void RemoteChangeCompleted(Guid identity)
        {
            Listener?.RemoteChangeCompleted(identity);
        }

        public void LocalChangeError(Guid identity, Exception exception)
        {
            Listener?.LocalChangeError(identity, exception);
        }

        public void RemoteChangeError(Guid identity, Exception exception)
        {
            Listener?.RemoteChangeError(identity, exception);
        }

        /// <summary>
        /// Progress values are relayed as they are; no check is made that completed lies between 0
        /// and total.
        /// </summary>
        public void UploadProgress(long completed, long total)
        {
            Listener?.UploadProgress(completed, total);
        }

        public void UpdateDatabaseInfo(Guid databaseId)
        {
            Listener?.UpdateDatabaseInfo(databaseId);
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            Listener?.UpdateNotifications(notifications);
        }

        public void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
            Listener?.NotifyOfRestoredObject(nObject, type, outputPath);
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
            Listener?.NotifySyncStateChanged(ids);
        }

        public void UpdateLocalSettings(Guid requestId, INSettings settings)
        {
            Listener?.UpdateLocalSettings(requestId, settings);
        }

        public void UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
            Listener?.UpdateRemoteSettings(requestId, settings);
        }

        public void SettingsChangeCompleted(Guid identity)
        {
            Listener?.SettingsChangeCompleted(identity);
        }

        public void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> history)
        {
            Listener?.UpdateReadAnnotationCorrespondence(annotationId, history);
        }

        public void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
            Listener?.UpdateCleanableFileIds(requestId, ids);
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> items)
        {
            Listener?.UpdateHistoryItems(items);
        }

        /// <summary>
        /// The data array is handed over by reference, so if the listener keeps it, later changes
        /// the caller makes to it stay visible to the listener.
        /// </summary>
        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            Listener?.UpdateCommandResult(requestId, data, result);
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            Listener?.UpdateCommandError(requestId, exception);
        }

        public void NotifyInheritableAccessChanged(Guid objectId)
        {
            Listener?.NotifyInheritableAccessChanged(objectId);
        }

        /// <summary>
        /// Like every member here, this never throws for a missing listener, but an exception
        /// thrown by an attached listener propagates to the caller.
        /// </summary>
        public void NotifyCustomNotification(string name, byte[] data)
        {
            Listener?.NotifyCustomNotification(name, data);
        }

        #endregion
    }
}
