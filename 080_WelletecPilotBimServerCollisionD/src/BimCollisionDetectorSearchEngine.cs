/*
 * Combines the search requests stored on one or more objects into one search set, runs it against
 * a model search index, and groups the hits by model part. GetSearchResult calls BuildSearchSet
 * first and then the injected index reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Searchers;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.CollisionDetector;

public class BimCollisionDetectorSearchEngine : IBimCollisionDetectorSearchEngine
{
    private readonly ISearchSetSerializer _searchSetSerialize;
    private readonly IModelSearchIndexReader _searchIndexReader;

    public BimCollisionDetectorSearchEngine(IModelSearchIndexReader modelPartSearchIndex)
    {
        _searchIndexReader = modelPartSearchIndex;
        _searchSetSerialize = new SearchSetSerializer();
    }

    public SearchSetState BuildSearchSet(List<INObject> sources)
    {
        // With a single source, its search set is returned as deserialized, without wrapping its
        // root group.
        if (sources.Count == 1)
        {
            var source = sources.First();
            var searchRequest = source.Attributes[AttributeNames.SearchRequest].ToString();
            return _searchSetSerialize.DeserializeFromJson(searchRequest);
        }

        // With several sources, an element matches if any source's root group matches. An empty
        // list gives an Or group with no items.
        var rootGroup = new SearchSetGroupState
        {
            GroupingOperator = SearchSetLogicalOperator.Or,
            Items = sources.Select(source => _searchSetSerialize.DeserializeFromJson(source.Attributes[AttributeNames.SearchRequest].ToString()).RootGroup)
                .Cast<SearchSetStateItem>()
                .ToList()
        };

        var set = new SearchSetState
        {
            RootGroup = rootGroup
        };
        return set;
    }

    public Dictionary<Guid, HashSet<IfcNodeId>> GetSearchResult(List<INObject> searchSetSource)
    {
        var searchSet = BuildSearchSet(searchSetSource);
        // Passing int.MaxValue as the limit asks the index for every hit.
        var result = _searchIndexReader.Search(searchSet, int.MaxValue);
        
        // Hits are keyed by ModelPartId. For example, three hits, two in part A and one in part B,
        // give two entries holding two node ids and one node id.
        var groups = result.Select(x => new IfcNodeId(x.GlobalIdReadable, x.ModelPartId)).GroupBy(x => x.ModelPartId);
        return groups.ToDictionary(x => x.Key, x => new HashSet<IfcNodeId>(x));
    }
}
