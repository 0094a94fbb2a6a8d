/*
 * Base view model for a tree node that shows search results. It registers an attributes search,
 * and optionally a file content search, with the repository. It merges the ids each search reports
 * into one result set and loads object nodes for ids that are not yet shown. Opening the node
 * restarts the search, closing it stops the search, and load-more restarts it with a larger page.
 * Choosing a sort state stores it in the sorting service and starts a fresh search. Subclasses
 * supply the search definition and the empty-result message. Results arrive through
 * UpdateSearchResult and loaded objects through ChildrenLoaded, and ReloadChildren connects the
 * two by comparing the result set with the current children.
 */
using Welletec.Pilot.Client.Barcode;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Services.BarcodeSearchService;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.UserState;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Welletec.Pilot.Client.Controls
{
    public abstract class SearchItemViewModel : NodeViewModel, ISearchListener, IChildrenLoaderListener, ISortableItemViewModel, INodeSortingListener
    {
        private readonly IBarcodeSearchService _barcodeSearchService;
        protected readonly INodeSortingService _nodeSortingService;
        /// <summary>
        /// Maps a sort property name to the search field sent with the request; any property not
        /// listed gives an empty field name through SearchSortFieldName. Created, deletion date and
        /// deletion user all sort by the creation field.
        /// </summary>
        protected readonly Dictionary<string, string> _searchFieldSortNames = new Dictionary<string, string>
        {
            {nameof(IObjectNodeViewModel.Created), "DObject.Created"},
            {nameof(IObjectNodeViewModel.Author), "DObject.CreatorId"},
            {nameof(IObjectNodeViewModel.DeleteDate), "DObject.Created"},
            {nameof(IObjectNodeViewModel.DeleteUserName), "DObject.Created"}
        };
        /// <summary>
        /// Version pair taken from a barcode link, handed to the barcode service when the matching
        /// object finishes loading.
        /// </summary>
        protected Tuple<long?,short?> _searchVersionToShow;
        /// <summary>
        /// Set by the subclass's GetSearchDefinition when the search string is a barcode link; it
        /// switches ChildrenLoaded to show that single object.
        /// </summary>
        protected bool _isBarcodeSearch;

        protected SearchItemViewModel(
            IViewModelContext viewModelContext, 
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory, 
            IComparer<NodeViewModel> sortComparer,
            ObjectsViewProperties viewProperties, 
            INodeSortingService nodeSortingService)
            : base(viewModelContext, nodeFactory, behaviorFactory, viewProperties)
        {
            _barcodeSearchService = viewModelContext.BarcodeSearchService;
            // Children stay ordered by this comparer until StartSearch with explicit criteria, or
            // Sort, replaces it.
            _children = new SortedTreeNodesCollection<NodeViewModel>(this, sortComparer);
            var connectionListener = _contextWrapper.GetConnectionListener(_dialogService.UiThreadDispatcher);
            var repository = viewModelContext.Context.GetRepository();
            // The loader reports back to this instance through IChildrenLoaderListener, on the UI
            // dispatcher, at high priority.
            _childrenLoader = new NodeViewModelChildrenLoader(repository, _dialogService.UiThreadDispatcher, this, connectionListener, OperationPriority.High);
            _nodeSortingService = nodeSortingService;
            SortCommand = new DelegateCommand<SortStateS>(s => { SortState = s; });
        }

        #region Properties

        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;

        /// <summary>
        /// Subclasses call this once NavigationId returns its final value, because it subscribes
        /// and reads the stored state under that id. With no stored state, it falls back to the
        /// first sort property listed for this type and the current person, ascending.
        /// </summary>
        protected void InitSortService()
        {
            _nodeSortingService.Subscribe(NavigationId, this);
            var nodeSortState = _nodeSortingService.GetNodeSortState(NavigationId);
            _sortState = nodeSortState != null
                    ? new SortStateS(nodeSortState.PropertyName, nodeSortState.SortDirection)
                    : new SortStateS(MenuItemsProvider.GetSearchItemViewModelSortPropertiesDescriptions(GetType(), _contextWrapper.GetRepository().CurrentPerson()).First().Key.Name,
                        ListSortDirection.Ascending);

        }

        public override ICommand LoadMoreObjectsCommand => _loadMoreObjectsCommand;

        public override Guid NavigationId => Guid.Empty;

        public override bool CanIncludeChildObjects => true;

        public override bool HasChildren => _viewProperties.ShowSearchResult;

        public override ITreeNodesCollection<NodeViewModel> Children => _children;

        public ObservableCollection<UserStateItem> UserStates => null;

        public DelegateCommand<SortStateS> SortCommand { get; }
        /// <summary>
        /// Setting a value starts a new search rather than only reordering; Sort updates the state
        /// without searching again.
        /// </summary>
        public SortStateS SortState
        {
            get => _sortState;
            set => ApplySortState(value);
        }

        protected virtual bool IsSearchRefreshable => false;

        /// <summary>
        /// A null state or an unmapped property both give an empty string, so the request carries
        /// no named sort field.
        /// </summary>
        protected string SearchSortFieldName
        {
            get
            {
                if (SortState == null)
                    return string.Empty;
                if (!_searchFieldSortNames.ContainsKey(SortState.PropertyName))
                    return string.Empty;
                return _searchFieldSortNames[SortState.PropertyName];
            }
        }

        /// <summary>
        /// True unless the state is explicitly descending, so a null state counts as ascending.
        /// </summary>
        protected bool SearchSortDirection => SortState?.SortDirection != ListSortDirection.Descending;

        #endregion Properties

        #region Search

        /// <summary>
        /// Keeps the parameters of a registered search so RestartSearch can reissue it, and its id
        /// so incoming results can be matched to it.
        /// </summary>
        protected class ActiveSearch
        {
            public ActiveSearch(Guid id, string searchString, List<string> contextSearchStrings, string typeFilter, IReadOnlyList<SortCriterion> sortCriteria)
            {
                Id = id;
                SearchString = searchString;
                // A null context list is stored as an empty list, so a restart never passes null
                // on.
                ContextSearchStrings = contextSearchStrings ?? new List<string>();
                TypeFilter = typeFilter;
                SortCriteria = sortCriteria;
            }

            public Guid Id { get; }

            public string SearchString { get; }

            public List<string> ContextSearchStrings { get; }

            public string TypeFilter { get; }

            public IReadOnlyList<SortCriterion> SortCriteria { get; private set; }

            /// <summary>
            /// Page limit the search was started with; load-more adds it to the next page size.
            /// </summary>
            public int MaxResults { get; set; }
        }

        protected ActiveSearch _attributesSearch;
        protected ActiveSearch _filesSearch;
        /// <summary>
        /// Each flag is true when that search reported fewer ids than its total; CanLoadMoreObjects
        /// is the OR of the two.
        /// </summary>
        private bool _canLoadMoreObjects;
        private bool _canLoadMoreFiles;
        /// <summary>
        /// Ids that ReloadChildren shows: attribute hits plus the latest file hits.
        /// </summary>
        protected HashSet<Guid> _searchResult = new HashSet<Guid>();
        protected HashSet<Guid> _fileSearchResult = new HashSet<Guid>();

        private SortStateS _sortState;

        protected readonly SortedTreeNodesCollection<NodeViewModel> _children;
        protected readonly NodeViewModelChildrenLoader _childrenLoader;

        /// <summary>
        /// The repository calls this for attribute results, and a dispatching listener calls it for
        /// file results. totalResults is the full count on the server, while found holds at most
        /// one page.
        /// </summary>
        public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults, SearchResultKind searchResultsKind)
        {
            // Results from any search other than the current attributes or files search are
            // dropped; if neither search exists, results are accepted whatever their id.
            if ((_attributesSearch != null || _filesSearch != null) && _attributesSearch?.Id != searchDefinitionId && _filesSearch?.Id != searchDefinitionId)
                return;

            // For file results, a total of -1 means the content search service is unavailable: a
            // warning balloon is shown and the current results are kept.
            if (searchResultsKind == SearchResultKind.Files)
            {
                if (totalResults == -1)
                {
                    _dialogService.ShowBaloon(Welletec.Pilot.ProjectionsRepository.Properties.Resources.ProjectFilesWarnigTitle,
                        string.Format(Resources.GeometrySearchServiceIsnotAvaliable,
                            VisualElements.Tools.ProductNames.PilotTextSearchService), BalloonIcon.Warning);
                    return;
                }

                // A total of zero only adds an info balloon; the empty set is still merged below.
                if (totalResults == 0)
                    _dialogService.ShowBaloon(Welletec.Pilot.ProjectionsRepository.Properties.Resources.ProjectFilesWarnigTitle,
                        "Поиск по файлам не дал результатов.", BalloonIcon.Info);

                // Without an attributes search the set holds only file hits, so it is cleared;
                // otherwise file ids are added on top of the attribute ids.
                if (_attributesSearch == null)
                    _searchResult.Clear();
                _fileSearchResult = new HashSet<Guid>(found ?? new HashSet<Guid>());
                _searchResult.UnionWith(_fileSearchResult);
                // For example, 250 found out of 900 sets this to true, and 900 out of 900 sets it
                // to false.
                _canLoadMoreFiles = found != null && found.Count() < totalResults;
            }
            else
            {
                // Attribute results replace the whole set, then the last file results are merged
                // back in if a files search exists.
                _searchResult = new HashSet<Guid>(found ?? new Guid[] { });
                if (_filesSearch != null)
                    _searchResult.UnionWith(_fileSearchResult);
                _canLoadMoreObjects = found != null && found.Count() < totalResults;
            }
            CanLoadMoreObjects = _canLoadMoreFiles || _canLoadMoreObjects;

            // Children are reloaded only while the node is expanded; on expansion,
            // OnShowChildrenChanged restarts the search.
            if (ShowChildren)
                ReloadChildren();
        }

        /// <summary>
        /// Compares result ids with the ids of the current object children. Example: children {A,B}
        /// and results {B,C} remove A (only when IsSearchRefreshable) and pass C to the loader,
        /// whose ChildrenLoaded then adds the node.
        /// </summary>
        public override void ReloadChildren()
        {
            // Updates the message first, so an empty result shows its hint even when nothing needs
            // loading.
            InvalidateNotificationMessage();

            var foundObjects = _searchResult.ToList();

            var children = _children.OfType<IObjectNodeViewModel>().ToList();
            var childrenIds = children.Select(d => d.StorageItem.Id).ToList();

            var deleted = childrenIds.Except(foundObjects).ToList();
            var toLoad = foundObjects.Except(childrenIds).ToList();

            if (IsSearchRefreshable)
                foreach (var obj in children.Where(d => deleted.Contains(d.StorageItem.Id)).ToList())
                    _children.Remove((NodeViewModel)obj);

            if (toLoad.Count > 0)
                _childrenLoader.LoadChildren(toLoad);
        }

        /// <summary>
        /// Strings of 23 characters or fewer are rejected without decoding, and any exception while
        /// decoding also gives false with a null result. The first item is the object id; the other
        /// two are later passed on as the version to select.
        /// </summary>
        public static bool TryParseBarcodeLink(string barcodeString, out Tuple<Guid,long?,short?> result)
        {
            result = null;
            try
            {
                if (barcodeString.Length <= 23)
                    return false;
                result = Base64.DecodeDocumentLink(barcodeString);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// When true, closing the node unregisters the search but keeps its parameters, so
        /// reopening runs it again.
        /// </summary>
        protected virtual bool KeepSearchRequestWhenClosed => true;

        /// <summary>
        /// Expanding restarts with an empty request, which reuses the stored parameters; collapsing
        /// stops the search.
        /// </summary>
        protected override void OnShowChildrenChanged()
        {
            base.OnShowChildrenChanged();

            if (ShowChildren)
                RestartSearch(SearchRequest.Empty);
            else
                StopSearch(KeepSearchRequestWhenClosed);
        }

        protected virtual int ResultsPageSize => 250;

        /// <summary>
        /// Either search may be skipped: the attributes search when GetSearchDefinition returns
        /// null, the files search when filesSearchString is empty or also yields null. The
        /// attributes search reports to this instance directly, and the files search reports
        /// through a listener that dispatches to the UI thread.
        /// </summary>
        protected void StartSearch(
            string objectsSearchString,
            string filesSearchString,
            List<string> contextSearchStrings, 
            string typeFilter, 
            int maxResultsCount,
            bool isContextSearch, 
            IReadOnlyList<SortCriterion> sortCriteria)
        {
            var searchDefinition = GetSearchDefinition(objectsSearchString, contextSearchStrings, typeFilter, maxResultsCount, isContextSearch, sortCriteria);
            if (searchDefinition != null)
            {
                // Throws while a search is still recorded; RestartSearch forgets both searches
                // before calling this.
                if (_attributesSearch != null)
                    throw new InvalidOperationException("Search is already started");

                _contextWrapper.GetRepository().AddSearch(searchDefinition, this);
                _attributesSearch = new ActiveSearch(searchDefinition.Id, objectsSearchString, contextSearchStrings, typeFilter, sortCriteria)
                {
                    MaxResults = maxResultsCount,
                };
            }

            var filesSearchDefinition = !string.IsNullOrEmpty(filesSearchString) ?
                GetSearchDefinition(filesSearchString, contextSearchStrings, typeFilter, maxResultsCount, isContextSearch, sortCriteria) : null;
            if (filesSearchDefinition != null)
            {
                if (_filesSearch != null)
                    throw new InvalidOperationException("Search is already started");

                _contextWrapper.GetRepository().ContentSearch(filesSearchDefinition, new DispatchingSearchListener(_dialogService.UiThreadDispatcher, this));

                _filesSearch = new ActiveSearch(filesSearchDefinition.Id, filesSearchString, contextSearchStrings, typeFilter, sortCriteria)
                {
                    MaxResults = maxResultsCount,
                };
            }

            // Explicit criteria replace the children's comparers. User states for comparing are
            // read through UserStateByIdsCache with the repository's current metadata whenever a
            // comparer asks for them.
            if (sortCriteria != null)
            {
                var repository = _contextWrapper.GetRepository();
                var comps = sortCriteria.Select(x => (IComparer<NodeViewModel>)new SortCriterionComparer(x, (Func<IReadOnlyDictionary<Guid, INUserState>>)(() => {                  
                    return UserStateByIdsCache.GetUserStates(repository.GetMetadata()); 
                }))).ToList();
                _children.SetSortComparers(comps);
            }
        }

        /// <summary>
        /// Only the attributes search is unregistered from the repository here. With
        /// keepCurrentSearchRequest both records stay, so the next restart reuses their parameters.
        /// </summary>
        protected void StopSearch(bool keepCurrentSearchRequest)
        {
            if (_attributesSearch != null)
                _contextWrapper.GetRepository().RemoveSearch(_attributesSearch.Id);

            if (!keepCurrentSearchRequest)
            {
                _filesSearch = null;
                _attributesSearch = null;
            }
        }

        /// <summary>
        /// Unless startNewSearch is set, the stored searches override the request, so
        /// SearchRequest.Empty means "repeat the current search". The files search is read last, so
        /// its context strings, type filter and sort win over those of the attributes search.
        /// </summary>
        protected void RestartSearch(SearchRequest searchRequest, bool startNewSearch = false, bool incrementPageSize = false)
        {
            var pageSize = ResultsPageSize;
            string objectsSearchString = searchRequest.SearchString;
            string filesSearchString = searchRequest.FileSearchString;
            var contextSearchStrings = searchRequest.ContextSearchStrings;
            var typeFilter = searchRequest.TypeFilter;
            var sortCriteria = searchRequest.SortCriteria;
            if (!startNewSearch)
            {
                if (_attributesSearch != null)
                {
                    objectsSearchString = _attributesSearch.SearchString;
                    contextSearchStrings = _attributesSearch.ContextSearchStrings;
                    typeFilter = _attributesSearch.TypeFilter;
                    sortCriteria = _attributesSearch.SortCriteria;
                    // Page size grows by one page on top of the previous limit, for example 250 +
                    // 250 = 500 on the first load-more, or by the files search's limit when only
                    // that search exists.
                    if (incrementPageSize)
                        pageSize += _attributesSearch.MaxResults;
                }

                if (_filesSearch != null)
                {
                    filesSearchString = _filesSearch.SearchString;
                    contextSearchStrings = _filesSearch.ContextSearchStrings;
                    typeFilter = _filesSearch.TypeFilter;
                    sortCriteria = _filesSearch.SortCriteria;
                    if (incrementPageSize && _attributesSearch == null)
                        pageSize += _filesSearch.MaxResults;
                
                }

            }

            // Both searches are forgotten here, so the StartSearch call below cannot hit its
            // "already started" check.
            StopSearch(false);

            // A new search drops every child at once. A plain restart keeps the children, and
            // ReloadChildren later removes or adds by id.
            if (startNewSearch)
                foreach(var child in _children.ToList())
                _children.Remove(child);

            StartSearch(objectsSearchString, filesSearchString, contextSearchStrings, typeFilter, pageSize, searchRequest.IsContextSearch, sortCriteria);
        }

        protected override void LoadMoreObjects()
        {
            if (!CanLoadMoreObjects)
                return;

            // Cleared at once, so repeated requests do nothing until results arrive and
            // UpdateSearchResult recomputes the flag.
            CanLoadMoreObjects = false;
            IsLoading = true;

            RestartSearch(SearchRequest.Empty, incrementPageSize: true);
        }

        /// <summary>
        /// Returning null skips that search; an implementation may load objects itself instead, as
        /// the barcode case does.
        /// </summary>
        protected abstract DSearchDefinition GetSearchDefinition(
            string searchString,
            List<string> contextSearchStrings,
            string typeFilter,
            int maxResultsCount,
            bool isContextSearch,
            IReadOnlyList<SortCriterion> sortCriteria);

        protected abstract string GetEmptySearchResultMessageText();

        /// <summary>
        /// Shows the empty-result text when an attributes search returned nothing, or when every
        /// loaded object child has no access; showing it also turns the loading indicator off.
        /// </summary>
        private void InvalidateNotificationMessage()
        {
            var children = _children.OfType<IObjectNodeViewModel>().ToList();
            if ((_attributesSearch != null && _searchResult != null && !_searchResult.Any()) || (children.Any() && children.All(m => m.AccessLevel == AccessLevel.None)))
            {
                IsLoading = false;
                NotificationMessage = GetEmptySearchResultMessageText();
            }
            else
                NotificationMessage = null;
        }

        #endregion Search

        #region IChildrenLoaderListener

        void IChildrenLoaderListener.CancelLoadChildren(IEnumerable<Guid> ids)
        {}

        void IChildrenLoaderListener.ChildrenLoaded(IEnumerable<IObject> loadedChildren, bool allLoaded)
        {
            var loaded = new List<NodeViewModel>();
            // In barcode mode the children are replaced by the first loaded object, with its
            // versions panel shown, after the barcode service is told which version to select.
            if (_isBarcodeSearch)
            {
                var object2Show = loadedChildren.FirstOrDefault();
                if (object2Show != null)
                    _barcodeSearchService.SetSearchSelectedVersion(object2Show.Id,_searchVersionToShow);
                _children.Clear();

                if (CreateNode(object2Show) is ObjectNodeViewModel node)
                {
                    node.ObjectVersionsViewModel.IsVisible = true;
                    _children.Add(node);
                    loaded.Add(node);
                }
            }
            else
            {
                // Objects that left the result set while loading are skipped. Hidden nodes are not
                // added but are still reported in loaded.
                var newNodes = loadedChildren.Where(child => _searchResult.Contains(child.Id)).Select(child => CreateNode(child)).ToList();
                foreach (var node in newNodes)
                    if (node.IsVisible)
                        _children.Add(node);
                loaded.AddRange(newNodes);
            }
            InvalidateNotificationMessage();

            // The loading indicator stays on until the loader reports that everything has loaded.
            IsLoading = !allLoaded;
            OnChildrenLoaded(loaded);
        }

        #endregion IChildrenLoaderListener

        /// <summary>
        /// Stores the new state in the sorting service under NavigationId, then starts a fresh
        /// search so the server returns results in the new order.
        /// </summary>
        private void ApplySortState(SortStateS newSort)
        {
            _sortState = newSort;
            _nodeSortingService.SetNodeSortState(NavigationId, newSort.SortDirection, newSort.PropertyName);
            RestartSearch(SearchRequest.Empty, true);
        }

        /// <summary>
        /// Listener callback for the sorting-service subscription: it reorders the existing
        /// children locally and raises the change without searching again.
        /// </summary>
        public void Sort(NodeSortStateS state)
        {
            _sortState = new SortStateS(state.PropertyName, state.SortDirection);
            _children.SetSortComparer(new NodeViewModelComparer(_sortState, true));
            NotifyOfPropertyChange(nameof(SortState));
        }
    }
}
