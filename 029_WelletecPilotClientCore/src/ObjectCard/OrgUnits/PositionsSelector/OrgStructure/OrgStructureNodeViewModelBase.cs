/*
 * Base view model for one node in an organisation-structure tree: it wraps an INOrganisationUnit
 * and exposes its title, icon, and its check, highlight, cut and visibility state for binding,
 * raising change notifications through PropertyChangedBase. Child nodes are built only when
 * Initialize runs. BuildChildren takes the unit's child ids, resolves them through the subclass's
 * LoadOrgUnits, drops groups when they are not allowed, wraps them through CreateChildNodes and
 * copies them into a sorted collection. Deletion is inherited from ancestors, and changes to the
 * child list or to a child's visibility are reported back up as HasChildren notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Welletec.Pilot.Theme;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure
{
    public enum NodeTag
    {
        None,
        Selected
    }

    public abstract class OrgStructureNodeViewModelBase: PropertyChangedBase, IOrgStructureNodeViewModel
    {
        /// <summary>
        /// Backing store for the SortPropertyChanged event; handlers are added and removed through
        /// it, and NotifyOfSortPropertyChanged raises it.
        /// </summary>
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _sortPropertyChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();

        protected INOrganisationUnit _organisationUnit;

        protected readonly IOrgUnitNodeSelectionManager _nodeSelectionManager;
        /// <summary>
        /// Orders the sorted child collection; the constructor rejects null.
        /// </summary>
        private readonly IComparer<INodeViewModel> _comparer;
        private bool _showChildren;
        private bool _isChecked; 
        private bool _isCut;
        private bool _isHighlighted;
        /// <summary>
        /// Starts enabled; while false, IsChecked ignores every assignment.
        /// </summary>
        private bool _isCheckBoxEnabled = true;

        protected bool _isVisible = true;

        protected bool _isCheckable;

        private bool _isAllChildrenChecked;

        /// <summary>
        /// Stays null until InitChildren runs. Until then Children returns null, HasChildren is
        /// false, AddChildNode throws, and ResortChildren has nothing to work on.
        /// </summary>
        private SortedTreeNodesCollection<INodeViewModel> _children;
        /// <summary>
        /// When false, BuildChildren drops child units of kind Group before they reach
        /// CreateChildNodes.
        /// </summary>
        protected bool _allowGroups = true;

        protected OrgStructureNodeViewModelBase(INOrganisationUnit organisationUnit, 
            OrgStructureNodeViewModelBase parent,
            IOrgUnitNodeSelectionManager nodeSelectionManager,
            IComparer<INodeViewModel> comparer,
            bool allowGroups)
        {
            // The unit, selection manager and comparer are required; parent may be null, which
            // makes this node a root.
            _organisationUnit = organisationUnit ?? throw new ArgumentNullException("organisationUnit");
            _nodeSelectionManager = nodeSelectionManager ?? throw new ArgumentNullException("nodeSelectionManager");
            _comparer = comparer ?? throw new ArgumentNullException("comparer");

            Parent = parent;
            _allowGroups = allowGroups;
        }

        /// <summary>
        /// The constructor does not build children, so this must be called before Children,
        /// AddChildNode or ResortChildren are used.
        /// </summary>
        protected virtual void Initialize()
        {
            BuildChildren();
        }

        public INOrganisationUnit OrganisationUnit
        {
            get { return _organisationUnit; }
            protected set { _organisationUnit = value; }
        }

        public virtual string Title
        {
            get { return _organisationUnit.Title; }
            // Read-only through this type: the setter throws NotSupportedException, although
            // subclasses may override both accessors.
            set { throw new NotSupportedException(); }
        }

        public virtual System.Windows.Media.ImageSource Icon
        {
            get
            {
                // A position gets the boss icon when IsBoss is set. Any kind other than Position,
                // Department or Group throws ArgumentException.
                switch (_organisationUnit.Kind)
                {
                    case OrgUnitKind.Position:
                        return _organisationUnit.IsBoss ? Icons.Instance.BossIcon : Icons.Instance.PositionIcon;
                    case OrgUnitKind.Department:
                        return Icons.Instance.DepartmentIcon;
                    case OrgUnitKind.Group:
                        return Icons.Instance.UsersGroupIcon;
                    default:
                        throw new ArgumentException("OrgUnitKind");
                }
            }
        }

        public string Version
        {
            get { return string.Empty; }
        }

        public virtual int Id
        {
            get { return _organisationUnit.Id; }
        }

        public int NavigationId
        {
            get { return Id; }
        }

        public virtual bool IsNavigationTarget
        {
            get { return true; }
        }

        public string NotificationMessage
        {
            get { return null; }
        }

        public object DropTarget
        {
            get { return null; }
        }

        public ITreeNodesCollection<ITreeNode> Children
        {
            get { return _children; }
        }

        public bool CanIncludeChildObjects
        {
            get { return false; }
        }

        public bool HasChildren
        {
            // Only visible children count, so a node whose children are all deleted, canceled or
            // hidden shows no children. A null Children gives false.
            get => Children?.Any(x => x.IsVisible) ?? false;
        }
 
        public virtual bool ShowExpander
        {
            get { return true; }
        }

        public virtual bool IsEditable
        {
            // IsDeleted also covers deleted ancestors, so a node under a deleted department is not
            // editable either.
            get { return !IsDeleted; }
        }

        ITreeNode ITreeNode.Parent
        {
            get { return Parent; }
            // The cast means a parent of any other ITreeNode type throws InvalidCastException;
            // null is accepted and makes the node a root.
            set { Parent = (OrgStructureNodeViewModelBase)value; }
        }

        public OrgStructureNodeViewModelBase Parent { get; set; }

        public bool IsRoot
        {
            get { return Parent == null; }
        }

        public bool ShowChildren
        {
            get { return _showChildren; }
            set
            {
                if (_showChildren == value)
                {
                    return;
                }

                _showChildren = value;
                NotifyOfPropertyChange(() => ShowChildren);
            }
        }

        public bool IsLoading
        {
            get { return false; }
        }

        public virtual bool CanBeChecked
        {
            get
            {
                // && binds tighter than ||, so this reads (Position and positions checkable) or
                // (Department and departments checkable). Every other kind returns false.
                return _organisationUnit.Kind == OrgUnitKind.Position && _nodeSelectionManager.Config.IsPositionCheckable 
                       || _organisationUnit.Kind == OrgUnitKind.Department && _nodeSelectionManager.Config.IsDepartmentCheckable;
            }
        }

        public bool IsAllChildrenSelected
        {
            get
            {
                return _isAllChildrenChecked;
            }
            set
            {
                // No equality guard here, so every assignment raises a notification, even when the
                // value is unchanged.
                _isAllChildrenChecked = value;
                NotifyOfPropertyChange(() => IsAllChildrenSelected);
            }
        }

        public bool IsCheckBoxEnabled
        {
            get
            {
                return _isCheckBoxEnabled;
            }
            set
            {
                _isCheckBoxEnabled = value;
                NotifyOfPropertyChange(() => IsCheckBoxEnabled);
            }
        }
        
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // While the checkbox is disabled the assignment is dropped without raising a
                // notification or calling IsCheckedChanged.
                if (!_isCheckBoxEnabled)
                {
                    return;
                }
                
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
                // The hook runs after the notification and only on a real change, so overrides see
                // the new value.
                IsCheckedChanged();
            }
        }

        protected virtual void IsCheckedChanged()
        { }

        public bool IsCut
        {
            get
            {
                return _isCut;
            }
            set
            {
                _isCut = value;
                NotifyOfPropertyChange(() => IsCut);
            }
        }

        public bool IsHighlighted
        {
            get
            {
                return _isHighlighted;
            }
            set
            {
                if (_isHighlighted == value)
                {
                    return;
                }

                _isHighlighted = value;
                NotifyOfPropertyChange(() => IsHighlighted);
            }
        }

        public bool IsVisible
        {
            // The getter adds deletion and cancellation to the stored flag, but the setter
            // compares only the stored flag. A deleted node therefore stays hidden whatever is
            // set.
            get { return GetIsVisible(); }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }
    
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
                // The parent's HasChildren counts visible children, so it has to be re-raised
                // whenever this node's visibility changes.
                Parent?.InvalidateHasChildren();
            }
        }

        protected virtual bool GetIsVisible()
        {
            return !IsDeleted && !IsCanceled && _isVisible;
        }

        public virtual OrgUnitKind Kind
        {
            get { return _organisationUnit.Kind; }
        }

        public virtual void AddChildNode(OrgStructureNodeViewModelBase node)
        {
            // Children exist only after InitChildren; adding earlier throws NotSupportedException.
            if (_children == null)
            {
                throw new NotSupportedException();
            }

            _children.Add(node);
            InvalidateHasChildren();
        }

        public override string ToString()
        {
            return Title;
        }

        private void BuildChildren()
        {
            // The built nodes are first wrapped in a collection whose parent is this node;
            // InitChildren then copies them into the sorted collection.
            var children = new TreeNodesCollection<INodeViewModel>(this, BuildChildren(_organisationUnit.Children));
            InitChildren(children);
        }

        private IEnumerable<INodeViewModel> BuildChildren(IEnumerable<int> children)
        {
            // A unit with no child id list yields an empty child list instead of failing.
            if (children == null)
            {
                children = new List<int>();
            }

            // For example, with _allowGroups false and loaded kinds Department, Group and
            // Position, only the Department and the Position reach CreateChildNodes. The filter is
            // lazy and runs when the result is enumerated.
            var orgUnits = LoadOrgUnits(children)
                .Where(x => _allowGroups || x.Kind != OrgUnitKind.Group);

            return CreateChildNodes(orgUnits);
        }

        protected void InitChildren(ITreeNodesCollection<ITreeNode> source)
        {
            // Each call replaces the previous child collection. The parent is taken from the
            // source, and the cast throws if that parent is not an INodeViewModel.
            _children = new SortedTreeNodesCollection<INodeViewModel>((INodeViewModel)source.Parent, _comparer);
            // This is subscribed before the copy loop, so each Add below, and any later add or
            // removal, re-raises HasChildren.
            _children.CollectionChanged += (o, e) => InvalidateHasChildren();
            foreach (var node in source)
            {
                // Each node must be an INodeViewModel, or the cast throws InvalidCastException.
                _children.Add((INodeViewModel)node);
            }

            NotifyOfPropertyChange(() => Children);
        }

        /// <summary>
        /// Receives a non-null id sequence from BuildChildren; subclasses turn the ids into units.
        /// </summary>
        protected abstract IEnumerable<INOrganisationUnit> LoadOrgUnits(IEnumerable<int> orgUnitsIds);

        /// <summary>
        /// Subclasses decide which units become child nodes and which node type wraps each one.
        /// </summary>
        protected abstract IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(IEnumerable<INOrganisationUnit> orgUnits);

        protected void InvalidateHasChildren()
        {
            NotifyOfPropertyChange(() => HasChildren);
        }

        public bool IsDeleted
        {
            // Recursive up the Parent chain. For example, if a department is deleted, a position
            // two levels below it also reports IsDeleted, so it is hidden and not editable.
            get { return _organisationUnit.IsDeleted || (Parent != null && Parent.IsDeleted); }
        }

        public bool IsCanceled => _organisationUnit.IsCanceled;

        /// <summary>
        /// Lets subclasses signal that a value used for ordering has changed; it raises
        /// SortPropertyChanged with this node as sender.
        /// </summary>
        protected void NotifyOfSortPropertyChanged()
        {
            _sortPropertyChangedEvent.Raise(this, EventArgs.Empty);
        }

        public void ResortChildren()
        {
            // Re-sorts the existing children with the comparer; requires Initialize to have built
            // them.
            _children.Resort();
        }

        public event EventHandler SortPropertyChanged
        {
            add { _sortPropertyChangedEvent.Add(value); }
            remove { _sortPropertyChangedEvent.Remove(value); }
        }

        public override int GetHashCode()
        {
            // Hashing and equality both use Id only, so two instances wrapping the same unit id
            // are equal and hash alike.
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var organisationUnitNode = obj as OrgStructureNodeViewModelBase;
            // Any node derived from this base with the same Id is equal. Subclasses that override
            // Id are compared by their overridden value.
            return organisationUnitNode != null && organisationUnitNode.Id == Id;
        }

        public virtual bool IsCopy(ITreeNode node)
        {
            // A node is a copy of this one when node.Equals(this) holds, which for nodes of this
            // base means an equal Id.
            return node.Equals(this);
        }
    }
}
