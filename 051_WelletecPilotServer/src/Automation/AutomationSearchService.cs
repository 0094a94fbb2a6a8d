/*
 * Answers automation searches with object Guids from the search index. The query builder yields a
 * search string and a type filter, which become a deep DSearchRequest. A null filter falls back to
 * "documents", and maxResults defaults to int.MaxValue.
 */
using System;
using Welletec.Pilot.Core.Search;
using System.Collections.Generic;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Automation
{
    class AutomationSearchService : IAutomationSearchService
    {
        private readonly IObjectSearchIndex _searchIndex;

        public AutomationSearchService(IObjectSearchIndex searchIndex)
        {
            if (searchIndex == null) throw new ArgumentNullException(nameof(searchIndex));
            _searchIndex = searchIndex;
        }

        public IEnumerable<Guid> Search(IQueryBuilder queryBuilder, int maxResults = int.MaxValue)
        {
            (string searchString, string typeFilter) = queryBuilder.Build();
            var searchRequest = new DSearchRequest
            {
                SearchString = searchString, SearchKind = SearchKind.Deep, MaxResults = maxResults,
                TypeFilter = typeFilter ?? "documents"
            };
            // The criteria run directly on the index given to the constructor, which rejects null.
            var criteria = new SearchCriteriaFactory(null).Create(searchRequest, null, IndexOrderSortFactory.Instance);
            return criteria.Run(_searchIndex);
        }
    }
}
