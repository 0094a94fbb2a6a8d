/*
 * Loads search set states from the modifier backend. TryGetSearchSetState fetches an object by
 * Guid and reports absent, recycled or permanently deleted objects as not found.
 * ReadSearchFromObject parses three attributes: the search request JSON, and the optional
 * collision-journal and search-set reference JSON arrays. BuildSearchSet turns a selection of
 * objects into one state, either the single object's own state or a synthetic set that references
 * all of them.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimUtils.BimSearchService
{
    public class SearchSetStateProvider : ISearchSetStateProvider
    {
        private readonly IModifierBackend _dataSource;

        public SearchSetStateProvider(IModifierBackend dataSource)
        {
            _dataSource = dataSource;
        }

        public bool TryGetSearchSetState(System.Guid searchSetId, out SearchSetStateEx result)
        {
            result = null;
            var searchSetsObject = _dataSource.GetObject(searchSetId);
            if (searchSetsObject == null || searchSetsObject.StateInfo.State == ObjectState.InRecycleBin || searchSetsObject.StateInfo.State == ObjectState.DeletedPermanently)
            {
                return false;
            }

            result = ReadSearchFromObject(searchSetsObject);
            return true;
        }
        
        public static SearchSetStateEx ReadSearchFromObject(INObject source)
        {
            // The search request attribute is read without a presence check, unlike the two
            // optional attributes below.
            var selectionRequest = source.Attributes[AttributeNames.SearchRequest].ToString();
            var searchSetState = SearchSetsUtils.SearchSetSerializer.DeserializeFromJson(selectionRequest);
            // A missing attribute leaves the value null, and the deserializers turn null into an
            // empty list.
            source.Attributes.TryGetValue("collisionSearchRequest", out var collisionSearchRequest);
            var collisionJournalsString = collisionSearchRequest?.ToString();
            var collisionJournalReferencesState = SearchSetsUtils.DeserializeCollisionJournals(collisionJournalsString);
            source.Attributes.TryGetValue("searchSetReference", out var searchSetReference);
            var searchSetReferencesString = searchSetReference?.ToString();
            var searchSetReferencesState = SearchSetsUtils.DeserializeSearchSetReferences(searchSetReferencesString);

            return new SearchSetStateEx(source.Id, searchSetState, collisionJournalReferencesState,
                searchSetReferencesState);
        }
        
        public static SearchSetStateEx BuildSearchSet(List<INObject> sources)
        {
            // A single source keeps its own id, criteria and references unchanged.
            if (sources.Count == 1)
            {
                return ReadSearchFromObject(sources[0]);
            }
            
            // Each source becomes a reference by id and name, with SequenceNumber set to -1.
            var searchSetReferencesState = sources.Select(ss => new SearchSetReferenceExpressionState { Value = ss.Id, Name = ss.GetObjectName(), SequenceNumber = -1}).ToList();

            // The synthetic set has Guid.Empty as its id, no collision journals and a root group
            // that only sets the Or operator. With two sources it holds two references; with none,
            // IsSearchSetValid rejects it because all three parts are empty.
            return new SearchSetStateEx(System.Guid.Empty,
                new SearchSetState{RootGroup = new SearchSetGroupState{GroupingOperator = SearchSetLogicalOperator.Or}},
                new List<CollisionSearchSetExpressionState>(),
                searchSetReferencesState);
        }
    }
}
