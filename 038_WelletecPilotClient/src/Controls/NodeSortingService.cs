/*
 * Keeps the sort setting of each node and tells views when it changes. SetNodeSortState builds a
 * NodeSortStateS, passes it to every live listener subscribed under that node id, then hands it to
 * the INodeSortingStorage to keep; GetNodeSortState reads straight from storage. Listeners are
 * held through WeakReference, so subscribing does not keep a view alive, and dead entries are
 * pruned during notification. NodeViewModelItem pairs a node view model with an optional selected
 * child.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls
{
    internal class NodeSortingService : INodeSortingService
    {
        private readonly INodeSortingStorage _storage;
        /// <summary>
        /// Listener lists keyed by node id; weak references let a subscribed view still be
        /// collected, and Notify removes the dead entries.
        /// </summary>
        private readonly Dictionary<Guid, List<WeakReference>> _listeners = new Dictionary<Guid, List<WeakReference>>();

        public NodeSortingService(INodeSortingStorage storage)
        {
            _storage = storage;
            // A null storage throws here, so no constructed instance ever holds a null _storage.
            if (storage == null) { throw new ArgumentNullException("storage"); }
        }

        public void SetNodeSortState(Guid id, ListSortDirection direction, string propertyName)
        {
            var nodeSortState = new NodeSortStateS(id, propertyName, direction);
            // Listeners run before the state is stored, so a listener that calls GetNodeSortState
            // from Sort still gets the previous state.
            Notify(nodeSortState);
            _storage.SetNodeSortState(nodeSortState);
        }

        public NodeSortStateS GetNodeSortState(Guid id)
        {
            return _storage.GetNodeSortState(id);
        }

        /// <summary>
        /// The node's list is created on first use; subscribing the same listener twice adds two
        /// entries, so it then gets Sort twice per change.
        /// </summary>
        public void Subscribe(Guid id, INodeSortingListener listener)
        {
            var weakReference = new WeakReference(listener);
            List<WeakReference> references;
            if (!_listeners.TryGetValue(id, out references))
            {
                references = new List<WeakReference>();
                _listeners[id] = references;
            }

            references.Add(weakReference);
        }

        public void Unsubscribe(Guid id, INodeSortingListener listener)
        {
            List<WeakReference> references;
            if (_listeners.TryGetValue(id, out references))
            {
                // ToArray snapshots the matches before removal, since removing while the lazy
                // Where enumerates the list would throw; an emptied list stays in the dictionary.
                foreach (var weakRef in references.Where(x => listener == x.Target).ToArray())
                {
                    references.Remove(weakRef);
                }
            }
        }

        /// <summary>
        /// Live targets are collected first and Sort is called afterwards, so a listener that
        /// subscribes or unsubscribes inside Sort does not alter the list being walked.
        /// </summary>
        private void Notify(NodeSortStateS state)
        {
            var subscribers = new List<INodeSortingListener>();
            List<WeakReference> references;
            if (!_listeners.TryGetValue(state.Id, out references))
                return;

            foreach (var weakRef in references.ToArray())
            {
                var subscriber = weakRef.Target as INodeSortingListener;
                if (subscriber == null)
                {
                    references.Remove(weakRef);
                    // Drops the node's key once its last listener is gone, so abandoned nodes
                    // leave no empty lists behind.
                    if (references.Count == 0)
                        _listeners.Remove(state.Id);
                    continue;
                }

                subscribers.Add(subscriber);
            }

            foreach (var sortingListener in subscribers)
            {
                sortingListener.Sort(state);
            }
        }
    }

    /// <summary>
    /// Item is fixed at construction while Selected can change; the one-argument constructor leaves
    /// Selected null.
    /// </summary>
    public class NodeViewModelItem
    {
        public NodeViewModel Item { get; private set; }
        public VisualElements.Controls.INodeViewModel Selected { get; set; }

        public NodeViewModelItem(NodeViewModel parent, VisualElements.Controls.INodeViewModel selected)
        {
            Item = parent;
            Selected = selected;
        }
        public NodeViewModelItem(NodeViewModel parent)
        {
            Item = parent;
        }
    }

    /// <summary>
    /// GetNodeSortState can return null for a node that was never sorted, as NodeSortingStorage
    /// does.
    /// </summary>
    public interface INodeSortingStorage
    {
        void SetNodeSortState(NodeSortStateS state);

        NodeSortStateS GetNodeSortState(Guid id);
    }
}
