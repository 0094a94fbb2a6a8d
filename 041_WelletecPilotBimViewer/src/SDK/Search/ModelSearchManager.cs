using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Bim.DataProvider.Search;
using Welletec.Pilot.Bim.SDK.Search;
using Welletec.Pilot.Bim.Search.SDK.Services;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.BimViewer.Data.DataWrappers;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.SDK.Search
{
    /// <summary>
    /// The model search the plug-in registers for add-ons: the search indexes of a model's parts, or
    /// of the listed parts, each part's zipped index file (".indexzbm2", as the BIM server adds it)
    /// downloaded and unpacked into the indexes cache. A part without an index is left out of the
    /// search. A viewer tab hands its clash journals and search sets for the search panel's references.
    /// </summary>
    public class ModelSearchManager : IModelSearchManager
    {
        private const string IndexFileExtension = ".indexzbm2";
        private readonly IObjectsRepository _repository;
        private readonly IFileProvider _fileProvider;
        private readonly ICollisionSearchService _collisionSearchService;
        private readonly ISearchSetReferencesSolver _searchSetReferencesSolver;

        public ModelSearchManager(IObjectsRepository repository, IFileProvider fileProvider,
            ICollisionSearchService collisionSearchService = null, ISearchSetReferencesSolver searchSetReferencesSolver = null)
        {
            _repository = repository;
            _fileProvider = fileProvider;
            _collisionSearchService = collisionSearchService;
            _searchSetReferencesSolver = searchSetReferencesSolver;
        }

        public async Task<IModelSearchService> GetModelSearchServiceAsync(Guid modelId)
        {
            var model = await _repository.LoadObjectAsync(modelId);
            var modelPartTypes = BimSystemTypeNames.AllModelParts().Select(x => _repository.GetType(x)?.Id).ToList();
            var modelPartsIds = model.TypesByChildren.Where(x => modelPartTypes.Contains(x.Value)).Select(x => x.Key);
            return await GetModelPartsSearchServiceAsync(modelPartsIds);
        }

        public async Task<IModelSearchService> GetModelPartsSearchServiceAsync(IEnumerable<Guid> modelPartsIds)
        {
            var modelParts = await _repository.LoadObjectsAsync(modelPartsIds.Distinct().ToArray());
            var indexStorage = new SearchIndexStorage(new DataFileProvider(_fileProvider));
            var indexFiles = new Dictionary<Guid, string>();
            foreach (var modelPart in modelParts)
            {
                var indexFile = modelPart.ActualFileSnapshot?.Files.FirstOrDefault(x => Path.GetExtension(x.Name) == IndexFileExtension);
                var extracted = indexStorage.ExtractIndexes(modelPart.Id, modelPart.DisplayName, indexFile == null ? null : new DataFile(indexFile));
                if (extracted != null)
                    indexFiles[modelPart.Id] = extracted.FilePath;
            }

            return new ModelSearchService(SearchIndexReaderService.GetSearchIndexService(indexFiles), indexStorage,
                _collisionSearchService, _searchSetReferencesSolver);
        }
    }
}
