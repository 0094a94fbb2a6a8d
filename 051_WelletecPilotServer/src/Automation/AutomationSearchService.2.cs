/*
 * Runs a query built by automation code against the object search index and returns the ids it
 * finds.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Search;

namespace Welletec.Pilot.Server.Automation
{
    class AutomationSearchService : IAutomationSearchService
    {
        private readonly IObjectSearchIndex _searchIndex;
        public AutomationSearchService(IObjectSearchIndex searchIndex)
        {
            // A null index is rejected at construction, so Search can use the field without
            // checking it.
            _searchIndex = searchIndex ?? throw new ArgumentNullException(nameof(searchIndex));
        }

        /// <summary>
        /// By default, the result size is not limited.
        /// </summary>
        public IEnumerable<Guid> Search(IQueryBuilder queryBuilder, int maxResults = int.MaxValue)
        {
            // Build yields the query string and an optional type filter.
            var (query, filter) = queryBuilder.Build();
            var request = new DSearchRequest
            {
                SearchString = query,
                SearchKind = SearchKind.Custom,
                MaxResults = maxResults,
                TypeFilter = filter ?? "documents"
            };
            // A custom request with no person: the custom criteria, in index order, with no access check.
            var searchObjects = new CustomRefreshableSearchCriteria(request, SortFactory.IndexOrder);
            return searchObjects.Run(_searchIndex);
        }

    }
}
