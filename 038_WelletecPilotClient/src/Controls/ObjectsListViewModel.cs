using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.Client.Controls.Navigation;
using Welletec.Pilot.Client.Controls.NavigationTreeView;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Controls.ListView.Filters;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.Client.TasksNext.Templates;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.HotKey;
using Welletec.Pilot.PluginLoader;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ListSortDirection = System.ComponentModel.ListSortDirection;
using ExtensionInputBinding = Welletec.Pilot.Client.Controls.Tools.ExtensionInputBinding;
using ITaskTemplateViewModel = Welletec.Pilot.Client.Tasks.TaskTemplates.ITaskTemplateViewModel;

namespace Welletec.Pilot.Client.Controls
{
    public class ObjectsListViewModel : ObjectsViewModel, IListViewNavigation, IObjectListMenuModel, ITaskTemplateViewModel
    {
        public event EventHandler<CurrentParentChangedEventArgs> CurrentParentChanged;
        public event EventHandler<NavigatonPreivewEventArgs> OnPreviewNavigation;
        public event EventHandler<NodeDblClickEventArgs> OnNodeDblClick;

        private readonly DelegateCommand<NodeViewModel> _selectVersionCommand;
        private readonly DelegateCommand<NodeViewModel> _selectItemCommand;
        private readonly DelegateCommand _toolbarPasteCommand;
        private readonly DelegateCommand _toolbarPasteAsShortcutCommand;
        private readonly IContextThreadDispatcher _dispatcher;
        private DelegateCommand<IObjectFilterItem> _applyFilterCommand;
        private IObjectFiltersManager _objectFiltersViewModel;
        public ObjectsListViewModel(IViewModelContext viewModelContext, ObjectsViewProperties viewProperties, INodeViewModelFactory nodeFactory)
            : base(DObject.RootId, viewModelContext, nodeFactory, viewProperties)
        {
            _dispatcher = viewModelContext.DialogService.UiThreadDispatcher;
            _selectVersionCommand = new DelegateCommand<NodeViewModel>(SelectVersion);
            _selectItemCommand = new DelegateCommand<NodeViewModel>(item => SelectedItem = item);
            _toolbarPasteCommand = new DelegateCommand(ToolbarPaste)
            {
                Caption = _pasteCommand.Caption,
                Icon = _pasteCommand.Icon,
            };

            _toolbarPasteAsShortcutCommand = new DelegateCommand(() => PasteAsShortcutCore(new INodeViewModel[] { CurrentParent }))
            {
                Caption = _pasteAsShortcutCommand.Caption,
                Icon = _pasteAsShortcutCommand.Icon,
            };
        }

        public NodeViewModel CurrentParent => _currentParent;

        public IDropTarget FilesDropTarget
        {
            get;
            set;
        }

        private NodeViewModel _currentParent;

