using System.Collections.Generic;
using System.Collections.Specialized;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// The children of a tree node: read in order, and observed for changes by the tree views.
    /// Covariant, so a collection of any node type can be shown as a collection of ITreeNode.
    /// </summary>
    public interface ITreeNodesCollection<out T> : IReadOnlyList<T>, INotifyCollectionChanged where T : ITreeNode
    {
        /// <summary>
        /// The node whose children these are.
        /// </summary>
        T Parent { get; }

        /// <summary>
        /// Reordering by the tree's owners (074's TreeViewModelBase moves, sorts and groups nodes
        /// through the children it holds as ITreeNodesCollection): a node of another type is not found
        /// (-1) and cannot be added or inserted (InvalidCastException).
        /// </summary>
        int IndexOf(object item);

        void RemoveAt(int index);

        void Insert(int index, object item);

        int Add(object item);

        /// <summary>
        /// Removal by the nodes' owners (a node of another type is not found and nothing changes).
        /// </summary>
        void Remove(object item);

        void Clear();
    }

    /// <summary>
    /// A node that tells its sorted collection when a value it is sorted by changed.
    /// </summary>
    public interface INotifySortPropertyChanged
    {
        event System.EventHandler SortPropertyChanged;
    }
}
