/*
 * Base view model for nodes in the merger tree. It stores a title, an icon, state flags and a
 * children collection, raising a property-change notification as each changes. AddChild and
 * RemoveChild edit the children through the non-generic IList interface and then notify both
 * Children and HasChildren so bound views refresh. RemoveSelf detaches a node through its parent
 * when that parent is a NodeBase, and SortPropertyChanged is raised only when a derived class
 * calls OnSortPropertyChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using System.Windows.Media;

namespace Welletec.Pilot.XpsMerger.ViewModels
{
    public class NodeBase : PropertyChangedBase, INodeViewModel, INotifySortPropertyChanged
    {
        private string _title;
        private bool _isHighlighted;
        private bool _isCut;
        private bool _isChecked;
        private bool _showChildren;
        private bool _canIncludeChildObjects;
        /// <summary>
        /// Nodes start visible, while every other flag starts false.
        /// </summary>
        private bool _isVisible = true;
        private ITreeNodesCollection<INodeViewModel> _children;
        private ImageSource _icon;

        private readonly FastSmartWeakEventThreadSafe<EventHandler> _sortPropertyChangedEvent =
            new FastSmartWeakEventThreadSafe<EventHandler>();

        public NodeBase(Guid id)
        {
            _children = new TreeNodesCollection<INodeViewModel>(this);
            ObjectId = id;
        }

        public event EventHandler SortPropertyChanged
        {
            add { _sortPropertyChangedEvent.Add(value); }
            remove { _sortPropertyChangedEvent.Remove(value); }
        }

        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                NotifyOfPropertyChange(nameof(Icon));
            }
        }

        public ITreeNode Parent { get; set; }

        public bool HasChildren
        {
            // If Children is set to null, this reports no children instead of throwing.
            get { return Children != null && Children.Any(); }
        }

        public bool ShowExpander => true;

        public bool CanIncludeChildObjects
        {
            get { return _canIncludeChildObjects; }
            set
            {
                _canIncludeChildObjects = value;
                NotifyOfPropertyChange(nameof(CanIncludeChildObjects));
            }
        }

        /// <summary>
        /// The explicit ITreeNode member returns the same collection as the typed Children
        /// property.
        /// </summary>
        ITreeNodesCollection<ITreeNode> ITreeNode.Children => Children;

        public ITreeNodesCollection<INodeViewModel> Children
        {
            get { return _children; }
            set
            {
                _children = value;
                NotifyOfPropertyChange(nameof(Children));
            }
        }

        public bool ShowChildren
        {
            get { return _showChildren; }
            set
            {
                // Unlike the other setters, this one skips the notification when the value is
                // unchanged.
                if (_showChildren == value)
                    return;
                _showChildren = value;
                NotifyOfPropertyChange(nameof(ShowChildren));
            }
        }

        /// <summary>
        /// Any node whose Parent is null counts as a root, including one that RemoveChild has taken
        /// out of a collection and that has since had its Parent cleared.
        /// </summary>
        public bool IsRoot { get { return Parent == null; } }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }

        public bool IsCut
        {
            get { return _isCut; }
            set
            {
                _isCut = value;
                NotifyOfPropertyChange(nameof(IsCut));
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;
                NotifyOfPropertyChange(nameof(IsHighlighted));
            }
        }

        /// <summary>
        /// Nodes never report loading and can never be checked, whatever IsChecked holds.
        /// </summary>
        public bool IsLoading
        {
            get { return false; }
        }

        public bool IsAllChildrenSelected { get; set; }

        public bool CanBeChecked
        {
            get { return false; }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                // A null or empty title keeps the current one, but the notification is still
                // raised.
                if (!string.IsNullOrEmpty(value))
                    _title = value;
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        public string Version
        {
            get { return string.Empty; }
        }

        public Guid ObjectId { get; private set; }

        public void AddChild(NodeBase child)
        {
            // Parent is assigned before the add, so the child already reports IsRoot false when
            // the collection raises its change. The collection must implement non-generic IList,
            // or the cast throws InvalidCastException.
            child.Parent = this;
            ((IList)Children).Add(child);
            NotifyOfPropertyChange(nameof(Children));
            NotifyOfPropertyChange(nameof(HasChildren));
        }

        /// <summary>
        /// Only the collection and the notifications change here; child.Parent keeps its value.
        /// </summary>
        public void RemoveChild(NodeBase child)
        {
            ((IList)Children).Remove(child);
            NotifyOfPropertyChange(nameof(Children));
            NotifyOfPropertyChange(nameof(HasChildren));
        }

        public void RemoveSelf()
        {
            // A root, or a node whose parent is not a NodeBase, stays where it is.
            if (Parent is NodeBase node)
                node.RemoveChild(this);
        }

        public void NotifyChildren()
        {
            NotifyOfPropertyChange(nameof(Children));
            NotifyOfPropertyChange(nameof(HasChildren));
        }

        /// <summary>
        /// By default a node is a copy only of itself, and derived classes can widen this test.
        /// </summary>
        public virtual bool IsCopy(ITreeNode node)
        {
            return node.Equals(this);
        }

        /// <summary>
        /// Derived classes call this when a value used for sorting changes.
        /// </summary>
        protected virtual void OnSortPropertyChanged()
        {
            _sortPropertyChangedEvent.Raise(this, EventArgs.Empty);
        }
    }
}
