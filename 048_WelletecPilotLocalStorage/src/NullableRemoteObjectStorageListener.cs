/*
 * Stands in as an IRemoteObjectStorageListener whose real target may be absent. It forwards every
 * callback to whatever Listener currently holds and silently drops the call while Listener is
 * null. Each method reads the property once into a local, tests that local and calls through it.
 * This lets callers hand out this object before a real listener exists, then swap or clear the
 * listener later without changing the reference they hold.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    internal class NullableRemoteObjectStorageListener : IRemoteObjectStorageListener
    {
        /// <summary>
        /// Can be set or cleared at any time. While it is null every callback becomes a no-op, and
        /// because every method returns void, only the notification itself is lost, with nothing
        /// thrown to the caller.
        /// </summary>
        public IRemoteObjectStorageListener Listener { get; set; }

        /// <summary>
        /// Connected is declared by IRemoteConnectionListener, the base of
        /// IRemoteObjectStorageListener, and forwards in the same way as the rest.
        /// </summary>
        public void Connected(DDatabaseInfo info, bool isOnline)
        {
            // Reading the property once means a concurrent set to null between the test and the
            // call cannot cause a NullReferenceException. The call goes to the listener seen at
            // the read, even if it has since been replaced.
            var listener = Listener;
            if (listener != null)
                listener.Connected(info, isOnline);
        }

        public void UpdateMetadata(NMetadata metadata)
        {
            var listener = Listener;
            if (listener != null)
                listener.UpdateMetadata(metadata);
        }

        public void UpdateObjects(IEnumerable<NObject> objects)
        {
            var listener = Listener;
            if (listener != null)
                listener.UpdateObjects(objects);
        }

        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
            var listener = Listener;
            if (listener != null)
                listener.UpdateNonExistentObjects(ids);
        }

        public void AddChangesets(IEnumerable<NChangeset> newChangesets)
        {
            var listener = Listener;
            if (listener != null)
                listener.AddChangesets(newChangesets);
        }

        public void SaveCompleted(Guid identity)
        {
            var listener = Listener;
            if (listener != null)
                listener.SaveCompleted(identity);
        }

        public void UpdatePeople(IEnumerable<NPerson> people)
        {
            var listener = Listener;
            if (listener != null)
                listener.UpdatePeople(people);
        }

        public void UpdateOrganisationUnits(IEnumerable<NOrganisationUnit> organisationUnits)
        {
            var listener = Listener;
            if (listener != null)
                listener.UpdateOrganisationUnits(organisationUnits);
        }

        /// <summary>
        /// Both ErrorOccurred overloads forward like the other callbacks, so an error reported
        /// while Listener is null is dropped rather than rethrown.
        /// </summary>
        public void ErrorOccurred(Guid identity, Exception fault)
        {
            var listener = Listener;
            if (listener != null)
                listener.ErrorOccurred(identity, fault);
        }

        public void ErrorOccurred(Exception exception)
        {
            var listener = Listener;
            if (listener != null)
                listener.ErrorOccurred(exception);
        }

        public void UpdateSearchResult(NSearchResult searchResult)
        {
            var listener = Listener;
            if (listener != null)
                listener.UpdateSearchResult(searchResult);
        }

        public void UpdateGeometrySearchResult(NGeometrySearchResult searchResult)
        {
            var listener = Listener;
            if (listener != null)
                listener.UpdateGeometrySearchResult(searchResult);
        }

        public void UpdateNotifications(IEnumerable<NNotification> notifications)
        {
            var listener = Listener;
            if (listener != null)
                listener.UpdateNotifications(notifications);
        }

        public void UpdateSettings(Guid requestId, NSettings settings)
        {
            var listener = Listener;
            if (listener != null)
                listener.UpdateSettings(requestId, settings);
        }

        public void SettingsSaveCompleted(Guid identity)
        {
            var listener = Listener;
            if (listener != null)
                listener.SettingsSaveCompleted(identity);
        }
    }
}
