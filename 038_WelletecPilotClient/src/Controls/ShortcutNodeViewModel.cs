/*
 * Presents a shortcut object as a node that looks and behaves like the object it points to. The
 * constructor reads the target id from the shortcut's attributes, loads that object from the
 * repository and wraps it in an ObjectNodeViewModel. Display, children, versions, sorting and
 * progress members forward to that inner node. Identity, navigation, the storage item and access
 * level come from the shortcut itself. Inner property-change and sort events are re-raised on the
 * shortcut, and repository notifications about the shortcut refresh all properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.Agreement;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.ElementBook;
using Welletec.Pilot.ClientCore.ObjectCard.UserState;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Client.Controls.AnnotationsIndicator;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Signature;

namespace Welletec.Pilot.Client.Controls
{
    public class ShortcutNodeViewModel : NodeViewModel, INodeSortingListener, IObjectsListener, IDispatchingListener, IVersionableObjectNodeViewModel
    {
        /// <summary>
        /// The shortcut object itself. The constructor rejects null, so it is never null.
        /// </summary>
        private readonly IObject _storageShortcutItem;
        /// <summary>
        /// Node for the target object, assigned once in the constructor.
        /// </summary>
        protected ObjectNodeViewModel _realNodeViewModel;
        /// <summary>
        /// Cache for DeleteSource, filled on its first read.
        /// </summary>
        private IObjectTitleProvider _deleteSourceProvider;
        
        /// <summary>
        /// Copy constructor. It runs the full constructor over the same shortcut and context
        /// objects, so it subscribes again and builds its own inner node rather than sharing the
        /// original's.
        /// </summary>
        public ShortcutNodeViewModel(ShortcutNodeViewModel node) : this(node._storageShortcutItem, node._viewModelContext,node._nodeFactory, node._behaviorFactory, node._viewProperties)
        {
            
        }

        public ShortcutNodeViewModel(IObject storageShortcutItem, IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties) : base(viewModelContext, nodeFactory, behaviorFactory, viewProperties)
        {
            _storageShortcutItem = storageShortcutItem ?? throw new ArgumentNullException(nameof(storageShortcutItem));
            var repo = _contextWrapper.GetRepository();
            // Only the shortcut's own id is subscribed, with this node as the listener.
            repo.Subscribe(new[] { storageShortcutItem.Id }, this);
            // Throws before the inner node is built if the shortcut carries no target link.
            var realObjId = GetTargetId(storageShortcutItem);
            var realObject = repo.GetObject(realObjId);
            _realNodeViewModel = new ObjectNodeViewModel(realObject, viewModelContext, nodeFactory, behaviorFactory, viewProperties, this);
            _realNodeViewModel.PropertyChanged += (o, e) =>
            {
                // Every inner property change is re-raised under the same name so bindings on the
                // shortcut refresh. ShowChildren is the exception: the shortcut owns it and pushes
                // it down in OnShowChildrenChanged.
                if (e.PropertyName != "ShowChildren")
                    NotifyOfPropertyChange(e.PropertyName);
            };
            // Sort-property changes of the inner node are relayed through this node's own event.
            _realNodeViewModel.SortPropertyChanged += RaiseSortPropertyChanged;
        }
        /// <summary>
        /// Fetches the dialog service's UI-thread dispatcher on each read.
        /// </summary>
        public IContextThreadDispatcher Dispatcher { get { return _viewModelContext.DialogService.UiThreadDispatcher; } }
        /// <summary>
        /// Reads the target id from the shortcut's link attribute and parses its text as a Guid. A
        /// missing attribute raises InvalidOperationException, and text that is not a Guid makes
        /// Guid.Parse throw FormatException.
        /// </summary>
        public static Guid GetTargetId(IObject shortcut)
        {
            DValue value;
            if (!shortcut.Attributes.TryGetValue("Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885", out value))
                throw new InvalidOperationException("Shortcut does not contain the link to the real object");

            return Guid.Parse(value.Value.ToString());
        }

        #region Implement INodeViewModel

        /// <summary>
        /// Id and NavigationId are the shortcut's id, while RealId is the target's. The node is
        /// therefore identified and navigated to as the shortcut.
        /// </summary>
        public Guid Id
        {
            get
            {
                return _storageShortcutItem.Id;
            }
        }

        public Guid RealId
        {
            get
            {
                return _realNodeViewModel.Id;
            }
        }

        public override Guid NavigationId
        {
            get
            {
                return _storageShortcutItem.Id;
            }
        }

        #endregion

        #region Implement IStorageItemModel

        public IObject StorageItem
        {
            get
            {
                return _storageShortcutItem;
            }
        }

        public SynchronizationState SynchronizationState
        {
            get
            {
                return this.GetSynchronizationState();
            }
        }
       
        public string DeleteUserName
        {
            get
            {
                return this.GetDeleteUserName(_contextWrapper.GetRepository());
            }
        }

        public DateTime? DeleteDate
        {
            get
            {
                return this.GetDeleteDate();
            }
        }

        public IObjectTitleProvider DeleteSource
        {
            get
            {
                // Built on first read with the UI-thread dispatcher and cached. Later reads return
                // the same provider, since Notify does not clear it.
                return _deleteSourceProvider ?? (_deleteSourceProvider = this.GetDeleteSource(_contextWrapper.GetRepository(), _dialogService.UiThreadDispatcher));
            }
        }

        public bool IsDeleted
        {
            get
            {
                return this.GetIsDeleted();
            }
        }

        public AccessLevel AccessLevel
        {
            get
            {
                // Access is computed for the shortcut object, not the target. CanCreate below uses
                // the target's access instead.
                return _storageShortcutItem.CalcAccess(_contextWrapper.GetRepository());
            }
        }

        public bool IsSecret
        {
            get
            {
                return this.GetIsSecret();
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.GetIsReadOnly();
            }
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Any notification for the subscribed id, whatever its type, raises change for every
            // property instead of working out which one changed.
            NotifyOfAllPropertiesChanged();
        }

        #endregion Implement IStorageItemModel

        protected override void OnShowChildrenChanged()
        {
            base.OnShowChildrenChanged();
            // Pushes the shortcut's ShowChildren down so that the inner node, whose Children this
            // node exposes, expands with it.
            _realNodeViewModel.ShowChildren = ShowChildren;
        }

        #region Implement IObjectNodeViewModel

        /// <summary>
        /// Both get and set go to the inner node, so the parent is stored in one place only.
        /// </summary>
        public override NodeViewModel VisualParent
        {
            get
            {
                return _realNodeViewModel.VisualParent;
            }
            set
            {
                _realNodeViewModel.VisualParent = value;
            }
        }

        public ObservableCollection<UserStateItem> UserStates
        {
            get
            {
                return _realNodeViewModel.UserStates;
            }
        }

        public ObservableCollection<ElementBookLinkItem> ElementBookLinks
        {
            get
            {
                return _realNodeViewModel.ElementBookLinks;
            }
        }


        public IObjectNodeViewModel RealNodeViewModel
        {
            get { return _realNodeViewModel; }
        }

        public override string Title
        {
            get
            {
                return _realNodeViewModel.Title;
            }
        }

        public override ITreeNodesCollection<NodeViewModel> Children
        {
            get
            {
                return _realNodeViewModel.Children;
            }
        }

        public override bool HasChildren
        {
            get
            {
                return _realNodeViewModel.HasChildren;
            }
        }

        public override bool CanIncludeChildObjects
        {
            get
            {
                return _realNodeViewModel.CanIncludeChildObjects;
            }
        }

        /// <summary>
        /// Assignments are discarded, so the icon always follows the target.
        /// </summary>
        public override ImageSource Icon
        {
            get
            {
                return _realNodeViewModel.Icon;
            }
            set
            {

            }
        }

        public string DisplayChildrenCount
        {
            get
            {
                return _realNodeViewModel.DisplayChildrenCount;
            }
        }

        public ImageSource FallIntoListViewIcon
        {
            get
            {
                return _realNodeViewModel.FallIntoListViewIcon;
            }
        }

        public INType Type
        {
            get { return _realNodeViewModel.Type; }
        }

        public IReadOnlyList<INFile> Files
        {
            get { return _realNodeViewModel.Files; }
        }

        public DateTime Created
        {
            get { return _realNodeViewModel.Created; }
        }

        public string Author
        {
            get { return _realNodeViewModel.Author; }
        }

        public DateTime ModifiedDate
        {
            get { return _realNodeViewModel.ModifiedDate; }
        }

        public string ModifiedBy
        {
            get { return _realNodeViewModel.ModifiedBy; }
        }

        /// <summary>
        /// The state is read from the target's storage item, not the shortcut's.
        /// </summary>
        public ObjectState State => RealNodeViewModel.StorageItem.StateInfo.State;

        public bool CanCreate
        {
            get
            {
                // True when the target's access flags include Create, regardless of the shortcut's
                // own AccessLevel.
                return RealNodeViewModel.AccessLevel.HasFlag(AccessLevel.Create);
            }
        }

        public NodeSortStateS SortState => _realNodeViewModel.SortState;

        public void SetSorting(ListSortDirection direction, string propertyName)
        {
            _realNodeViewModel.SetSorting(direction, propertyName);
        }

        #endregion

        #region Implement IVersionableObjectNodeViewModel

        /// <summary>
        /// Version members forward to the inner node, so the files, snapshots and restore actions
        /// all act on the target's versions.
        /// </summary>
        public IEnumerable<INFile> CurrentFiles => _realNodeViewModel.CurrentFiles;
        public DateTime? PreviousFileSnapshotDate => _realNodeViewModel.PreviousFileSnapshotDate;
        public IEnumerable<FileSnapshotViewModel> FileSnapshots => _realNodeViewModel.FileSnapshots;
        public IObject CurrentVersionedObject => _realNodeViewModel.CurrentVersionedObject;
        public bool IsActualSelected => _realNodeViewModel.IsActualSelected;

        public bool IsVersionsExpanded
        {
            get => _realNodeViewModel.IsVersionsExpanded;
            set => _realNodeViewModel.IsVersionsExpanded = value;
        }

        public ObjectVersionsViewModel ObjectVersionsViewModel => _realNodeViewModel.ObjectVersionsViewModel;
        public override bool IsLoading => _realNodeViewModel.IsLoading;
        public AgreementProgress AgreementProgress => _realNodeViewModel.AgreementProgress;
        public SigningProgressKind SigningProgressKind => _realNodeViewModel.SigningProgressKind;
        public AnnotationIndicatorState AnnotationsIndicatorState => _realNodeViewModel.AnnotationIndicatorState;
        /// <summary>
        /// Unlike the surrounding members, this is computed from the shortcut's StorageItem with
        /// the repository, not from the target.
        /// </summary>
        public string CreatorDisplayName => ListViewVersionCreatedItemConverter.Convert(StorageItem, _contextWrapper.GetRepository());

        public void RestoreActualVersion()
        {
            _realNodeViewModel.RestoreActualVersion();
        }

        #endregion

        /// <summary>
        /// Sorting and reloading act on the inner node, because Children come from it.
        /// </summary>
        public void Sort(NodeSortStateS state)
        {
            _realNodeViewModel.Sort(state);
        }

        public override void ReloadChildren()
        {
            _realNodeViewModel.ReloadChildren();
        }
    }
}
