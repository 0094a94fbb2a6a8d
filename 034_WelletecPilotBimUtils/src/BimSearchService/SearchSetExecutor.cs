/*
 * Evaluates a search set into a set of IfcNodeId values by merging up to three sources: a model
 * index search over the set's own conditions, collision journal searches, and the results already
 * computed for other search sets it references. GetSearchRequestResult first validates the request
 * and asks the references solver for every search set it depends on. It then appends the request
 * itself last and runs GetSearchSetResult on each set in turn. All of these calls share one
 * dictionary keyed by search set Id, so each set can read the results of the sets it references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK.Searchers;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.BimUtils.BimSearchService
{
    public class SearchSetExecutor : ISearchSetExecutor
    {
        private readonly IModelSearchIndexReader _modelIndexReader;
        private readonly ICollisionSearchService _collisionSearchService;
        private readonly ISearchSetReferencesSolver _searchSetReferencesSolver;

        public SearchSetExecutor(IModelSearchIndexReader modelIndexReader, ICollisionSearchService collisionSearchService, ISearchSetReferencesSolver searchSetReferencesSolver)
        {
            _modelIndexReader = modelIndexReader;
            _collisionSearchService = collisionSearchService;
            _searchSetReferencesSolver = searchSetReferencesSolver;
        }


        /// <summary>
        /// Computes one search set and stores the result in executionResultsDict under its Id. The
        /// first source that applies seeds the result, and each later source is combined into it.
        /// With an And root, index hits {A, B} and a collision result {B, C} leave {B}; with any
        /// other operator they give {A, B, C}.
        /// </summary>
        public void GetSearchSetResult(int maxCount, SearchSetStateEx searchSetStateEx,
            Dictionary<Guid, HashSet<IfcNodeId>> executionResultsDict, IReadOnlyCollection<Guid> modelPartIdsToSearchIn = null)
        {
            // Each Id is computed only once per dictionary, and this check fails before any search
            // runs. Without it, the Add at the end would throw only after all searches had been
            // done.
            if (executionResultsDict.ContainsKey(searchSetStateEx.Id))
            {
                throw new ArgumentException("the result for searchSetStateEx must not be calculated yet");
            }

            var searchSetState = searchSetStateEx.SearchSetState;
            var collisionJournalExpressionReferences = searchSetStateEx.CollisionJournalReferencesState;
            var searchSetExpressionReferences = searchSetStateEx.SearchSetReferencesState;
            HashSet<IfcNodeId> result = null;

            // The index is queried only when the set has its own conditions. maxCount limits this
            // query alone, so collision or reference results joined by union can push the final
            // count past it.
            if (searchSetState != null && searchSetState.RootGroup.Items.Any())
            {
                result = _modelIndexReader.Search(searchSetState, modelPartIdsToSearchIn, maxCount)
                    .Select(modelSearchRes => new IfcNodeId(modelSearchRes.GlobalIdReadable, modelSearchRes.ModelPartId)).AsHashSet();          
            }

            if (collisionJournalExpressionReferences.Any())
            {
                IEnumerable<CollisionSearchSetExpressionState> restCollisionJournalReferences = collisionJournalExpressionReferences;
                // When there is no index result, the first collision reference seeds the set and
                // is skipped in the loop, so it is not combined with itself.
                if (result == null)
                {
                    result = _collisionSearchService.Search(collisionJournalExpressionReferences[0].Value);
                    restCollisionJournalReferences = collisionJournalExpressionReferences.Skip(1);
                }

                foreach (var collisionJournalReference in restCollisionJournalReferences)
                {
                    var currentCollisionSearchResult = _collisionSearchService.Search(collisionJournalReference.Value);
                    // A null searchSetState means there are no own conditions, and the sources are
                    // then combined by union.
                    if (searchSetState != null && searchSetState.RootGroup.GroupingOperator == SearchSetLogicalOperator.And)
                    {
                        result.IntersectWith(currentCollisionSearchResult);
                    }
                    else
                    {
                        result.UnionWith(currentCollisionSearchResult);
                    }
                }
            }

            if (searchSetExpressionReferences.Any())
            {
                IEnumerable<SearchSetReferenceExpressionState> restSearchSetReferences = searchSetExpressionReferences;
                if (result == null)
                {
                    // Referenced sets must already be in the dictionary, which the dependency
                    // order built in GetSearchRequestResult provides. A missing entry means that
                    // order was not followed.
                    if (!executionResultsDict.ContainsKey(searchSetExpressionReferences[0].Value))
                    {
                        throw new InvalidOperationException($"Results for {searchSetExpressionReferences[0].Name} must be already calculated");
                    }
                    // The referenced result is copied so that the IntersectWith and UnionWith
                    // calls below do not alter the stored result of the referenced set.
                    result = new HashSet<IfcNodeId>(executionResultsDict[searchSetExpressionReferences[0].Value]);
                    restSearchSetReferences = searchSetExpressionReferences.Skip(1);
                }
                foreach (var searchSetReference in restSearchSetReferences)
                {
                    if (!executionResultsDict.ContainsKey(searchSetReference.Value))
                    {
                        throw new InvalidOperationException($"Results for {searchSetReference.Name} must be already calculated");
                    }
                    var currentReferenceResult = executionResultsDict[searchSetReference.Value];
                    if (searchSetState != null && searchSetState.RootGroup.GroupingOperator == SearchSetLogicalOperator.And)
                    {
                        result.IntersectWith(currentReferenceResult);
                    }
                    else
                    {
                        result.UnionWith(currentReferenceResult);
                    }
                }
            }
            executionResultsDict.Add(searchSetStateEx.Id, result);

        }

        public HashSet<IfcNodeId> GetSearchRequestResult(SearchSetStateEx searchRequest,
            IReadOnlyCollection<Guid> modelPartIdsToSearchIn, int searchResultCount)
        {
            if (!SearchSetsUtils.IsSearchSetValid(searchRequest))
            {
                throw new ResolveReferencesException(ResolveReferencesErrorType.SearchSetInvalid, null);
            }

            // The solver fills this list. On failure, its error type and faulty reference are
            // wrapped in a ResolveReferencesException.
            var usedReferences = new List<SearchSetStateEx>();
            if (!_searchSetReferencesSolver.TryResolveReferences(searchRequest.Id, 
                searchRequest.SearchSetReferencesState, usedReferences, out var errorType, out var faultyRef))
            {
                throw new ResolveReferencesException(errorType, faultyRef);
            }

            // The request goes last because it may depend on any set in the list.
            usedReferences.Add(searchRequest);

            var requestResult = new Dictionary<Guid, HashSet<IfcNodeId>>();

            foreach (var state in usedReferences) //uses guaranteed topological order of requests by dependence
            {
                GetSearchSetResult(searchResultCount, state, requestResult, modelPartIdsToSearchIn);
            }

            // Only the request's own entry is returned; the intermediate results of its references
            // are discarded with the local dictionary.
            return requestResult[searchRequest.Id];
        }



    }
}
