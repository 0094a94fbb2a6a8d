using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.Agreement;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.ElementBook;
using Welletec.Pilot.ClientCore.ObjectCard.UserState;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Client.Controls.AnnotationsIndicator;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Signature;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Node of one storage object in the trees and lists: its values for the columns, its children
    /// (the object's children that pass the view's type filter, loaded on first open and kept in
    /// the node's sort order), its versions, user states and element book links. It follows the
    /// object's changes and the sort chosen for it.
    /// </summary>
    public class ObjectNodeViewModel : NodeViewModel, IVersionableObjectNodeViewModel, IChildrenLoaderListener, IObjectsListener, IDispatchingListener, ProjectionsRepository.INodeSortingListener
    {
        protected IObject _storageItem;
        protected readonly IProjectionsRepository _repository;
        protected readonly SortedTreeNodesCollection<NodeViewModel> _children;
        protected readonly NodeViewModelChildrenLoader _childrenLoader;
        /// <summary>
        /// Children the object filter hides; they come back when the filter changes.
        /// </summary>
        protected readonly IList<IObject> _filteredChildren = new List<IObject>();

        private readonly NodeViewModel _realNode;
        private readonly ProjectionsRepository.INodeSortingService _sortingService;
        private ObjectVersionsViewModel _objectVersionsViewModel;
        private ObservableCollection<UserStateItem> _userStates;
        private ObservableCollection<ElementBookLinkItem> _elementBookLinks;
        private NodeSortStateS _sortState;
        private IObjectTitleProvider _deleteSourceProvider;
        private AccessLevel? _accessLevel;
        private string _title;
        private ImageSource _icon;
        private bool _isSubscribed;

        /// <summary>
        /// realNode is the node the tree shows for this object when it is not this one (a shortcut
        /// that shows its target through this node): the children take it as their parent.
        /// </summary>
        public ObjectNodeViewModel(IObject storageItem,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            NodeViewModel realNode = null)
            : base(viewModelContext, nodeFactory, behaviorFactory, viewProperties)
        {
            _storageItem = storageItem ?? throw new ArgumentNullException(nameof(storageItem));
            _realNode = realNode;
            _repository = _contextWrapper.GetRepository();
            _sortingService = _contextWrapper.SortingService;

            var nodeSortState = _sortingService.GetNodeSortState(_storageItem.Id);
            _sortState = nodeSortState ?? new NodeSortStateS(_storageItem.Id, nameof(Title), ListSortDirection.Ascending);
            _children = new SortedTreeNodesCollection<NodeViewModel>(realNode ?? this, new NodeViewModelComparer(_sortState, true));

            var connectionListener = _contextWrapper.GetConnectionListener(_dialogService.UiThreadDispatcher);
            _childrenLoader = new NodeViewModelChildrenLoader(_repository, _dialogService.UiThreadDispatcher, this, connectionListener);

            Subscribe();
        }

        /// <summary>
        /// A fresh node for the same object and view, with its own subscriptions and children.
        /// </summary>
        public ObjectNodeViewModel(ObjectNodeViewModel node, NodeViewModel realNode = null)
            : this(node._storageItem, node._viewModelContext, node._nodeFactory, node._behaviorFactory, node._viewProperties, realNode)
        {
            _navigationProvider = node._navigationProvider;
        }

        #region IObjectNodeViewModel

        public IObject StorageItem => _storageItem;

        public Guid Id => _storageItem.Id;

        public Guid RealId => _storageItem.Id;

        public override Guid NavigationId => _storageItem.Id;

        public INType Type => _storageItem.Type;

        /// <summary>
        /// Computed once and kept until the object changes.
        /// </summary>
        public AccessLevel AccessLevel => _accessLevel ?? (_accessLevel = _storageItem.CalcAccess(_repository)).Value;

        public IReadOnlyList<INFile> Files => _storageItem.ActualFileSnapshot.Files;

        public DateTime Created => _storageItem.Created;

        public string Author => _storageItem.Creator.ActualName();

        public DateTime ModifiedDate => _storageItem.ModifiedDate;

        public string ModifiedBy => _storageItem.ModifiedBy.ActualName();

        public bool IsDeleted => this.GetIsDeleted();

        public DateTime? DeleteDate => this.GetDeleteDate();

        public string DeleteUserName => this.GetDeleteUserName(_repository);

        public IObjectTitleProvider DeleteSource => _deleteSourceProvider ?? (_deleteSourceProvider = this.GetDeleteSource(_repository, _dialogService.UiThreadDispatcher));

        public bool IsReadOnly => this.GetIsReadOnly();

        public bool IsSecret => this.GetIsSecret();

        public SynchronizationState SynchronizationState => this.GetSynchronizationState();

        public ObjectState State => _storageItem.StateInfo.State;

        public bool CanCreate => AccessLevel.HasFlag(AccessLevel.Create);

        public string CreatorDisplayName => ListViewVersionCreatedItemConverter.Convert(_storageItem, _repository);

        #endregion

        #region NodeViewModel

        public override string Title => _title ?? (_title = _storageItem.Title);

        /// <summary>
        /// The type's icon; a derived node may set another one.
        /// </summary>
        public override ImageSource Icon
        {
            get => _icon ?? (_icon = TypeIconConverter.Convert(_storageItem.Type, _repository.GetMetadataVersion()));
            set
            {
                _icon = value;
                NotifyOfPropertyChange(nameof(Icon));
            }
        }

        /// <summary>
        /// Whether the object's type lets objects be created in it.
        /// </summary>
        public override bool CanIncludeChildObjects => _storageItem.Type.Children.Any();

        /// <summary>
        /// Read from the stored object, so it holds before any child node is loaded.
        /// </summary>
        public override bool HasChildren => _storageItem.Children.Filter(_viewProperties.TypeFilter).Any();

        public override ITreeNodesCollection<NodeViewModel> Children => _children;

        public override bool IsSubscribed => _storageItem.Subscribers.Contains(_repository.CurrentPerson().Id);

        protected override bool GetIsVisible()
        {
            return base.GetIsVisible() && this.CalcIsVisible();
        }

        public override void ReloadChildren()
        {
            this.ReloadChildren(_storageItem, _viewProperties.TypeFilter, _viewProperties.ObjectFilter, _children, _filteredChildren, _childrenLoader);
            if (!IsLoading)
            {
                NotifyOfPropertyChange(nameof(HasChildren));
            }
        }

        protected override void ClearCachedProperties()
        {
            base.ClearCachedProperties();
            _accessLevel = null;
            _title = null;
            _icon = null;
            _deleteSourceProvider = null;
        }

        #endregion

        #region List columns

        /// <summary>
        /// Number of the children the view shows, empty when there are none.
        /// </summary>
        public virtual string DisplayChildrenCount
        {
            get
            {
                int childrenCount = _storageItem.Children.Filter(_viewProperties.TypeFilter).Count();
                if (childrenCount == 0)
                    return string.Empty;
                return childrenCount.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Shown for the objects the list can open as folders.
        /// </summary>
        public ImageSource FallIntoListViewIcon => CanIncludeChildObjects || HasChildren ? Icons.Instance.FallIntoListViewIcon : null;

        public ObservableCollection<UserStateItem> UserStates
        {
            get
            {
                if (_userStates == null)
                {
                    _userStates = new ObservableCollection<UserStateItem>(
                        UtilsUserStateItem.CreateUserStateItems(_storageItem.UserObjectStates, null, _repository.GetMetadataVersion(), true));
                }
                return _userStates;
            }
        }

        public ObservableCollection<ElementBookLinkItem> ElementBookLinks
        {
            get
            {
                if (_elementBookLinks == null)
                {
                    // Filled asynchronously; the node hears of the link targets' changes.
                    _elementBookLinks = new ObservableCollection<ElementBookLinkItem>();
                    new ElementBookUtils(_repository, _viewModelContext.ConnectionListener, _dialogService.UiThreadDispatcher)
                        .CreateElementBookLinks(_storageItem, null, this, _elementBookLinks, true);
                }
                return _elementBookLinks;
            }
        }

        public AgreementProgress AgreementProgress => SignatureProgressCalculator.CalculateProcess(_storageItem, _repository.CurrentPerson().Positions);

        public SigningProgressKind SigningProgressKind => SignatureProgressCalculator.GetProgressKind(_storageItem, _repository.CurrentPerson().Positions);

        /// <summary>
        /// Remarks are child objects of the "doc_remarksFolder" type.
        /// </summary>
        public AnnotationIndicatorState AnnotationIndicatorState
        {
            get
            {
                var remarksFolder = _repository.GetType("doc_remarksFolder");
                if (remarksFolder == null || !_storageItem.Children.Any(x => x.TypeId == remarksFolder.Id))
                    return AnnotationIndicatorState.None;
                return AnnotationIndicatorState.HasAnnotations;
            }
        }

        #endregion

        #region Versions

        public ObjectVersionsViewModel ObjectVersionsViewModel
        {
            get
            {
                if (_objectVersionsViewModel == null)
                {
                    _objectVersionsViewModel = new ObjectVersionsViewModel(_storageItem, _viewModelContext, _viewProperties.ObjectFilter);
                    _objectVersionsViewModel.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(ObjectVersionsViewModel.IsVisible))
                            NotifyOfPropertyChange(nameof(IsVersionsExpanded));
                    };
                    _objectVersionsViewModel.SelectedSnapshotChanged += (s, e) =>
                    {
                        NotifyOfPropertyChange(nameof(IsActualSelected));
                        NotifyOfPropertyChange(nameof(CurrentFiles));
                    };
                }
                return _objectVersionsViewModel;
            }
        }

        public IEnumerable<INFile> CurrentFiles => ObjectVersionsViewModel.CurrentFiles;

        public DateTime? PreviousFileSnapshotDate => ObjectVersionsViewModel.PreviousFileSnapshotDate;

        public IEnumerable<FileSnapshotViewModel> FileSnapshots => ObjectVersionsViewModel.FileSnapshots;

        public IObject CurrentVersionedObject => ObjectVersionsViewModel.CurrentVersionedObject;

        public bool IsActualSelected => ObjectVersionsViewModel.IsActualSelected;

        public bool IsVersionsExpanded
        {
            get => ObjectVersionsViewModel.IsVisible;
            set => ObjectVersionsViewModel.IsVisible = value;
        }

        public void RestoreActualVersion()
        {
            ObjectVersionsViewModel.RestoreActualVersion();
        }

        #endregion

        #region Object filter

        public bool MatchesObjectFilter => _viewProperties.ObjectFilter == null || _viewProperties.ObjectFilter.ObjectMatches(_storageItem);

        /// <summary>
        /// Sets the view's filter criteria and shows the children again through them: those now
        /// hidden leave, those now accepted are loaded back.
        /// </summary>
        public void SetFilterCriteria(IEnumerable<IObjectFilterCriterion> criteria)
        {
            if (_viewProperties.ObjectFilter == null)
            {
                return;
            }
            _viewProperties.ObjectFilter.SetCriteria(criteria);
            _filteredChildren.Clear();
            ReloadChildren();
            foreach (var child in _children.OfType<ObjectNodeViewModel>())
            {
                child.ObjectVersionsViewModel.FilterSnapshots();
            }
        }

        #endregion

        #region Sorting

        public NodeSortStateS SortState => _sortState;

        /// <summary>
        /// The sort is kept per object by the sorting service, which then tells every node of the
        /// object through Sort.
        /// </summary>
        public void SetSorting(ListSortDirection direction, string propertyName)
        {
            _sortingService.SetNodeSortState(_storageItem.Id, direction, propertyName);
        }

        public void Sort(NodeSortStateS state)
        {
            if (state == null)
            {
                return;
            }
            _sortState = state;
            _children.SetSortComparer(new NodeViewModelComparer(_sortState, true));
            NotifyOfPropertyChange(nameof(SortState));
        }

        #endregion

        #region IChildrenLoaderListener

        /// <summary>
        /// Objects the object filter rejects are kept aside; the others become child nodes unless
        /// a node of theirs is already there.
        /// </summary>
        public virtual void ChildrenLoaded(IEnumerable<IObject> childObjects, bool allLoaded)
        {
            var toAdd = new List<IObject>();
            foreach (var child in childObjects)
            {
                if (!child.IsChildCanBeAdded(_children))
                {
                    continue;
                }
                if (_viewProperties.ObjectFilter != null && !_viewProperties.ObjectFilter.ObjectMatches(child))
                {
                    if (_filteredChildren.All(x => x.Id != child.Id))
                    {
                        _filteredChildren.Add(child);
                    }
                    continue;
                }
                toAdd.Add(child);
            }

            var added = AddChildren(toAdd);
            IsLoading = !allLoaded;
            NotifyOfPropertyChange(nameof(HasChildren));
            NotifyOfPropertyChange(nameof(DisplayChildrenCount));
            OnChildrenLoaded(added);
        }

        public void CancelLoadChildren(IEnumerable<Guid> ids)
        {
            _behavior.OnCancelLoadChildren();
            IsLoading = false;
        }

        /// <summary>
        /// Nodes that would not be shown (no access to see them) are not added.
        /// </summary>
        protected virtual IList<NodeViewModel> AddChildren(IEnumerable<IObject> childObjects)
        {
            var added = new List<NodeViewModel>();
            foreach (var child in childObjects)
            {
                var node = CreateNode(child);
                if (node.IsVisible)
                {
                    _children.Add(node);
                    added.Add(node);
                }
            }
            return added;
        }

        #endregion

        #region IObjectsListener

        public IContextThreadDispatcher Dispatcher => _dialogService.UiThreadDispatcher;

        /// <summary>
        /// A change of the object takes its new state: the values are read again, and the children
        /// follow while they are shown. A change of a link target refreshes the links.
        /// </summary>
        public virtual void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            var idList = ids.ToList();
            if (idList.Contains(_storageItem.Id))
            {
                var updated = _repository.GetCachedObject(_storageItem.Id);
                if (updated != null)
                {
                    _storageItem = updated;
                }
                _objectVersionsViewModel?.Update(_storageItem);
                _userStates = null;
                _elementBookLinks = null;
                InvalidateProperties();
                if (ShowChildren)
                {
                    ReloadChildren();
                }
            }
            else if (_elementBookLinks != null && _elementBookLinks.Any(l => idList.Contains(l.TargetId)))
            {
                _elementBookLinks = null;
                NotifyOfPropertyChange(nameof(ElementBookLinks));
            }
        }

        /// <summary>
        /// The node stops hearing of its object and of its sort; a filtered-out node is dropped this
        /// way.
        /// </summary>
        public void Unsubscribe()
        {
            if (!_isSubscribed)
            {
                return;
            }
            _isSubscribed = false;
            _repository.Unsubscribe(new[] { _storageItem.Id }, this);
            _sortingService.Unsubscribe(_storageItem.Id, this);
        }

        private void Subscribe()
        {
            _isSubscribed = true;
            _repository.Subscribe(new[] { _storageItem.Id }, this);
            _sortingService.Subscribe(_storageItem.Id, this);
        }

        #endregion

        public override string ToString()
        {
            return Title;
        }
    }
}
