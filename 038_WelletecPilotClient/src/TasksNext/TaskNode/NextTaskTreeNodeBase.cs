/*
 * Supplies the tree plumbing shared by task nodes: a parent link, a child collection owned by the
 * node, and visibility, loading and expansion flags with change notification. It also provides a
 * SortPropertyChanged event that subclasses raise when their sort key may have changed. Stage
 * nodes are special-cased so that their children always stay shown.
 */
namespace Welletec.Pilot.Client.TasksNext.TaskNode
{
    using global::Welletec.Pilot.Common;
    using global::Welletec.Pilot.VisualElements.Tools;
    using global::Welletec.Pilot.Theme.Controls;
    using global::Welletec.Pilot.ClientCore;
    using System;
    using System.Linq;

    public class NextTaskTreeNodeBase : PropertyChangedBase, ITreeNode, INotifySortPropertyChanged
    {
        #region Fields
        private bool _isVisible;
        private bool _isLoading;
        private bool _showChildren = true;
        #endregion

        #region Ctor
        public NextTaskTreeNodeBase()
        {
            // The collection is created with this node as its owner, and Children is get-only, so
            // it is never replaced.
            Children = new TreeNodesCollection<ITreeNode>(this);
            // The field starts as false, so this first set stores true and raises a notification.
            IsVisible = true;
            CanBeChecked = false;
        }
        #endregion

        #region ITreeNode
        public virtual bool IsRoot
        {
            get { return false; }
        }

        public ITreeNode Parent { get; set; }

        public ITreeNodesCollection<ITreeNode> Children { get; }

        public virtual bool HasChildren { get; protected set; }

        public bool ShowExpander => false;

        public bool ShowChildren
        {
            get => _showChildren;
            set
            {
                if (_showChildren == value)
                {
                    return;
                }
                // A stage keeps the initial true and ignores every change, so its tasks are always
                // listed.
                if (this is NextTaskStageNode)
                {
                    return;
                }
                _showChildren = value;
                NotifyOfPropertyChange(nameof(ShowChildren));
            }
        }

        /// <summary>
        /// A stage ignores the change for itself, but its child nodes are still visited and
        /// updated.
        /// </summary>
        public void SetShowChildrenRecursive(bool showChildren)
        {
            ShowChildren = showChildren;

            foreach (NextTaskTreeNode node in Children.OfType<NextTaskTreeNode>())
            {
                node.SetShowChildrenRecursive(showChildren);
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == IsVisible)
                {
                    return;
                }
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public bool CanBeChecked { get; }

        public bool IsChecked { get; set; }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        public bool IsHighlighted { get; set; }
        #endregion ITreeNode

        #region INotifySortPropertyChanged
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _sortPropertyChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();

        /// <summary>
        /// Handlers are kept in _sortPropertyChangedEvent rather than in a delegate field;
        /// OnSortPropertyChanged raises the event with this node as sender and EventArgs.Empty.
        /// </summary>
        public event EventHandler SortPropertyChanged
        {
            add
            {
                _sortPropertyChangedEvent.Add(value);
            }
            remove
            {
                _sortPropertyChangedEvent.Remove(value);
            }
        }

        protected void OnSortPropertyChanged()
        {
            _sortPropertyChangedEvent.Raise(this, EventArgs.Empty);
        }
        #endregion INotifySortPropertyChanged
    }
}
