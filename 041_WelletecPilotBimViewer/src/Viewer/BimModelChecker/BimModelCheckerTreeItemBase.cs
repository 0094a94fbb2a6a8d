using System;
using System.Linq;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    /// <summary>
    /// Node of a model checker journal's tree (a folder of analytic schemas or a schema). A new node
    /// (IsNew) exists only in memory until Save creates it through the journals modifier; Cancel
    /// brings the node back to what was last loaded or saved.
    /// </summary>
    public abstract class BimModelCheckerTreeItemBase : PropertyChangedBase, IBimModelCheckerTreeItem
    {
        private readonly TreeNodesCollection<BimModelCheckerTreeItemBase> _children;
        private string _name;
        private bool _isRoot;
        private bool _showChildren;
        private bool _isChecked;
        private bool _isHighlighted;
        private bool _isVisible = true;

        protected BimModelCheckerTreeItemBase(Guid id, Guid parentId, string name, bool isNew)
        {
            Id = id;
            ParentId = parentId;
            _name = name;
            IsNew = isNew;
            _children = new TreeNodesCollection<BimModelCheckerTreeItemBase>(this);
        }

        public Guid Id { get; }

        public Guid ParentId { get; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOfPropertyChange(nameof(Name));
            }
        }

        /// <summary>
        /// Not yet stored: Save creates it, and a delete needs no modifier call.
        /// </summary>
        public bool IsNew { get; protected set; }

        public bool IsRoot
        {
            get => _isRoot;
            set
            {
                _isRoot = value;
                NotifyOfPropertyChange(nameof(IsRoot));
            }
        }

        public ITreeNode Parent { get; set; }

        public ITreeNodesCollection<ITreeNode> Children => _children;

        public bool HasChildren => _children.Count > 0;

        public bool ShowExpander => HasChildren;

        public bool ShowChildren
        {
            get => _showChildren;
            set
            {
                _showChildren = value;
                NotifyOfPropertyChange(nameof(ShowChildren));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public bool CanBeChecked => false;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }

        public bool IsLoading => false;

        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                _isHighlighted = value;
                NotifyOfPropertyChange(nameof(IsHighlighted));
            }
        }

        /// <summary>
        /// Puts the item under this node; the collection makes this node its parent.
        /// </summary>
        public void AddItem(BimModelCheckerTreeItemBase item)
        {
            _children.Add(item);
            ShowChildren = true;
            NotifyOfPropertyChange(nameof(HasChildren));
            NotifyOfPropertyChange(nameof(ShowExpander));
        }

        /// <summary>
        /// Takes the item out of its parent's children.
        /// </summary>
        public void DeleteFromParent()
        {
            if (Parent is BimModelCheckerTreeItemBase parent)
            {
                parent._children.Remove(this);
                parent.NotifyOfPropertyChange(nameof(HasChildren));
                parent.NotifyOfPropertyChange(nameof(ShowExpander));
            }
        }

        /// <summary>
        /// Queues the node's creation or changes, then its children's, in the modifier.
        /// </summary>
        public void Save(IBimJournalsModifier modifier)
        {
            SaveItem(modifier);
            IsNew = false;
            foreach (var child in _children)
                child.Save(modifier);
        }

        /// <summary>
        /// Drops the children that were never saved and brings the others back to their last state.
        /// </summary>
        public void Cancel()
        {
            CancelItem();
            foreach (var child in _children.ToArray())
            {
                if (child.IsNew)
                    child.DeleteFromParent();
                else
                    child.Cancel();
            }
        }

        protected abstract void SaveItem(IBimJournalsModifier modifier);

        protected abstract void CancelItem();

        public virtual void Dispose()
        {
            foreach (var child in _children)
                child.Dispose();
        }
    }
}
