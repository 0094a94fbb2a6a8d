/*
 * Fans out every data-provider callback to a changeable set of registered listeners, so that one
 * object can stand in as the single listener for a data source. Each callback method takes the
 * lock on the shared listener list, then forwards the same arguments to each registered listener
 * in the order they were added, on the caller's thread. Several methods that receive a sequence
 * first turn it into a list, so a lazy enumerable is read only once and every listener gets the
 * same list object. Registration and removal take the same lock, so they wait for any broadcast
 * that is running.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api.Contracts;
using System.Linq;

namespace Welletec.Pilot.Client
{
    class DataProviderListenerAggregator : IDataProviderListener
    {
        /// <summary>
        /// Every method locks on this list. That lock is the only thing that keeps AddListener and
        /// RemoveListener from changing the list while a broadcast is looping over it.
        /// </summary>
        private readonly List<IDataProviderListener> _listeners = new List<IDataProviderListener>();

        public void AddListener(IDataProviderListener listener)
        {
            // Duplicates are not checked for. A listener added twice gets every callback twice and
            // has to be removed twice.
            lock (_listeners)
                _listeners.Add(listener);
        }

        public void RemoveListener(IDataProviderListener listener)
        {
            // List.Remove takes out only the first matching entry. It returns false, and nothing
            // here reports it, when the listener was never added.
            lock (_listeners)
                _listeners.Remove(listener);
        }

        public void UpdateMetadata(INMetadata metadata)
        {
            // The lock stays held while every listener runs. A listener that calls AddListener or
            // RemoveListener from inside a callback still gets in, because C# lock is reentrant on
            // the same thread. Changing the list in the middle of the foreach then makes the
            // enumerator throw InvalidOperationException.
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    // Listeners are called one after another. An exception from one listener skips
                    // the rest and goes up to the caller.
                    listener.UpdateMetadata(metadata);
                }
        }

        public void UpdateObjects(IEnumerable<INObject> updated)
        {
            lock (_listeners)
            {
                // An argument that is already an IList is passed on as the same instance. Anything
                // else, such as a LINQ query, is enumerated once here with ToList. That way three
                // listeners reading it do not run the query three times, and they cannot see
                // different results.
                IList<INObject> clone = updated as IList<INObject> ?? updated.ToList();

                foreach (var listener in _listeners)
                {
                    // Every listener gets the same list object, so changes one listener makes to
                    // it are visible to the listeners after it.
                    listener.UpdateObjects(clone);
                }
            }

        }

        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    // Unlike UpdateObjects, the ids are passed on exactly as given. A lazy
                    // sequence is enumerated again by each listener that reads it.
                    listener.UpdateNonExistentObjects(ids);
                }
        }

        public void NotInCache(IEnumerable<Guid> ids)
        {
            lock (_listeners)
            {
                // The same materialise-once step as in UpdateObjects, here for ids.
                IList<Guid> clone = ids as IList<Guid> ?? ids.ToList();

                foreach (var listener in _listeners)
                {
                    listener.NotInCache(clone);
                }
            }
        }

        public void UpdatePeople(IEnumerable<INPerson> people)
        {
            lock (_listeners)
            {
                IList<INPerson> clone = people as IList<INPerson> ?? people.ToList();

                foreach (var listener in _listeners)
                {
                    listener.UpdatePeople(clone);
                }
            }
        }

        public void UpdatePerson(INPerson person)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.UpdatePerson(person);
                }
        }

        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits)
        {
            lock (_listeners)
            {
                // When the caller passes a list, it is still the caller's instance. Nothing here
                // protects the listeners from the caller changing it later.
                IList<INOrganisationUnit> clone = organisationUnits as IList<INOrganisationUnit> ?? organisationUnits.ToList();

                foreach (var listener in _listeners)
                    listener.UpdateOrganisationUnits(clone);
            }
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.UpdateLocalSearchResult(searchResult);
                }
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.UpdateRemoteSearchResult(searchResult);
                }
        }

        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.UpdateGeometrySearchResult(searchResult);
                }
        }

        public void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
            lock(_listeners)
                foreach (var listener in _listeners)
                {
                    // The changes list is shared by all listeners unchanged, together with the
                    // identity that lets them match this completion to their own request.
                    listener.LocalChangeCompleted(identity, changes);
                }
        }

        public void RemoteChangeCompleted(Guid identity)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.RemoteChangeCompleted(identity);
                }
        }

        public void LocalChangeError(Guid identity, Exception exception)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.LocalChangeError(identity, exception);
                }
        }

        public void RemoteChangeError(Guid identity, Exception exception)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.RemoteChangeError(identity, exception);
                }
        }

        public void UploadProgress(long completed, long total)
        {
            lock(_listeners)
                foreach (var listener in _listeners)
                {
                    // Both counts are passed through untouched. Nothing here checks that completed
                    // is no larger than total or that total is not zero.
                    listener.UploadProgress(completed, total);
                }
        }

        public void UpdateDatabaseInfo(Guid databaseId)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.UpdateDatabaseInfo(databaseId);
                }
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            lock (_listeners)
            {
                IList<INNotification> clone = notifications as IList<INNotification> ?? notifications.ToList();

                foreach (var listener in _listeners)
                {
                    listener.UpdateNotifications(clone);
                }
            }
        }

        public void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    // The restored object, its type and the output path go to every listener
                    // unchanged.
                    listener.NotifyOfRestoredObject(nObject, type, outputPath);
                }
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
            lock(_listeners)
                foreach (var listener in _listeners)
                {
                    // Passed on without materialising, like UpdateNonExistentObjects.
                    listener.NotifySyncStateChanged(ids);
                }
        }

        public void UpdateLocalSettings(Guid requestId, INSettings settings)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.UpdateLocalSettings(requestId, settings);
                }
        }

        public void UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.UpdateRemoteSettings(requestId, settings);
                }
        }

        public void SettingsChangeCompleted(Guid identity)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.SettingsChangeCompleted(identity);
                }
        }

        public void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> history)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.UpdateReadAnnotationCorrespondence(annotationId, history);
                }
        }

        public void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.UpdateCleanableFileIds(requestId, ids);
                }
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> items)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    listener.UpdateHistoryItems(items);
                }
        }

        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    // All listeners get the same byte array, so writing into it affects the
                    // listeners called later.
                    listener.UpdateCommandResult(requestId, data, result);
                }
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            lock (_listeners)
                foreach (var listener in _listeners)
                {
                    // Errors are forwarded in the same way as results. Throwing here does not stop
                    // the request; it only stops the remaining listeners from being told.
                    listener.UpdateCommandError(requestId, exception);
                }
        }
    }
}
