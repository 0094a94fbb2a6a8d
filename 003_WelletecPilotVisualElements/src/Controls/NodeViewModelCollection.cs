/*
 * Keeps a list of child nodes for an owning node, setting each item's Parent to that owner on
 * insertion and clearing it on removal, then raising a change notification. Add always goes
 * through Insert at the end, so both share one path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class NodeViewModelCollection<T> : NodeViewModelCollectionBase<T> where T : class, INodeViewModel
    {
        public NodeViewModelCollection(T parent) : base(parent)
        {
        }

        public NodeViewModelCollection(T parent, IEnumerable<T> items)
            : base(parent)
        {
            // Unlike Insert, this assigns no Parent to the initial items.
            _innerList.AddRange(items);
        }

        public override void Add(T item)
        {
            Insert(Count, item);
        }

        public override void Insert(int index, T item)
        {
            _innerList.Insert(index, item);
            item.Parent = Parent;
            NotifyOfCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public override void RemoveAt(int index)
        {
            // The item is read before removal so the notification can report it and its Parent can
            // be cleared.
            var item = this[index];
            _innerList.RemoveAt(index);
            item.Parent = null;
            NotifyOfCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        /// <summary>
        /// The setter throws, so items are replaced only by removing and inserting.
        /// </summary>
        public override T this[int index] { get => _innerList[index]; set => throw new NotSupportedException(); }
    }
}
