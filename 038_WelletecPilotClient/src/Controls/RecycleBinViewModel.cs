/*
 * Lists recycle-bin objects by running a search. Each search is a local query that requires the
 * InRecycleBin state, adds the user's text words and a type filter, and sorts by the base class's
 * sort field and direction. Results start ordered by DeleteDate, newest first. Search restarts the
 * running search only while the node is open. On first use it just sets ShowChildren.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client.Controls
{
    public class RecycleBinViewModel : SearchItemViewModel, IStateItemModel
    {
        /// <summary>
        /// NavigationId returns this fixed id, so every instance of the recycle bin has the same
        /// navigation identity.
        /// </summary>
        private readonly Guid _recylceBinNodeNavigationId = new Guid("6bd5001f-b636-4ea7-b65f-6a5ec7507ce1");

        public RecycleBinViewModel(IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            INodeSortingService nodeSortingService)
            : base(viewModelContext,
                  nodeFactory,
                  behaviorFactory,
                  new NodeViewModelComparer(new SortStateS("DeleteDate", System.ComponentModel.ListSortDirection.Descending), true),
                  viewProperties,
                  nodeSortingService)
        {
            InitSortService();
        }

        public override string Title => Welletec.Pilot.VisualElements.Properties.Resources.RecycleBin;

        protected override bool KeepSearchRequestWhenClosed => false;

        public override ImageSource Icon { get => Icons.Instance.RecycleBinIcon; set { } }

        /// <summary>
        /// Always reports Alive for the bin node itself, whatever state the listed objects are in.
        /// </summary>
        public ObjectState State => ObjectState.Alive;

        protected override bool IsSearchRefreshable => true;

        protected override DSearchDefinition GetSearchDefinition(string searchString, List<string> contextSearchStrings, string typeFilter, int maxResultsCount, bool isContextSearch, IReadOnlyList<SortCriterion> sortCriteria)
        {
            // Sorting comes from the base properties SearchSortFieldName and SearchSortDirection.
            // The sortCriteria, typeFilter and isContextSearch arguments are not read here.
            var sortDefinition = new DSortDefinition { FieldName = SearchSortFieldName, Ascending = SearchSortDirection };
            // Build returns a pair. Item1 goes into the request as the query text and Item2 as its
            // type filter, so the type filter comes from ApplyTypeFilter.
            var query = GetQuery(searchString).Build();
            return new DSearchDefinition(Guid.NewGuid(), new DSearchRequest(query.Item1, SearchKind.Local, maxResultsCount, new List<DSortDefinition> { sortDefinition }, contextSearchStrings, query.Item2));
        }

        public override Guid NavigationId => _recylceBinNodeNavigationId;

        public void Search(SearchRequest searchRequest)
        {
            // While the node is already open, the request restarts the current search with
            // startNewSearch false. When the node is closed, the request is not used and the node
            // is only opened.
            if (ShowChildren)
            {
                RestartSearch(searchRequest, startNewSearch: false);
                return;
            }

            ShowChildren = true;
        }

        private IQueryBuilder GetQuery(string searchString)
        {
            var builder = QueryBuilderFactory.CreateEmptyQueryBuilder();

            // Null or empty text adds no text clause, so the query then matches every recycled
            // object that passes the type filter.
            if (!string.IsNullOrEmpty(searchString))
            {
                ApplySearchString(builder, searchString);
            }

            // Added whatever the text is, so results are always limited to objects in the recycle
            // bin.
            builder.Must(ObjectFields.ObjectState.Be(ObjectState.InRecycleBin));

            ApplyTypeFilter(builder);

            return builder;
        }

        /// <summary>
        /// searchString must not be null, because StartsWith is called on it. Text wrapped in
        /// double quotes, such as "\"annual report\"", becomes one AllText clause with the quotes
        /// kept. Otherwise Split() breaks on whitespace, so "annual report" gives two escaped Must
        /// clauses and both words must match.
        /// </summary>
        internal static void ApplySearchString(IQueryBuilder builder, string searchString)
        {
            if (searchString.StartsWith("\"") && searchString.EndsWith("\""))
            {
                builder.Must(ObjectFields.AllText.Be(searchString));
                return;
            }

            var parts = searchString.Split();
            foreach (var part in parts)
            {
                builder.Must(ObjectFields.AllText.Be(SearchExpressionBase.EscapeKeyword(part)));
            }
        }

        /// <summary>
        /// Virtual so that subclasses can replace or drop the filter. Here results are restricted
        /// to the "documents" type filter.
        /// </summary>
        protected virtual void ApplyTypeFilter(IQueryBuilder builder)
        {
            builder.WithTypeFilter("documents");
        }

        protected override string GetEmptySearchResultMessageText()
        {
            return Resources.EmptyRecycleBinHint;
        }
    }
}
