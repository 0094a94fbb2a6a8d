/*
 * Broadcasts every data-provider callback it receives to each listener registered with it, so one
 * provider can feed many consumers through a single listener reference. Registration and removal
 * take a write lock on a shared list. Each callback first takes a copy of that list under a read
 * lock, then calls the same method on each listener in registration order, outside the lock.
 * Collection arguments of several callbacks are turned into a list once, so every listener sees
 * the same items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    public class DataProviderListenerAggregator : IDataProviderListener
    {
        /// <summary>
        /// Guards only the list of listeners. Writers get exclusive access, while several
        /// dispatching threads can copy the list at the same time.
        /// </summary>
        readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        /// <summary>
        /// Listeners are called in the order they were added.
        /// </summary>
        readonly List<IDataProviderListener> _listeners = new List<IDataProviderListener>();

        public void AddListener(IDataProviderListener listener)
        {
            _lock.EnterWriteLock();
            try
            {
                // Duplicates are not checked, so a listener added twice receives each callback
                // twice.
                _listeners.Add(listener);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void RemoveListener(IDataProviderListener listener)
        {
            _lock.EnterWriteLock();
            try
            {
                // Removes only the first matching entry. A listener that is not registered is
                // ignored without error.
                _listeners.Remove(listener);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void UpdateMetadata(INMetadata metadata)
        {
            // This works on a snapshot, so a listener added or removed during this loop does not
            // change who receives this call. A listener removed from another thread may still get
            // the call.
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                // An exception thrown by a listener leaves the loop and reaches the caller, so the
                // listeners after it do not get this call.
                listener.UpdateMetadata(metadata);
            }
        }

        public void UpdateObjects(IEnumerable<INObject> updated)
        {
            // The sequence is enumerated at most once. For example, a lazy query with three
            // listeners would otherwise run three times. An argument that is already an IList is
            // passed on as the same instance to every listener. A null argument makes ToList throw
            // ArgumentNullException.
            var ups = updated as IList<INObject> ?? updated.ToList();
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateObjects(ups);
            }
        }

        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
            // The ids are passed on unchanged, so a lazy sequence is enumerated again by each
            // listener that reads it.
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateNonExistentObjects(ids);
            }
        }

        public void NotInCache(IEnumerable<Guid> ids)
        {
            // Materialized once for the same reason as the objects in UpdateObjects, so all
            // listeners share one list.
            var list = ids as IList<Guid> ?? ids.ToList();
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.NotInCache(list);
            }
        }

        public void UpdatePeople(IEnumerable<INPerson> people)
        {
            // A list argument is reused as is. Any other sequence is copied once before dispatch.
            var persons = people as IList<INPerson> ?? people.ToList();
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdatePeople(persons);
            }
        }

        public void UpdatePerson(INPerson person)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdatePerson(person);
            }
        }

        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits)
        {
            // Materialized once so that every listener sees the same units, even if the source
            // sequence is lazy.
            var units = organisationUnits as IList<INOrganisationUnit> ?? organisationUnits.ToList();
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateOrganisationUnits(units);
            }
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateLocalSearchResult(searchResult);
            }
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateRemoteSearchResult(searchResult);
            }
        }

        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateGeometrySearchResult(searchResult);
            }
        }

        /// <summary>
        /// The read-only list and identity are handed to each listener without copying.
        /// </summary>
        public void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.LocalChangeCompleted(identity, changes);
            }
        }

        public void RemoteChangeCompleted(Guid identity)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.RemoteChangeCompleted(identity);
            }
        }

        public void LocalChangeError(Guid identity, Exception exception)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.LocalChangeError(identity, exception);
            }
        }

        public void RemoteChangeError(Guid identity, Exception exception)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.RemoteChangeError(identity, exception);
            }
        }

        /// <summary>
        /// The counts are forwarded unchanged. Nothing here checks that completed is within total.
        /// </summary>
        public void UploadProgress(long completed, long total)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UploadProgress(completed, total);
            }
        }

        public void UpdateDatabaseInfo(Guid databaseId)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateDatabaseInfo(databaseId);
            }
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            // Materialized once, like the other collection callbacks, before the snapshot of
            // listeners is taken.
            var nsNotifications = notifications as IList<INNotification> ?? notifications.ToList();
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateNotifications(nsNotifications);
            }
        }

        public void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.NotifyOfRestoredObject(nObject, type, outputPath);
            }
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                // Unlike UpdateObjects, the ids are not materialized, so each listener enumerates
                // the caller's sequence itself.
                listener.NotifySyncStateChanged(ids);
            }
        }

        public void UpdateLocalSettings(Guid requestId, INSettings settings)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateLocalSettings(requestId, settings);
            }
        }

        public void UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateRemoteSettings(requestId, settings);
            }
        }

        public void SettingsChangeCompleted(Guid identity)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.SettingsChangeCompleted(identity);
            }
        }

        /// <summary>
        /// Both the annotation id and the history sequence are passed straight through. A lazy
        /// history sequence is re-enumerated for each listener.
        /// </summary>
        public void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> history)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateReadAnnotationCorrespondence(annotationId, history);
            }
        }

        public void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                // The ids are forwarded without copying, along with the request id that pairs this
                // reply with its request.
                listener.UpdateCleanableFileIds(requestId, ids);
            }
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> items)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                // Items go to listeners as the caller's sequence, with no materialization.
                listener.UpdateHistoryItems(items);
            }
        }

        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                // Every listener receives the same byte array reference, so a change one listener
                // makes to it is seen by the listeners after it.
                listener.UpdateCommandResult(requestId, data, result);
            }
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.UpdateCommandError(requestId, exception);
            }
        }

        public void NotifyInheritableAccessChanged(Guid objectId)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.NotifyInheritableAccessChanged(objectId);
            }
        }

        /// <summary>
        /// The name and payload are forwarded untouched to each listener in order.
        /// </summary>
        public void NotifyCustomNotification(string name, byte[] data)
        {
            var listeners = GetListeners();
            foreach (var listener in listeners)
            {
                listener.NotifyCustomNotification(name, data);
            }
        }

        /// <summary>
        /// Copies the list under the read lock and returns the copy, so callbacks run with no lock
        /// held. This lets a listener call AddListener or RemoveListener from inside a callback.
        /// Holding the read lock there would make ReaderWriterLockSlim, which by default does not
        /// allow recursion, throw LockRecursionException on the write lock.
        /// </summary>
        List<IDataProviderListener> GetListeners()
        {
            _lock.EnterReadLock();
            try
            {
                // Each event allocates a new list whose size equals the number of listeners.
                return _listeners.ToList();
            }
            finally
            {
                // Releasing in finally keeps the lock from staying held if the copy throws.
                _lock.ExitReadLock();
            }
        }
    }

}
