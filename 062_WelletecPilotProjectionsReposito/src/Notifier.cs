/*
 * Keeps, per object id, weak references to listeners and notifies them of changes to those ids.
 * Subscribe and Unsubscribe edit the per-id lists. Notify gathers the live listeners of every
 * given id and calls each one once with the whole id list. Dead references are pruned whenever
 * they are met. Because the references are weak, a subscription never keeps a listener alive.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal class Notifier
    {
        private readonly Dictionary<Guid, List<WeakReference<IObjectsListener>>> _listeners
            = new Dictionary<Guid, List<WeakReference<IObjectsListener>>>();

        public void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            foreach (var id in ids)
            {
                List<WeakReference<IObjectsListener>> entries;
                if (!_listeners.TryGetValue(id, out entries))
                {
                    entries = new List<WeakReference<IObjectsListener>>(1);
                    _listeners[id] = entries;
                }

                // There is no duplicate check, so subscribing the same listener twice to one id
                // adds two entries; Notify still calls it only once.
                entries.Add(new WeakReference<IObjectsListener>(listener));
            }
        }

        public void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            foreach (var id in ids)
            {
                List<WeakReference<IObjectsListener>> entries;
                if (_listeners.TryGetValue(id, out entries))
                {
                    // Removes every entry for this listener plus any entry whose target was
                    // collected. Here == on interface types compares references.
                    entries.RemoveAll(entry => !entry.TryGetTarget(out var target) || target == listener);
                    if (entries.Count == 0)
                        _listeners.Remove(id);
                }
            }
        }

        private static readonly ReferenceEqualityComparer<IObjectsListener> Comparer = new ReferenceEqualityComparer<IObjectsListener>();

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            var list = ids.AsReadOnlyList();
            if (list.Count == 0)
                return;
            // The reference comparer stops a listener that overrides Equals from merging with
            // another, and it deduplicates a listener subscribed to several ids. For example, a
            // listener on ids X and Y gets a single call for Notify([X, Y]).
            var unique = new HashSet<IObjectsListener>(Comparer);
            for (int i = 0; i < list.Count; i++)
            {
                var key = list[i];
                if (_listeners.TryGetValue(key, out var entries))
                {
                    // Walks the list backward so that RemoveAt on a dead entry does not shift
                    // entries not yet visited.
                    for (int e = entries.Count - 1; e >= 0; e--)
                    {
                        if (entries[e].TryGetTarget(out var target))
                            unique.Add(target);
                        else
                            entries.RemoveAt(e);
                    }

                    if (entries.Count == 0)
                        _listeners.Remove(key);
                }
            }

            // Callbacks run only after all dictionary edits, so a listener that subscribes or
            // unsubscribes from inside Notify does not change a list still being walked. Each
            // listener receives the full id list, not only the ids it subscribed to.
            foreach (var target in unique)
                target.Notify(list, notificationType);
        }

        /// <summary>
        /// Drops every subscription at once, without telling the listeners.
        /// </summary>
        public void UnsubscribeAll()
        {
            _listeners.Clear();
        }

        private sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T>
            where T : class
        {
            public bool Equals(T x, T y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(T obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
