/*
 * Reads search-set state from objects held by the injected data source. TryGetSearchSetState looks
 * an object up by id, rejects it if missing, in the recycle bin or permanently deleted, and passes
 * the rest to ReadSearchFromObject. That method turns the object's JSON attributes into one
 * SearchSetStateEx. BuildSearchSet reads a single object the same way, or builds a new set that
 * only references several objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.ModelSearchService
{
    public class SearchSetStateProvider : ISearchSetStateProvider
    {
        private readonly IDataSource _dataSource;

        public SearchSetStateProvider(IDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public bool TryGetSearchSetState(Guid searchSetId, out SearchSetStateEx result)
        {
            // Setting result to null first means a false return always leaves the out value null.
            result = null;
            var searchSetObject = _dataSource.GetObject(searchSetId);
            if (searchSetObject == null || searchSetObject.StateInfo.State == ObjectState.InRecycleBin || searchSetObject.StateInfo.State == ObjectState.DeletedPermanently)
                return false;
            result = ReadSearchFromObject(searchSetObject);

            return true;
        }

        public static SearchSetStateEx ReadSearchFromObject(INObject source)
        {
            // Unlike the next two attributes, the search request is read without a presence check.
            var jsonRequest = source.Attributes[Bim.Search.SDK.AttributeNames.SearchRequest].ToString();
            var request = SearchSetsUtils.SearchSetSerializer.DeserializeFromJson(jsonRequest);

            // The collision and reference attributes are optional: when one is absent, ?. passes
            // null to its deserializer.
            source.Attributes.TryGetValue("collisionSearchRequest", out var jsonCollisionRequest);
            var collisions = SearchSetsUtils.DeserializeCollisionJournals(jsonCollisionRequest?.ToString());

            source.Attributes.TryGetValue("searchSetReference", out var jsonReferenceRequest);
            var references = SearchSetsUtils.DeserializeSearchSetReferences(jsonReferenceRequest?.ToString());

            return new SearchSetStateEx(source.Id,
                request,
                collisions,
                references);
        }

        public static SearchSetStateEx BuildSearchSet(List<INObject> sources)
        {
            // A single source keeps its own stored request, collisions and references instead of
            // being wrapped as a reference.
            if (sources.Count == 1)
                return ReadSearchFromObject(sources[0]);

            // Each source becomes one reference, by id and name, with SequenceNumber -1. For
            // example, three objects give three references.
            var references = sources.Select(
                ss => new SearchSetReferenceExpressionState { Value = ss.Id, Name = ss.GetObjectName(), SequenceNumber = -1 })
                .ToList();

            // The combined set has an empty id, an empty And root group and no collisions, so its
            // content comes only from the references.
            return new SearchSetStateEx(
                Guid.Empty,
                new Bim.Search.SDK.Serialization.SearchSetState
                {
                    RootGroup = new Bim.Search.SDK.Serialization.SearchSetGroupState
                    {
                        GroupingOperator = Bim.Search.SDK.Serialization.SearchSetLogicalOperator.And,
                    },
                },
                new List<CollisionSearchSetExpressionState>(),
                references);
        }
    }
}
