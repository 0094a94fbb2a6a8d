/*
 * Search-results node that turns a search request into an object search definition. A barcode link
 * is handled instead by loading the single linked object directly. Search starts a fresh search
 * while the node is expanded, stops it for an empty request, or only expands the node, whose
 * expansion handler then starts the search. A context search is narrowed by appending a clause
 * that the object's context equals the context object. The sort comes from explicit criteria or
 * from the current sort state.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Client.Barcode;
using Welletec.Pilot.Client.Controls.ObjContextMenu;

namespace Welletec.Pilot.Client.Controls
{
    class SearchResultsViewModel : SearchItemViewModel, IStateItemModel, INavigationAwareNode<Guid>
    {
        /// <summary>
        /// Generated once per process and shared by every instance, so all instances keep their
        /// sort state in the sorting service under the same id.
        /// </summary>
        public static Guid SearchResultNavigationId = Guid.NewGuid();
        private readonly Guid _searchContextObjectId;
        private readonly string _title;

        public SearchResultsViewModel(
            IViewModelContext viewModelContext, 
            INodeViewModelFactory nodeFactory, 
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties, 
            INodeSortingService nodeSortingService, 
            Guid searchContextObjectId, 
            string title = null, 
            IObjectsViewNavigationProvider navigationProvider = null)
            : base(viewModelContext, nodeFactory, behaviorFactory, new NodeViewModelComparer(new SortStateS(nameof(IObjectNodeViewModel.Created), ListSortDirection.Ascending), true), viewProperties, nodeSortingService)
        {
            _searchContextObjectId = searchContextObjectId;
            _title = title;
            _navigationProvider = navigationProvider;

            // Called after the fields are set, since it subscribes under NavigationId and reads
            // the stored sort state.
            InitSortService();
        }

        /// <summary>
        /// When collapsed, the request itself is not used: expanding triggers RestartSearch with an
        /// empty request, which reuses any stored search.
        /// </summary>
        public void Search(SearchRequest searchRequest)
        {
            if (ShowChildren)
            {
                if (searchRequest.IsEmpty)
                    StopSearch(false);
                else
                    RestartSearch(searchRequest, true);
            }
            else
                ShowChildren = true;
        }

        #region Overrides

        public override Guid NavigationId => SearchResultNavigationId;
        public override bool HasChildren => true;

        public override ImageSource Icon { get => Theme.Icons.Instance.LoupeIcon; set {} }

        public override bool ChildrenSupportNavigate => true;

        public override string Title => _title ?? Resources.SearchResultsNode;

        public ObjectState State => ObjectState.Alive;

        protected override DSearchDefinition GetSearchDefinition(
            string searchString,
            List<string> contextSearchStrings,
            string typeFilter,
            int maxSearchResult,
            bool isContextSearch,
            IReadOnlyList<SortCriterion> sortCriteria)
        {
            // An empty string registers no attributes search.
            if (string.IsNullOrEmpty(searchString))
                return null;

            // A barcode link replaces the query: the result set holds only the linked id, the
            // version is kept for ChildrenLoaded, and the object is loaded directly. Returning
            // null means no search is registered.
            if (TryParseBarcodeLink(searchString, out var result))
            {
                _searchResult = new HashSet<Guid>{ result.Item1};
                _searchVersionToShow = new Tuple<long?, short?>(result.Item2, result.Item3);
                _isBarcodeSearch = true;
                _childrenLoader.LoadChildren(result.Item1);
                return null;
            }
            _isBarcodeSearch = false;
            // Context filtering applies only to a context search whose context object is neither
            // empty nor the root.
            if (isContextSearch && _searchContextObjectId != Guid.Empty && _searchContextObjectId != DObject.RootId)
            {
                var qb = QueryBuilderFactory.CreateEmptyQueryBuilder();
                qb.Must(ObjectFields.Context.Be(_searchContextObjectId));
                searchString = $"{searchString} {qb}";
            }
            // Without explicit criteria, a single sort definition is built from the current sort
            // state; an unmapped property gives an empty field name.
            var sort = sortCriteria == null ? 
                new List<DSortDefinition> { new DSortDefinition { FieldName = SearchSortFieldName, Ascending = SearchSortDirection } }
                : sortCriteria.Select(x => SortCriteriaConverter.ToSortDefinition(x)).ToList();
            var request = new DSearchRequest(searchString, SearchKind.Objects, maxSearchResult, sort, contextSearchStrings, typeFilter);
            // Each definition gets a new id, which UpdateSearchResult uses to accept only results
            // from the current searches.
            return new DSearchDefinition(Guid.NewGuid(), request);
        }

        protected override string GetEmptySearchResultMessageText()
        {
            return Resources.EmptySmaryFolderHint;
        }

        #endregion
    }
}
