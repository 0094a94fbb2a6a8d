using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.DataProvider.Data;
using Welletec.Pilot.Bim.DataProvider.Search;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.Search;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.Searchers;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;

namespace Welletec.Pilot.BimViewer.SDK.Search
{
    /// <summary>
    /// A search over the unpacked indexes of some model parts, as ModelSearchManager hands it to
    /// add-ons; disposing it closes the indexes and deletes the unpacked files. SearchEx (the viewer's
    /// search panel) runs a search set with its clash journal and search set references through
    /// 034's SearchSetExecutor over the same indexes.
    /// </summary>
    internal class ModelSearchService : IModelSearchServiceEx
    {
        private readonly IModelSearchIndexReader _reader;
        private readonly ISearchIndexStorage _indexStorage;
        private readonly ISearchSetExecutor _searchSetExecutor;

        public ModelSearchService(IModelSearchIndexReader reader, ISearchIndexStorage indexStorage,
            ICollisionSearchService collisionSearchService, ISearchSetReferencesSolver searchSetReferencesSolver)
        {
            _reader = reader;
            _indexStorage = indexStorage;
            _searchSetExecutor = new SearchSetExecutor(reader, collisionSearchService, searchSetReferencesSolver);
        }

        public HashSet<IfcNodeId> SearchEx(SearchSetStateEx searchRequest, IReadOnlyCollection<Guid> modelPartIdsToSearchIn, int searchResultCount)
        {
            return _searchSetExecutor.GetSearchRequestResult(searchRequest, modelPartIdsToSearchIn, searchResultCount);
        }

        public IEnumerable<IModelElementId> Search(SearchSetState searchSetState, int n)
        {
            return _reader.Search(searchSetState, n).Select(x => new ModelElementId(x.ModelPartId, x.GlobalIdReadable)).ToList();
        }

        public IReadOnlyCollection<ModelSearchProperty> GetSearchProperties()
        {
            return ((IModelSearchPropertiesProvider)_reader).GetSearchProperties();
        }

        public IReadOnlyDictionary<Guid, IEnumerable<ModelSearchProperty>> GetSearchPropertiesByModelParts(IEnumerable<Guid> modelPartIds)
        {
            return ((IModelSearchPropertiesProvider)_reader).GetSearchPropertiesByModelParts(modelPartIds);
        }

        public void Dispose()
        {
            _reader.Dispose();
            _indexStorage.Dispose();
        }
    }
}
