/*
 * Wraps one ObjectsListViewModel together with a navigation bar built over the same list, and
 * passes the list's selection and current-folder events on with this viewer as the sender. When
 * the current parent becomes a SearchResultsViewModel, InContext turns true. The search command
 * first tries to read the box's expression as a navigation target; anything else becomes a
 * SearchRequest through a search context that is created on first use. The list's state is saved
 * as a list of ids: the selected object nodes, or the open folder when nothing is selected.
 * Restoring shows the first non-empty id in that list without opening it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Controls.Navigation;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender;
using Microsoft.Practices.Prism.Commands;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.DocumentComparer.Compare;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// The explorer's object list with its navigation bar and search box: it hands the list's
    /// selection and current folder on, navigates to a target (a Pilot link typed into the search
    /// box opens its object), runs the box's searches in the list, and saves and restores the
    /// selection as a list of object ids.
    /// </summary>
    public class ObjectListViewerViewModel : PropertyChangedBase, IObjectListViewerViewModel
    {
        /// <summary>
        /// The context wrapper supplies the navigation provider for typed links. Together with the
        /// dialog service, it also builds the search context.
        /// </summary>
        protected readonly IContextWrapper _contextWrapper;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly IConnectionListener _connectionListener;
        protected readonly IViewModelFactory _viewModelFactory;
        protected readonly IDialogService _dialogService;

        /// <summary>
        /// Has no can-execute predicate, so the command is always enabled. Search itself drops the
        /// expressions it cannot use.
        /// </summary>
        private readonly DelegateCommand<ISearchExpression> _searchCommand;
        /// <summary>
        /// Stays null until SearchExpressionConverter is first read; that same instance is reused
        /// afterwards.
        /// </summary>
        private ISearchExpressionContext _searchExpressionContext;
        /// <summary>
        /// Stays null until SetMultiSelectManager is called. Replacing it raises no property
        /// change.
        /// </summary>
        private IMultiSelectManager _multiSelectManager;
        private object _verticalToolbarViewModel;
        /// <summary>
        /// Only OnCurrentParentChanged writes this, through the InContext setter.
        /// </summary>
        private bool _inContext;

        /// <summary>
        /// Raised with this viewer as the sender, carrying the list's own event args unchanged.
        /// </summary>
        public event EventHandler<SelectedNodesChangedEventArgs> SelectedNodesChanged;
        public event EventHandler<PercentagesChangedEventArgs> SaveAsImageProgressChanged;
        public event EventHandler<CurrentParentChangedEventArgs> CurrentParentChanged;

        public ObjectListViewerViewModel(ObjectsListViewModel objectsListViewModel,
            IEventAggregator eventAggregator,
            IContextWrapper contextWrapper,
            IConnectionListener connectionListener,
            IViewModelFactory viewModelFactory,
            IDialogService dialogService)
        {
            // Only the list is checked for null, because the constructor subscribes to its events
            // and builds the navigation bar from it. The services are stored as given.
            ObjectsListViewModel = objectsListViewModel ?? throw new ArgumentNullException(nameof(objectsListViewModel));
            _eventAggregator = eventAggregator;
            _contextWrapper = contextWrapper;
            _connectionListener = connectionListener;
            _viewModelFactory = viewModelFactory;
            _dialogService = dialogService;

            // The list instance is passed for both arguments, so the bar works directly on the
            // list this viewer wraps.
            NavigationControlViewModel = new NavigationControlViewModel(objectsListViewModel, objectsListViewModel);
            _searchCommand = new DelegateCommand<ISearchExpression>(Search);

            // The list's selection changes are re-raised with this viewer as the sender and the
            // list's own event args.
            ObjectsListViewModel.SelectedNodesChanged += (s, e) => SelectedNodesChanged?.Invoke(this, e);
            // Routed through OnCurrentParentChanged so that InContext is updated before this
            // viewer's subscribers hear of the change.
            ObjectsListViewModel.CurrentParentChanged += OnCurrentParentChanged;
        }

        public ObjectsListViewModel ObjectsListViewModel { get; }

        public NavigationControlViewModel NavigationControlViewModel { get; }

        /// <summary>
        /// The toolbar shown beside the list; views without one set null.
        /// </summary>
        public object VerticalToolbarViewModel
        {
            get { return _verticalToolbarViewModel; }
            set
            {
                _verticalToolbarViewModel = value;
                NotifyOfPropertyChange(nameof(VerticalToolbarViewModel));
            }
        }

        /// <summary>
        /// The accessors attach handlers to the list's own event. Removing a handler needs the same
        /// delegate instance that was added.
        /// </summary>
        public event EventHandler<NavigatonPreivewEventArgs> OnPreviewNavigation
        {
            add { ObjectsListViewModel.OnPreviewNavigation += value; }
            remove { ObjectsListViewModel.OnPreviewNavigation -= value; }
        }

        /// <summary>
        /// Read from the list on every access; nothing is cached here.
        /// </summary>
        public INodeViewModel CurrentParent => ObjectsListViewModel.CurrentParent;

        public INodeViewModel SelectedNode => ObjectsListViewModel.SelectedItem;

        public INodeViewModel[] SelectedNodes => ObjectsListViewModel.SelectedNodes;

        /// <summary>
        /// True while the list shows search results instead of a folder.
        /// </summary>
        public bool InContext
        {
            get { return _inContext; }
            private set
            {
                _inContext = value;
                NotifyOfPropertyChange(nameof(InContext));
            }
        }

        public IMultiSelectManager MultiSelectManager => _multiSelectManager;

        public void SetMultiSelectManager(IMultiSelectManager multiSelectManager)
        {
            _multiSelectManager = multiSelectManager;
        }

        public void SetTabsService(ITabsService tabsService)
        {
            ObjectsListViewModel.SetTabsService(tabsService);
        }

        public void SetComparableVariables(ICompareManager compareManager, IComparableTabProvider tabProvider, IModelComparator comparable)
        {
            ObjectsListViewModel.SetComparableVariables(compareManager, tabProvider, comparable);
        }

        /// <summary>
        /// Passes false for muteNavigationErros, so a target the list cannot show makes the list
        /// report the error to the user.
        /// </summary>
        public void ShowNode(NavigationTarget target, bool openIt)
        {
            ObjectsListViewModel.ShowNode(target, openIt, false);
        }

        public void SelectNode(Guid objectId)
        {
            ObjectsListViewModel.SelectNode(objectId);
        }

        /// <summary>
        /// A null item is ignored. Otherwise the item's Selected value is passed on and the move is
        /// marked as back/next navigation.
        /// </summary>
        public void NavigateTo(NavigationNodeItem item)
        {
            if (item == null)
            {
                return;
            }
            ObjectsListViewModel.NavigateToItem(item.Item, item.Selected, NavigationType.BackNextNavigation);
        }

        /// <summary>
        /// The first id is the object to show; with nothing stored the list opens at its root.
        /// </summary>
        public void ApplyListViewState(IList<Guid> selection)
        {
            // Because of the ?. operator the result is a nullable Guid: null when no list is
            // stored, and Guid.Empty when every entry is empty. For example, {Empty, A, B} picks
            // A.
            var id = selection?.FirstOrDefault(x => x != Guid.Empty);
            if (id == null || id == Guid.Empty)
            {
                return;
            }
            // openIt is false, so the stored object is shown and selected but not expanded.
            ShowNode(new NavigationTarget(id.Value), false);
        }

        /// <summary>
        /// The selected objects' ids, else the open folder's.
        /// </summary>
        public List<Guid> GetListViewState()
        {
            // Nodes that are not object nodes, such as search-result entries, contribute no id. A
            // null selection counts as empty.
            var ids = (SelectedNodes ?? new INodeViewModel[0]).OfType<IObjectNodeViewModel>().Select(n => n.Id).ToList();
            // When the open folder is not an object node either, the returned list is empty, and
            // ApplyListViewState then leaves the list where it is.
            if (!ids.Any() && CurrentParent is IObjectNodeViewModel parent)
            {
                ids.Add(parent.Id);
            }
            return ids;
        }

        /// <summary>
        /// Shows the selected object's version created at the given time (UTC).
        /// </summary>
        public void SelectVersion(DateTime dateTimeUtc)
        {
            // Only ObjectNodeViewModel selections have a versions panel; any other node, or no
            // selection at all, is ignored.
            if (!(SelectedNode is ObjectNodeViewModel node))
            {
                return;
            }
            var versions = node.ObjectVersionsViewModel;
            // Matching uses exact DateTime equality. When no snapshot has that time, the panel is
            // left as it was.
            var snapshot = versions.FileSnapshots.FirstOrDefault(s => s.DateUtc == dateTimeUtc);
            if (snapshot != null)
            {
                // The versions panel is made visible before the matching snapshot is selected in
                // it.
                versions.IsVisible = true;
                versions.SelectedSnapshot = snapshot;
            }
        }

        public void ClearSelection()
        {
            // The single selected item and the selected node set are both cleared, since the list
            // keeps them separately.
            ObjectsListViewModel.SelectedItem = null;
            ObjectsListViewModel.SetSelectedNodes(null);
        }

        #region Search

        public ICommand SearchCommand => _searchCommand;

        /// <summary>
        /// Reads the search box's text; the list's own search context.
        /// </summary>
        public virtual ISearchExpressionContext SearchExpressionConverter
        {
            // This is virtual, but GetSearchRequest casts the result to SearchExpressionContext.
            // An override must therefore return that type, or also override GetSearchRequest.
            get { return _searchExpressionContext ?? (_searchExpressionContext = new SearchExpressionContext(_contextWrapper, _dialogService)); }
        }

        /// <summary>
        /// When false, an empty expression starts no search. Derived viewers can return true to let
        /// an empty box run a search.
        /// </summary>
        protected virtual bool AllowEmptySearch => false;

        protected virtual SearchRequest GetSearchRequest(ISearchExpression expression)
        {
            return ((SearchExpressionContext)SearchExpressionConverter).GetSearchRequest(expression);
        }

        /// <summary>
        /// A Pilot link typed into the box opens its object; other text is searched in the list.
        /// </summary>
        private void Search(ISearchExpression expression)
        {
            // Incomplete expressions never run. Empty ones run only when AllowEmptySearch is true.
            if (expression == null || expression.IsIncomplete || (expression.IsEmpty && !AllowEmptySearch))
            {
                return;
            }

            // The link check comes before the search request is built, so text that reads as a
            // navigation target never runs as a list search.
            var navigationTarget = ClientApp.SearchExpressionToNavigationTarget(expression);
            if (navigationTarget != null)
            {
                ShowObjectFromSearchStringInputUri(navigationTarget);
                return;
            }

            // The expression becomes a SearchRequest and is handed to the list, which then shows
            // the results as its current parent.
            ObjectsListViewModel.Search(GetSearchRequest(expression));
        }

        /// <summary>
        /// Virtual, so a derived viewer can open the linked object in its own way instead of
        /// through the context's navigation provider.
        /// </summary>
        protected virtual void ShowObjectFromSearchStringInputUri(NavigationTarget navigationTarget)
        {
            _contextWrapper.GetNavigationProvider().ShowObject(navigationTarget);
        }

        #endregion

        private void OnCurrentParentChanged(object sender, CurrentParentChangedEventArgs e)
        {
            // InContext is set before the event is re-raised, so subscribers already see whether
            // the list now shows search results.
            InContext = e.NewValue is SearchResultsViewModel;
            CurrentParentChanged?.Invoke(this, e);
        }
    }
}
