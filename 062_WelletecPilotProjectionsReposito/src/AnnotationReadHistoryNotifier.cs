/*
 * Keeps weak references to listeners per annotation id and hands each batch of items to every
 * listener still alive for that id. Subscribe and Unsubscribe change the lists under the write
 * lock. Notify runs in two phases. First, NotifyInternal gathers the live listeners under the read
 * lock, calls them after releasing it, and returns the references whose targets were collected.
 * Then ClearReferences takes the write lock to drop those references. Because only weak references
 * are stored, a listener that nothing else holds can be collected and then stops receiving calls
 * without ever unsubscribing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal class AnnotationReadHistoryNotifier<T> : DispatchingNotifier
    {
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        /// <summary>
        /// Subscribing the same instance twice adds two references. An id's entry is removed once
        /// its list becomes empty, in either Unsubscribe or ClearReferences.
        /// </summary>
        private readonly Dictionary<Guid, List<WeakReference>> _listeners = new Dictionary<Guid, List<WeakReference>>();
        /// <summary>
        /// Used for the set built in NotifyInternal, so an instance subscribed more than once is
        /// notified a single time per batch.
        /// </summary>
        private static readonly ReferenceEqualityComparer<IListener<T>> _comparer = new ReferenceEqualityComparer<IListener<T>>();

        public void Subscribe(Guid annotationId, IListener<T> listener)
        {
            _lock.EnterWriteLock();
            try
            {
                var listenerReference = new WeakReference(listener);

                if (!_listeners.TryGetValue(annotationId, out var listenersList))
                {
                    listenersList = new List<WeakReference>();
                    _listeners[annotationId] = listenersList;
                }

                listenersList.Add(listenerReference);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Unsubscribe(Guid annotationId, IListener<T> listener)
        {
            _lock.EnterWriteLock();
            try
            {
                if (_listeners.TryGetValue(annotationId, out var listenersList))
                {
                    // The comparison is by reference, so every reference to this exact instance is
                    // removed. ToArray snapshots the matches because removing from the list while
                    // enumerating it would throw.
                    foreach (var reference in listenersList.Where(x => listener == x.Target).ToArray())
                    {
                        listenersList.Remove(reference);
                    }
                    if (!listenersList.Any())
                    {
                        _listeners.Remove(annotationId);
                    }
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Notify(Guid annotationId, IEnumerable<T> e)
        {
            // Other threads can change the list between the two phases. ClearReferences therefore
            // looks the id up again and removes only these specific references.
            var staleReference = NotifyInternal(e, annotationId);
            ClearReferences(annotationId, staleReference);
        }

        private void ClearReferences(Guid annotationId, List<WeakReference> staleReference)
        {
            // Avoids taking the write lock on the common path where nothing was collected.
            if (!staleReference.Any())
                return;
         
            _lock.EnterWriteLock();
            try
            {
                // The id may already be gone if an Unsubscribe emptied its list after
                // NotifyInternal released the read lock.
                if (!_listeners.TryGetValue(annotationId, out var refList))
                    return;

                foreach (var reference in staleReference)
                    refList.Remove(reference);

                if (!refList.Any())
                    _listeners.Remove(annotationId);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        private List<WeakReference> NotifyInternal(IEnumerable<T> e, Guid annotationId)
        {
            var staleReferences = new List<WeakReference>();
            var set = new HashSet<IListener<T>>(_comparer);
            _lock.EnterReadLock();
            try
            {
                if (!_listeners.TryGetValue(annotationId, out var list))
                    return staleReferences;

                foreach (var reference in list)
                {
                    // Target is read once into a strong local, so the listener cannot be collected
                    // between the check and the later call.
                    if (reference.Target is IListener<T> listener)
                        set.Add(listener);
                    else
                        staleReferences.Add(reference);
                }
            }
            finally
            {
                _lock.ExitReadLock();
            }

            // Runs after the read lock is released. A listener can therefore subscribe or
            // unsubscribe from inside its Notify without re-entering the lock.
            foreach (var listener in set)
                AsDispatching(listener, () => listener.Notify(e));

            return staleReferences;
        }
    }
}
