/*
 * An unsorted tree-node collection. Add appends at Count through Insert, and Insert places the
 * node, sets its Parent to the collection's Parent and raises an Add notification. RemoveAt clears
 * Parent and raises Remove with the old index.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Welletec.Pilot.Theme.Controls
{
    public class TreeNodesCollection<T> : TreeNodesCollectionBase<T> where T : class, ITreeNode
    {
        public TreeNodesCollection(T parent) : base(parent)
        {
        }

        public TreeNodesCollection(T parent, IEnumerable<T> items) : base(parent)
        {
            // Nodes passed here go straight into the list without Parent assignment or
            // notification.
            _innerList.AddRange(items);
        }

        public override int Add(T item)
        {
            var index = Count;
            Insert(index, item);
            return index;
        }

        public override void Insert(int index, T item)
        {
            _innerList.Insert(index, item);
            item.Parent = Parent;
            NotifyOfCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public override void RemoveAt(int index)
        {
            var itemToRemove = this[index];
            _innerList.RemoveAt(index);
            itemToRemove.Parent = null;
            NotifyOfCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itemToRemove, index));
        }

        public override T this[int index]
        {
            get { return _innerList[index]; }
            // Replacing by index is unsupported; RemoveAt followed by Insert does the same job.
            set { throw new System.NotSupportedException(); }
        }
    }
}
