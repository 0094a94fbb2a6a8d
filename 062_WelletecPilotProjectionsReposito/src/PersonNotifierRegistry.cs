/*
 * Keeps weak references to listeners for each object id and fans notifications out to them.
 * Subscribe and Unsubscribe change the map under a write lock. Notify gathers live listeners under
 * a read lock, calls them only after releasing it, and then takes the write lock again to drop
 * references whose targets were collected. Because the references are weak, the registry never
 * keeps a listener alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal class PersonNotifierRegistry : DispatchingNotifier
    {
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        /// <summary>
        /// An id whose list becomes empty is removed from the map by Unsubscribe or
        /// ClearReferences.
        /// </summary>
        private readonly Dictionary<Guid, List<System.WeakReference<IObjectsListener>>> _listeners =
            new Dictionary<Guid, List<System.WeakReference<IObjectsListener>>>();

        private static readonly ReferenceEqualityComparer<IObjectsListener> Comparer =
            new ReferenceEqualityComparer<IObjectsListener>();

        public void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            _lock.EnterWriteLock();

            try
            {
                foreach (var id in ids)
                {
                    if (!_listeners.TryGetValue(id, out var list))
                    {
                        list = new List<System.WeakReference<IObjectsListener>>(1);
                        _listeners[id] = list;
                    }

                    // There is no duplicate check, so subscribing one listener twice to an id
                    // stores two entries; a single Unsubscribe for that id removes both.
                    list.Add(new System.WeakReference<IObjectsListener>(listener));
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            _lock.EnterWriteLock();

            try
            {
                foreach (var id in ids)
                {
                    if (_listeners.TryGetValue(id, out var list))
                    {
                        // Removes every entry for this listener and, in the same pass, any entry
                        // whose target has been collected.
                        list.RemoveAll(entry => !entry.TryGetTarget(out var target) || ReferenceEquals(target, listener));
                        if (list.Count == 0)
                            _listeners.Remove(id);
                    }
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Materialized once so the ids can be counted, indexed and handed to every listener as
            // the same list.
            var idsCollection = ids.AsReadOnlyList();
            if (idsCollection.Count == 0)
                return;

            var staleReference = NotifyInternal(notificationType, idsCollection);
            ClearReferences(staleReference);
        }

        private IList<(Guid, System.WeakReference<IObjectsListener>)> NotifyInternal(NotificationType notificationType, IReadOnlyList<Guid> idsCollection)
        {
            // Avoid risks of deadlock as much as possible.
            // We return this collection and clean it up after releasing the lock
            var staleReferences = new List<(Guid, System.WeakReference<IObjectsListener>)>();

            // Collapses listeners found under several ids, so each gets one call per Notify,
            // receiving the full id list rather than only its own ids.
            var distinctListeners = new HashSet<IObjectsListener>(Comparer);

            _lock.EnterReadLock();
            try
            {
                var idsCount = idsCollection.Count;
                for (var i = 0; i < idsCount; i++)
                {
                    var id = idsCollection[i];
                    if (!_listeners.TryGetValue(id, out var list))
                        continue;

                    for (var j = list.Count - 1; j >= 0; j--)
                    {
                        var weakItemRef = list[j];
                        if (!weakItemRef.TryGetTarget(out var item))
                        {
                            // Dead entries are only recorded here, because removing them needs the
                            // write lock, which ReaderWriterLockSlim will not grant while this
                            // thread holds the read lock.
                            staleReferences.Add((id, weakItemRef));
                            continue;
                        }

                        distinctListeners.Add(item);
                    }
                }
            }
            finally
            {
                _lock.ExitReadLock();
            }

            foreach (var listener in distinctListeners)
            {
                // Runs after the read lock is released, so a listener that subscribes or
                // unsubscribes during its callback does not wait on this lock.
                AsDispatching(listener, () => listener.Notify(idsCollection, notificationType));
            }

            return staleReferences;
        }

        private void ClearReferences(IList<(Guid, System.WeakReference<IObjectsListener>)> staleReference)
        {
            if (!staleReference.Any())
                return;

            _lock.EnterWriteLock();

            try
            {
                // Another call may already have removed this entry or the whole id since the read
                // lock was released; TryGetValue and Remove both tolerate that.
                foreach (var (id, listener) in staleReference)
                {
                    if (_listeners.TryGetValue(id, out var list))
                    {
                        list.Remove(listener);
                        if (!list.Any())
                            _listeners.Remove(id);
                    }
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void UnsubscribeAll()
        {
            _lock.EnterWriteLock();

            try
            {
                // Drops every entry at once, and the listeners are not told.
                _listeners.Clear();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
    }
}