        private INodeViewModel _selectedItem;
        public INodeViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // The handler is moved from the old selection to the new one so only the selected
                // node drives toolbar refreshes; assigning the same node unhooks and rehooks it,
                // leaving one subscription.
                if (_selectedItem is NodeViewModel oldNodeViewModel) oldNodeViewModel.PropertyChanged -= OnCurrentlySelectedNodeNotify;
                _selectedItem = value;
                NotifyOfPropertyChange(nameof(SelectedItem));
                if (_selectedItem is NodeViewModel newNodeViewModel) newNodeViewModel.PropertyChanged += OnCurrentlySelectedNodeNotify;
            }
        }

        public bool KeepVersion;

        private ObservableCollection<object> _toolbarItems;
        public ObservableCollection<object> ToolbarItems
        {
            get { return _toolbarItems; }
        }

        public virtual ToolbarButtonMode ToolbarButtonsMode => ToolbarButtonMode.ImageAndCaption;

        protected virtual IObjectListToolbarFiller ToolbarFiller => new ObjectListToolbarFiller();

        public ICommand SelectItemCommand => _selectItemCommand;

        public ICommand SelectVersionCommand => _selectVersionCommand;

        public ICommand ToolbarPasteCommand => _toolbarPasteCommand;

        public ICommand ToolbarPasteAsShortcutCommand => _toolbarPasteAsShortcutCommand;

        public ICommand ApplyFilterCommand => _applyFilterCommand;

        protected override bool ShowRecycleBinNode => false;

        protected override void ShowNode(NodeViewModel node, bool openIt)
        {
            // Nodes that cannot hold children are never opened; the list navigates to their parent
            // and selects them there.
            if (!node.CanIncludeChildObjects) openIt = false;
            NavigateToItem(openIt ? node : node.VisualParent, openIt ? null : node, NavigationType.NavigateDirectly);
        }

        protected override INodeViewModel[] GetSelectedNodes()
        {
            var result = base.GetSelectedNodes();
            // With nothing selected, commands act on the open folder, or on the root when no
            // folder is open, so the result is never empty.
            return result == null || result.Length == 0
                ? (CurrentParent != null ? new[] { CurrentParent } : new INodeViewModel[] { RootItem })
                : result;
        }

        protected override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            UpdateToolbar();
        }

        public void OnItemDoubleClick(NodeViewModel selectedItem)
        {
            if (CanNavigateToItem(selectedItem))
            {
                NavigateToItem(selectedItem, null, NavigationType.NavigateDirectly);
                return;
            }

            // Items that cannot be opened as folders are offered to the accept command first; the
            // double-click event fires afterwards in either case.
            if (AcceptCommand.CanExecute(selectedItem))
                AcceptCommand.Execute(selectedItem);

            OnNodeDblClick?.Invoke(this, new NodeDblClickEventArgs { Node = selectedItem });
        }

        public void UpdateToolbar()
        {
            // Skipped while NavigateToItem waits to restore a selection.
            if (ToolbarFiller == null || _holdToolbarUpdate)
                return;
            // A new collection is created on every rebuild instead of clearing the old one, and
            // the change is announced so bindings pick up the new instance.
            _toolbarItems = new ObservableCollection<object>();
            var context = new ToolbarBuilder(_toolbarItems);
            ToolbarFiller.Fill(context, this, _context.GetRepository(), _context.TaskTypesService);
            NotifyOfPropertyChange(() => ToolbarItems);
        }

        public override bool IsSubItemsVisible => SelectedItem == null;

        protected override void SetSortingToNode(INodeViewModel node, ListSortDirection direction, string propertyName)
        {
            if (CurrentParent is ISortableObjectNodeViewModel svm)
            {
                svm.SetSorting(direction, propertyName);
            }
        }

        private void ToolbarPaste()
        {
            PasteCore(new INodeViewModel[] { CurrentParent });
        }

        public bool ToolbarCanPaste()
        {
            return CurrentParent != null && CanPasteCore(new INodeViewModel[] { CurrentParent });
        }

        public bool ToolbarCanPasteAsShortcut()
        {
            return CurrentParent != null && CanPasteAsShortcutCore(new INodeViewModel[] { CurrentParent });
        }

        protected override void Copy()
        {
            base.Copy();
            UpdateToolbar();
        }

        protected override void Cut()
        {
            base.Cut();
            UpdateToolbar();
        }

        private bool _holdToolbarUpdate;
        public void NavigateToItem(NodeViewModel item, INodeViewModel selected, NavigationType navigationType, Action onItemSelected = null)
        {
            // A shortcut whose target is deleted cannot be opened, so an error is shown and the
            // current parent stays as it is.
            if (item is ShortcutNodeViewModel shortcut && shortcut.RealNodeViewModel.IsDeleted)
            {
                NavigationProvider.ShowNavigationError(_dialogService, NodeNavigationValidationResult.Deleted, NavTargetType.Object);
                return;
            }

            // Favorites entries are resolved through their navigation id and shown in place rather
            // than becoming the current parent.
            if (item is FavoritesNodeViewModel)
            {
                var target = new NavigationTarget(item.NavigationId);
                var navigateIntoFolder = item.CanIncludeChildObjects;
                // Objects whose type has files are selected in their folder rather than opened,
                // even if they can hold child objects.
                if (item is ObjectNodeViewModel o && o.Type.HasFiles)
                {
                    navigateIntoFolder = false;
                }
                ShowNode(target, navigateIntoFolder, false);
                return;
            }

            SetCurrentParent(item, navigationType);
            var selectionTarget = selected as INavigationAwareNode<Guid>;
            // Toolbar rebuilds are suppressed while a pending selection is restored, so the
            // toolbar is filled once for the final selection rather than for the transient empty
            // one.
            _holdToolbarUpdate = selectionTarget != null;

            // The two nested Loaded-priority posts let the list rebuild for the new parent before
            // the selection is cleared and then restored; selecting synchronously would target
            // items that are not yet in the view.
            _dispatcher.BeginInvoke(() =>
            {
                SelectedItem = null;
                _dispatcher.BeginInvoke(() =>
                {
                    // The hold is released before SelectNode so the selection change that follows
                    // rebuilds the toolbar.
                    _holdToolbarUpdate = false;
                    if (selectionTarget != null)
                    {
                        SelectNode(selectionTarget.NavigationId);
                        onItemSelected?.Invoke();
                    }
                }, DispatcherPriority.Loaded);
            }, DispatcherPriority.Loaded);
        }

        public void ShowNoParentSelected()
        {
            SetCurrentParent(null, NavigationType.NavigateDirectly);
        }

        protected virtual void SetCurrentParent(NodeViewModel value, NavigationType navigationType)
        {
            var oldValue = CurrentParent;
            // Setting the same parent again is a no-op, so no event fires and the toolbar is not
            // rebuilt.
            if (oldValue == value) return;
            if (oldValue != null)
            {
                // Only the current parent shows its children and is observed; the old parent is
                // released first so no stale handler keeps firing.
                oldValue.ShowChildren = false;
                oldValue.PropertyChanged -= OnCurrentlySelectedNodeNotify;
            }

            if (value != null)
            {
                value.ShowChildren = true;
                value.PropertyChanged += OnCurrentlySelectedNodeNotify;
            }

            // The selection is read before the parent changes so the event reports what was
            // selected in the old folder.
            var selected = SelectedItem;
            _currentParent = value;
            NotifyOfPropertyChange(() => CurrentParent);
            CurrentParentChanged?.Invoke(this, new CurrentParentChangedEventArgs(oldValue, value, selected as NodeViewModel, navigationType));
            UpdateToolbar();
        }

        public bool CanNavigateToItem(INodeViewModel item)
        {
            return CanNavigateToItemCore(item);

        }

        public bool CanChangeParent()
        {
            // Any subscriber may veto the change of parent by setting Cancel.
            if (OnPreviewNavigation != null)
            {
                var arg = new NavigatonPreivewEventArgs();
                OnPreviewNavigation(this, arg);
                if (arg.Cancel)
                    return false;
            }
            return true;
        }

        public static bool CanNavigateToItemCore(INodeViewModel item)
        {
            // An item counts as navigable if it already has children or its type allows child
            // objects, so empty folders can still be opened.
            return item != null
                   && (item.HasChildren || item.CanIncludeChildObjects);
        }

        public bool SkipContextSearch { get; set; }

        public void Search(SearchRequest searchRequest)
        {
            // Searching while results or the recycle bin are shown refines that view instead of
            // nesting a new result view.
            var context = CurrentParent as SearchResultsViewModel;
            if (context != null)
            {
                context.Search(searchRequest);
                return;
            }

            var recycleBinViewModel = CurrentParent as RecycleBinViewModel;
            if (recycleBinViewModel != null)
            {
                recycleBinViewModel.Search(searchRequest);
                return;
            }

            // A new search is scoped to the open object, or to the root when the open node is not
            // an object.
            var id = (CurrentParent as IObjectNodeViewModel)?.StorageItem.Id ?? DObject.RootId;
            context = new SearchResultsViewModel(_viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(),
                _viewProperties, _context.SortingService, id, null, this);
            SetCurrentParent(context, NavigationType.NavigateDirectly);
            context.Search(searchRequest);
        }

        public void ShowSearchResults(List<Guid> results, string title)
        {
            // Results passed in from outside are always scoped to the root and replace the current
            // parent.
            var searchResultsViewModel = new SearchResultsViewModel(_viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties, _context.SortingService, DObject.RootId, title, null);
            SetCurrentParent(searchResultsViewModel, NavigationType.NavigateDirectly);
            searchResultsViewModel.UpdateSearchResult(Guid.Empty, results, results.Count, default(SearchResultKind));
        }

        protected override bool CanCut()
        {
            // The open folder itself is among the selected nodes when nothing else is selected,
            // and it must not be cut or deleted from inside itself.
            return base.CanCut() && !ReferenceEquals(SelectedNodes[0], CurrentParent);
        }

        protected override bool CanDelete()
        {
            return base.CanDelete() && !ReferenceEquals(SelectedNodes[0], CurrentParent);
        }

        public void Clear()
        {
            if (RootItem == null)
                return;
            // The field is reset directly rather than through SetCurrentParent, so no
            // parent-changed event fires and handlers on the old parent stay attached.
            _currentParent = null;
            RootItem.Children.Clear();
            RootItem = null;
        }

        public override bool CanShowCutMenu()
        {
            return _selectedItem != null;
        }

        public override bool CanShowCopyMenu()
        {
            return _selectedItem != null && !GetSelectedNodes().Any(x => x is SmartFolderViewModel);
        }

        public override bool CanShowFavoritesMenu()
        {
            return _selectedItem != null;
        }

        public override bool CanShowPasteMenu()
        {
            // Paste is offered only on empty space in a folder that can accept children.
            return _selectedItem == null && _currentParent != null && _currentParent.CanIncludeChildObjects;
        }

        public override bool CanShowPasteAsShortcutMenu()
        {
            return CanShowPasteMenu();
        }

        public override bool CanShowDeleteMenu()
        {
            // Non-admins get no delete item when every selected object is already deleted.
            if (SelectedItemsHelper.AllObjectsDeleted(SelectedNodes) && !_context.GetRepository().CurrentPerson().IsAdmin)
                return false;
            return _selectedItem != null;
        }

        public override bool CanShowCopyObjectIdMenu()
        {
            return _selectedItem != null && base.CanShowCopyObjectIdMenu();
        }

        private void SelectVersion(NodeViewModel node)
        {
            // Choosing the already selected node would not raise a change, so the selection logic
            // is rerun explicitly.
            if (SelectedItem == node)
            {
                OnSelectionChanged();
                return;
            }
            SelectedItem = node;
        }

        public void SetTabsService(ITabsService tabsService)
        {
            _tabsService = tabsService;
        }

        INodeViewModel IObjectListMenuModel.CurrentParent => CurrentParent;

        public IExtensionsObserver ExtensionsObserver => _extentions;
        INodeViewModel[] IObjectListMenuModel.SelectedNodesCore => _selectedNodesCore;

        public IObjectFiltersManager ObjectFiltersViewModel
        {
            get => _objectFiltersViewModel;
            set
            {
                // Null is ignored, keeping the previous manager and command.
                if (value != null)
                {
                    _objectFiltersViewModel = value;
                    _applyFilterCommand = new DelegateCommand<IObjectFilterItem>((filterItem) =>
                    {
                        _objectFiltersViewModel.SelectedFilterItem = filterItem;
                    });
                    // Each non-null assignment adds another subscription; the earlier manager is
                    // not unsubscribed.
                    _objectFiltersViewModel.SelectedFilterItemChanged += OnFilterItemChanged;
                    // A filter already chosen in the manager is applied at once to the open
                    // object.
                    var criteria = _objectFiltersViewModel.SelectedFilterItem?.Criteria;
                    if (criteria != null)
                    {
                        if (this.CurrentParent is ObjectNodeViewModel o)
                        {
                            o.SetFilterCriteria(criteria);
                            OnSelectionChanged();
                        }
                    }
                }
            }
        }

        public IObjectFilter ObjectFilter => _viewProperties.ObjectFilter;

        public bool CanShowCurrentParent()
        {
            if (CurrentParent is ObjectNodeViewModel objectNodeViewModel)
            {
                return objectNodeViewModel.MatchesObjectFilter;
            }
            return true;
        }

        private void OnCurrentlySelectedNodeNotify(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means all properties changed; with a sort change, the
            // rows may be reordered or recreated, so the selection is captured now and re-applied
            // after the view refreshes.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(NodeViewModel.SortState))
            {
                var idToSelect = (SelectedItem as INavigationAwareNode<Guid>)?.NavigationId;

                _dispatcher.BeginInvoke(() =>
                {
                    UpdateToolbar();
                    var newId = (SelectedItem as INavigationAwareNode<Guid>)?.NavigationId;
                    // Re-selects only when the selection was lost or moved to another node; an
                    // unchanged selection is left alone to avoid an extra change notification.
                    if (idToSelect != null && (newId == null || idToSelect.Value != newId.Value))
                    {
                        SelectNode(idToSelect.Value);
                    }
                });
            }
        }

        private void OnFilterItemChanged(object sender, EventArgs e)
        {
            if (this.CurrentParent is ObjectNodeViewModel o && ObjectFiltersViewModel != null)
            {
                var criteria = ObjectFiltersViewModel.SelectedFilterItem?.Criteria;

                // Clearing the filter passes an empty criteria list so the open object shows all
                // children.
                if (criteria == null)
                {
                    o.SetFilterCriteria(new List<IObjectFilterCriterion>());
                }
                else
                {
                    o.SetFilterCriteria(criteria);
                }

                OnSelectionChanged();
            }
        }

        public void SetComparableVariables(ICompareManager compareManager, IComparableTabProvider tabProvider, IModelComparator comparable)
        {
            _compareWithContainer.SetComparableVariables(compareManager, tabProvider, comparable);
        }

        protected override List<ExtensionInputBinding> GetExtensionInputBindings()
        {
            var view = new List<ExtensionInputBinding>();
            var hotKeys = _extentions.GetService<IHotKey<ObjectsViewContext>>().ToList();
            foreach (var item in hotKeys)
            {
                // Each plugin fills its own collection, which is disposed once its gestures are
                // copied into input bindings; all bindings route through one command carrying the
                // plugin's command id.
                using (var hotKeyCollection = new PluginHotKeysCollection())
                {
                    item.AssignHotKeys(hotKeyCollection);
                    view.AddRange(hotKeyCollection.HotKeys
                        .Select(x => new ExtensionInputBinding(_extensionHotKeyCommand, new KeyGesture(x.Item1, x.Item2), x.Item3)));
                }
            }
            return view;
        }

        protected override void ExecuteExtensionCommand(string commandId)
        {
            // Every hot-key plugin receives the command id and decides itself whether it applies.
            var hotKeys = _extentions.GetService<IHotKey<ObjectsViewContext>>().ToArray();
            if (!hotKeys.Any())
                return;

            var storageItems = GetSelectedStorageItem(SelectedNodes);
            var shortCuts = GetSelectedShortCuts(SelectedNodes);
            // Null selections become empty arrays so plugins never receive null.
            var context = new ObjectsViewContext(
                storageItems?.Select(DataObjects.Create) ?? Array.Empty<PluginDataObject>(),
                IsSubItemsVisible,
                shortCuts?.Select(DataObjects.Create) ?? Array.Empty<PluginDataObject>());
            foreach (var hotKey in hotKeys)
                hotKey.OnHotKeyPressed(commandId, context);
        }
    }
}
