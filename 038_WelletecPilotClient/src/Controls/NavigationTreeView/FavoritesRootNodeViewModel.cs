/*
 * Shows the user's favorite objects as a sorted tree node whose children come from a list of GUIDs
 * kept in settings under the favorites key. On construction the node restores its sort state,
 * subscribes to that key and loads the listed objects. Each settings notification for the key
 * clears and reloads the children. Dropping tree nodes onto it appends their GUIDs to the same
 * settings list rather than adding children directly. Setting SortState saves the choice and
 * re-sorts the children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;
using Microsoft.Practices.Prism.Commands;
using OptionsDialog = Welletec.Pilot.Client.Dialogs.OptionsDialog;

namespace Welletec.Pilot.Client.Controls.NavigationTreeView
{
    public class FavoritesRootNodeViewModel : NodeViewModel, ISettingsListener, IDropTarget, IFavoritesNodeViewModel, ISortableItemViewModel
    {
        /// <summary>
        /// Fixed identity returned by NavigationId, so saved sort state for this node is found
        /// again across runs.
        /// </summary>
        public static Guid FavoritesNavigationId = new Guid("93DCC349-C9E3-4FDA-ABB5-913F0F29894D");

        /// <summary>
        /// Keeps children ordered by the comparer from GetCurrentSortComparer, which is replaced
        /// whenever SortState changes.
        /// </summary>
        private readonly SortedTreeNodesCollection<NodeViewModel> _children;
        private readonly IProjectionsRepository _repository;
        private readonly INodeSortingService _nodeSortingService;
        private SortStateS _sortState;

        public FavoritesRootNodeViewModel(IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            INodeSortingService nodeSortingService)
            : base(viewModelContext, nodeFactory, behaviorFactory, viewProperties)
        {
            _repository = _contextWrapper.GetRepository();
            _nodeSortingService = nodeSortingService;

            // InitSort must run before the collection is built, because GetCurrentSortComparer
            // reads SortState.
            InitSort();
            _children = new SortedTreeNodesCollection<NodeViewModel>(this, GetCurrentSortComparer());
            // Registers for the favorites key so that Notify reloads the children when the stored
            // list changes.
            viewModelContext.Context.GetSettingsProvider().Subscribe(OptionsDialog.CommonSettings.SettingsFeatures.DefaultSettingsFeatures.FavoritesFeatureKey, this);
            SortCommand = new DelegateCommand<SortStateS>(s => SortState = s);
            ReloadChildren();
        }

        private void InitSort()
        {
            // With no saved state the node sorts by "Index" ascending, which is the order in which
            // objects were loaded.
            var sortingState = _contextWrapper.SortingService.GetNodeSortState(NavigationId) ?? new NodeSortStateS(NavigationId, "Index", ListSortDirection.Ascending);
            _sortState = new SortStateS(sortingState.PropertyName, sortingState.SortDirection);
        }

        #region NodeViewModel overrides

        public override IDropTarget DropTarget => this;

        #endregion

        #region IObjectNodeViewModel implementation

        public SynchronizationState SynchronizationState => SynchronizationState.None;
        public bool IsDeleted => false;
        public string DeleteUserName => null;
        public IObjectTitleProvider DeleteSource => null;
        public DateTime? DeleteDate => null;
        public DataClasses.ObjectState State => DataClasses.ObjectState.Alive;
        public bool IsReadOnly => false;

        #endregion
        #region ISortableItemViewModel implementation

        public DelegateCommand<SortStateS> SortCommand { get; }

        public SortStateS SortState
        {
            get { return _sortState; }
            // Every assignment, including those made through SortCommand, saves the state and
            // re-sorts, even if the value is unchanged.
            set { _sortState = value; ApplySortState(); }
        }

        private void ApplySortState()
        {
            _nodeSortingService.SetNodeSortState(NavigationId, SortState.SortDirection, SortState.PropertyName);
            _children.SetSortComparer(GetCurrentSortComparer());
        }

        #endregion

        #region IDropTarget implementation

        public PreviewDragDropResult PreviewDrop(IDataObject data)
        {
            // Valid only when the payload carries data under the NodeViewModel type name; 1 casts
            // to DragDropEffects.Copy and 0 to None, and the hint is shown only for Copy.
            var isDropValid = data.GetDataPresent(typeof(NodeViewModel).FullName) ? 1 : 0;
            return new PreviewDragDropResult((DragDropEffects)isDropValid, isDropValid == 0 ? null : Properties.Resources.AddToFavoritesDropHint);
        }

        public void Drop(IDataObject data)
        {
            if (!data.GetDataPresent(typeof(NodeViewModel).FullName))
                return;

            // The dragged nodes are expected as an ArrayList of Guids; any other payload shape is
            // ignored.
            var guids = data.GetData(typeof(NodeViewModel).FullName) as ArrayList;

            if (guids == null)
                return;

            var ids = guids.Cast<Guid>().ToList();
            if (!ids.Any())
                return;

            // Only the stored list changes here; the children change when ReloadChildren runs, for
            // example from Notify.
            new FavoritesSettingsProvider(_contextWrapper.GetSettingsProvider()).AppendWith(ids);
        }

        #endregion

        #region Overrides of NodeViewModel

        public override string Title => Properties.Resources.FavoritesNodeTitle;

        public override bool CanIncludeChildObjects => true;

        public override ITreeNodesCollection<NodeViewModel> Children => _children;

        public override void ReloadChildren()
        {
            ClearChildren();

            // A new FavoritesSettingsProvider reads the current GUID list each time, so there is
            // no cached copy to keep in sync.
            var ids = new FavoritesSettingsProvider(_contextWrapper.GetSettingsProvider()).GetIds().ToList();
            var uiThreadDispatcher = _viewModelContext.DialogService.UiThreadDispatcher;
            var loader = new ObjectsLoader(_repository, _contextWrapper.GetConnectionListener(uiThreadDispatcher), uiThreadDispatcher, OperationPriority.Normal);
            // FillChildren receives the objects the loader returns for these ids.
            loader.Load(ids, FillChildren, null);
        }

        public override Guid NavigationId => FavoritesNavigationId;

        public override ImageSource Icon { get => Icons.Instance.FavoritesIcon; set { } }

        public override bool HasChildren => _children.Count > 0;

        public bool IsSecret => false;

        #endregion 

        public void Notify(string key, ISettingValue value)
        {
            // Other keys are ignored, so unrelated settings changes do not rebuild the list.
            if (key != OptionsDialog.CommonSettings.SettingsFeatures.DefaultSettingsFeatures.FavoritesFeatureKey)
                return;

            ReloadChildren();
        }

        public override bool IsRoot => false;

        private void FillChildren(IEnumerable<IObject> items)
        {
            foreach (var item in items)
            {
                // An object whose Id already matches a child's NavigationId is skipped, so
                // duplicate GUIDs in the list yield one node.
                if (!_children.ToList().Exists(i => i.NavigationId == item.Id))
                {
                    var newNode = CreateNode(item);
                    ((IFavoritesNodeViewModel) newNode).Index = _children.Count;
                    _children.Add(newNode);
                }
            }
            // HasChildren is computed from the count, so its change has to be raised by hand.
            NotifyOfPropertyChange(nameof(HasChildren));
        }

        private void ClearChildren()
        {
            // Removal iterates over a copy, because removing items while enumerating the
            // collection itself would break the enumeration.
            foreach (var childToRemove in new List<NodeViewModel>(_children))
            {
                _children.Remove(childToRemove);
            }
            NotifyOfPropertyChange(nameof(HasChildren));
        }

        /// <summary>
        /// This node's own position; nothing in this class assigns it.
        /// </summary>
        public int Index { get; set; }

        private NodeViewModelComparer GetCurrentSortComparer()
        {
            return new NodeViewModelComparer(SortState, isSortingNeeded: true);
        }
        
    }

    /// <summary>
    /// Binds GuidListSettings to the favorites key, so Drop and ReloadChildren share the same
    /// stored list.
    /// </summary>
    class FavoritesSettingsProvider : GuidListSettings
    {
        public FavoritesSettingsProvider(ISettingsProvider settingsProvider) :
            base(settingsProvider, OptionsDialog.CommonSettings.SettingsFeatures.DefaultSettingsFeatures.FavoritesFeatureKey)
        {
        }
    }
}
