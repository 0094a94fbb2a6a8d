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
    }

    /// <summary>
    /// A node that tells its sorted collection when a value it is sorted by changed.
    /// </summary>
    public interface INotifySortPropertyChanged
    {
        event System.EventHandler SortPropertyChanged;
    }
}
