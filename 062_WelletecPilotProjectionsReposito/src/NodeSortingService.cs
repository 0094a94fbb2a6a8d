/*
 * Records the sort direction and property chosen for a tree node and tells the listeners
 * subscribed to that node's id. Persistence is delegated to the injected storage. Listeners are
 * held through weak references, so subscribing does not keep them alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class NodeSortingService : INodeSortingService
    {

        private readonly INodeSortingStorage _storage;
        private readonly Dictionary<Guid, List<WeakReference>> _listeners = new Dictionary<Guid, List<WeakReference>>();

        public NodeSortingService(INodeSortingStorage storage)
        {
            _storage = storage;
            if (storage == null)
                throw new ArgumentNullException(nameof(storage));
        }

        public void SetNodeSortState(Guid id, ListSortDirection direction, string propertyName)
        {
            // Listeners are notified before the state is stored, so a listener that reads
            // GetNodeSortState during Sort still sees the previous state.
            NodeSortStateS sortState = new NodeSortStateS(id, propertyName, direction);
            Notify(sortState);
            _storage.SetNodeSortState(sortState);
        }

        public NodeSortStateS GetNodeSortState(Guid id)
        {
            return _storage.GetNodeSortState(id);
        }

        public void Subscribe(Guid id, INodeSortingListener listener)
        {
            var weak = new WeakReference(listener);
            List<WeakReference> l;
            if (!_listeners.TryGetValue(id, out l))
                _listeners[id] = l = new List<WeakReference>();
            // Subscribing the same listener twice adds two entries, so it is sorted twice per
            // change until it is unsubscribed.
            l.Add(weak);
        }

        public void Unsubscribe(Guid id, INodeSortingListener listener)
        {
            List<WeakReference> l;
            if (!_listeners.TryGetValue(id, out l)) return;
            foreach (var lr in l.Where(x => ReferenceEquals(listener, x.Target)).ToArray())
                l.Remove(lr);
        }

        private void Notify(NodeSortStateS state)
        {
            var listeners = new List<INodeSortingListener>();
            List<WeakReference> l;
            if (_listeners.TryGetValue(state.Id, out l))
            {
                // Iterates a copy so that collected references can be removed along the way. Live
                // listeners are gathered first and called afterwards, and a list emptied this way
                // is dropped from the map.
                foreach (var wl in l.ToArray())
                {
                    var listener = wl.Target as INodeSortingListener;
                    if (listener == null)
                    {
                        l.Remove(wl);
                        if (l.Count == 0)
                            _listeners.Remove(state.Id);
                    }
                    else
                        listeners.Add(listener);
                }

                foreach (var listener in listeners)
                {
                    listener.Sort(state);
                }
            }
        }
    }
}
