/*
 * Builds search-set trees from JSON stored in the "searchRequest" attribute of INObject sources
 * and runs them against a model search index. GetApplicabilityResult ORs several applicability
 * sets together and searches with the combined set. It resolves each hit to a NodeInfo from a
 * table loaded once in the constructor, and it hands the combined set back through its out
 * parameter. That selection can then be passed to GetSearchResult, which ANDs it with one
 * requirement's set and returns the matching node ids as a set.
 */
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Searchers;

#nullable enable

namespace Welletec.Pilot.BimServer.BimModelChecker
{
    public class BimModelCheckerSearchEngine : IBimModelCheckSearchEngine
    {

        private readonly ISearchSetSerializer _searchSetSerialize;
        private readonly IModelSearchIndexReader _searchIndexReader;

        private readonly INodeInfoIndexReader _infoReader;

        private readonly Dictionary<Guid, NodeInfoCollection> _nodeInfo;

        public BimModelCheckerSearchEngine(IModelSearchIndexReader modelPartSearchIndex, INodeInfoIndexReader infoReader)
        {
            _searchIndexReader = modelPartSearchIndex;
            _infoReader = infoReader;
            _searchSetSerialize = new SearchSetSerializer();
            // Loaded once per instance; GetApplicabilityResult looks up hits here by model part id
            // and then by readable global id.
            _nodeInfo = _infoReader.GetInfo();

        }

        public SearchSetState GetSearchSet(INObject source)
        {
            // The source must carry a "searchRequest" attribute whose string form is a serialized
            // search-set JSON.
            var searchRequest = source.Attributes["searchRequest"].ToString()!;
            return _searchSetSerialize.DeserializeFromJson(searchRequest);
        }

        public SearchSetState GetOrSearchSet(List<INObject> sources)
        {
            // Each source's root group becomes one child of this OR group, so a node matches if
            // any source's set matches. An empty list gives a group with no children.
            var rootGroup = new SearchSetGroupState
            {
                GroupingOperator = SearchSetLogicalOperator.Or,
                Items = new List<SearchSetStateItem>()
            };

            foreach (var source in sources)
            {
                var searchRequest = source.Attributes["searchRequest"].ToString()!;
                var set = _searchSetSerialize.DeserializeFromJson(searchRequest);
                rootGroup.Items.Add(set.RootGroup);
            }

            return new SearchSetState
            {
                RootGroup = rootGroup
            };
        }

        public string GetName(INObject source)
        {
            return source.Attributes["name"].ToString()!;
        }

        private SearchSetState BuildCheck(SearchSetState applicability, SearchSetState requirement)
        {
            // With the two roots as children of an AND group, only nodes matching both the
            // applicability set and the requirement set are found.
            var rootGroup = new SearchSetGroupState
            {
                GroupingOperator = SearchSetLogicalOperator.And,
                Items = new List<SearchSetStateItem?>()
                {
                    applicability.RootGroup,
                    requirement.RootGroup
                }
            };


            return new SearchSetState
            {
                RootGroup = rootGroup
            };

        }

        public HashSet<IfcNodeId> GetSearchResult(SearchSetState selection, INObject requirement)
        {
            var requirementState = GetSearchSet(requirement);
            var checkState = BuildCheck(selection, requirementState);
            // Converting to a HashSet collapses hits that share the same global id and model part
            // id.
            return _searchIndexReader.Search(checkState, int.MaxValue).Select(x =>
                new IfcNodeId(x.GlobalIdReadable, x.ModelPartId)).ToHashSet();
        }

        public List<NodeInfo> GetApplicabilityResult(List<INObject> searchSets, out SearchSetState selection)
        {
            selection = GetOrSearchSet(searchSets);
            // The outer lookup is a Dictionary indexer, so a hit whose model part id is absent
            // from the cached table throws KeyNotFoundException.
            return _searchIndexReader.Search(selection, int.MaxValue)
                .Select(x => _nodeInfo[x.ModelPartId][x.GlobalIdReadable].WithNodeId(new IfcNodeId(x.GlobalIdReadable, x.ModelPartId))).ToList();
        }
    }

    /// <summary>
    /// The applicability parameter of GetSearchResult takes the selection produced through the out
    /// parameter of GetApplicabilityResult.
    /// </summary>
    public interface IBimModelCheckSearchEngine
    {
        SearchSetState GetSearchSet(INObject source);

        SearchSetState GetOrSearchSet(List<INObject> sources);

        string GetName(INObject source);

        List<NodeInfo> GetApplicabilityResult(List<INObject> searchSets, out SearchSetState selection);

        HashSet<IfcNodeId> GetSearchResult(SearchSetState applicability, INObject requirement);
    }
}
