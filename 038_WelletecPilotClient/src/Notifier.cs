/*
 * Keeps a per-object-id registry of listeners held by weak references and pushes notifications to
 * them. Subscribe registers one weak reference under each id. Notify collects the live listeners
 * for the given ids, prunes dead entries, and calls each distinct listener once.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client
{
    using System.Linq;

    internal class Notifier
    {
        private readonly Dictionary<Guid, List<WeakReferenceWithRemote<IObjectsListener>>> _listeners = new Dictionary<Guid, List<WeakReferenceWithRemote<IObjectsListener>>>();

        public void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            // One weak reference is shared across all ids of this call, so Unsubscribe matches
            // entries by target rather than by reference instance.
            var weak = new WeakReferenceWithRemote<IObjectsListener>(listener);
            foreach (var id in ids)
            {
                List<WeakReferenceWithRemote<IObjectsListener>> listenersById;
                if (!_listeners.TryGetValue(id, out listenersById))
                {
                    listenersById = new List<WeakReferenceWithRemote<IObjectsListener>>();
                    _listeners[id] = listenersById;
                }
                listenersById.Add(weak);
            }
        }

        public void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            foreach (var id in ids)
            {
                List<WeakReferenceWithRemote<IObjectsListener>> listenersById;
                if (_listeners.TryGetValue(id, out listenersById))
                {
                    // Materialized with ToArray so the list can be modified while iterating; every
                    // entry pointing to this listener under the id is removed.
                    foreach (var weak in listenersById.Where(x => ReferenceEquals(listener, x.Target)).ToArray())
                        listenersById.Remove(weak);
                }
            }
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            var notifyNeeded = new List<IObjectsListener>();
            foreach (var id in ids)
            {
                if (_listeners.TryGetValue(id, out var list))
                {
                    // A copy is iterated so dead entries can be removed from the list inside the
                    // loop; when the last entry goes, the id key is dropped too.
                    foreach( var pair in list.ToArray())
                    {
                        var o = pair.Target;
                        if (o == null)
                        {
                            list.Remove(pair);
                            if (list.Count == 0)
                                _listeners.Remove(id);
                        }
                        else if (!notifyNeeded.Any(x => ReferenceEquals(x, o)))
                            notifyNeeded.Add(o);
                    }
                }
            }

            // Each listener gets the whole id set, not just the ids it subscribed to; a listener
            // subscribed to A and B receives one call for Notify([A, B]), not two.
            foreach (var objectListener in notifyNeeded)
                objectListener.Notify(ids.ToArray(), notificationType);
        }

        public void UnsubscribeAll()
        {
            _listeners.Clear();
        }
    }
}
