/*
 * Adds a result count to a search-results node. After a reload, and after each batch of children
 * loads, the count is read from Children. The Title change is then raised so the title shows the
 * count, and the empty-result message is set when there are no results.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls
{
    internal class SearchResultsTreeViewModel : SearchResultsViewModel
    {
        /// <summary>
        /// Stays null until the first reload or load, and while it is null the title has no count
        /// suffix.
        /// </summary>
        private long? _searchResultsCount;

        public SearchResultsTreeViewModel(IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            INodeSortingService nodeSortingService,
            Guid searchContextObjectId,
            string title = null)
            : base(viewModelContext,
                  nodeFactory,
                  behaviorFactory,
                  viewProperties,
                  nodeSortingService,
                  searchContextObjectId,
                  title)
        { }

        /// <summary>
        /// For example, a base title "Search" with 12 children becomes "Search - 12".
        /// </summary>
        public override string Title => _searchResultsCount == null
           ? base.Title
           : $"{base.Title} - {_searchResultsCount.Value}";

        public override void ReloadChildren()
        {
            base.ReloadChildren();
            InvalidateSearchResultCount();
        }

        protected override void OnChildrenLoaded(IList<NodeViewModel> loaded)
        {
            base.OnChildrenLoaded(loaded);
            InvalidateSearchResultCount();
        }

        private void InvalidateSearchResultCount()
        {
            _searchResultsCount = Children?.Count;
            NotifyOfPropertyChange("Title");
            // Comparing a null count with > 0 is false, so a null Children also shows the
            // empty-result message.
            NotificationMessage = _searchResultsCount > 0 ? null : GetEmptySearchResultMessageText();
        }
    }
}
