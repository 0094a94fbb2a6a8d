/*
 * Imports an exported conditions set into a project object, recreating its search sets, collision
 * journals and analytic schemas under the three matching folders among that object's children.
 * Search sets and journals are first flattened into CreationData lists by PrepareCreationData,
 * which maps each exported item onto an existing same-named object or gives it a fresh id. The
 * resulting old-to-new id maps are then used to rewrite cross-references before the create or edit
 * calls. Schemas are walked recursively in one pass, and all changes go through the shared
 * IBimJournalsModifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data;
using Welletec.Pilot.SDK;
using Newtonsoft.Json;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Service
{
    class ImportConditionsService
    {
        /// <summary>
        /// _dialogService is used only for its Dispatcher, which is passed to every repository
        /// read.
        /// </summary>
        private readonly IObjectsRepository _repository;
        private readonly IBimJournalsModifier _bimModifier;
        private readonly IDialogService _dialogService;

        public ImportConditionsService(
            IObjectsRepository repository,
            IBimJournalsModifier bimModifier,
            IDialogService dialogService)
        {
            _repository = repository;
            _bimModifier = bimModifier;
            _dialogService = dialogService;
        }

        /// <summary>
        /// The steps must keep this order. Both id maps have to be complete before any item is
        /// written, because search sets reference journals and other search sets, and journals and
        /// schemas reference search sets, possibly ones that appear later in the export lists.
        /// </summary>
        public async Task ImportModelAsync(ExportConditionsModel model, Guid dataObject)
        {
            var myObject = await _repository.GetObjectAsync(dataObject, _dialogService.Dispatcher);
            var chilren = await _repository.GetObjectsAsync(myObject.Children.ToArray(), _dialogService.Dispatcher);
            // SingleOrDefault returns null when no child has the type name and throws when more
            // than one does, so the target object must hold exactly one folder of each kind.
            var modelCheckFolder = chilren.SingleOrDefault(o => o.Type.Name == "bim_informationModelCheckFolder");
            var bimSearchSetFolder = chilren.SingleOrDefault(o => o.Type.Name == "bim_searchSetsFolder");
            var collisionJournalFolder = chilren.SingleOrDefault(o => o.Type.Name == "bim_modelCheckerJournalsFolder");

            if (modelCheckFolder == null || bimSearchSetFolder == null || collisionJournalFolder == null)
            {
                throw new InvalidOperationException("Can not find bim model check or search set or model checker journals folder");
            }

            // The walk starts from the export's recorded top-level parent id, which is mapped onto
            // the found folder. Exported items whose ParentId chain never reaches that id are not
            // imported.
            var searchSetsCreationData = new List<CreationData<SearchSetExportModel>>();
            await PrepareCreationData(model.SearchSetExportModels, model.SearchSetMainParent,
                bimSearchSetFolder.Id, bimSearchSetFolder, searchSetsCreationData);
            // ToDictionary throws if two prepared entries share an old id, for example when an
            // export lists the same item twice.
            var searchSetOldIdToNewId = searchSetsCreationData.ToDictionary(d => d.OldId, d => d.NewId);

            var collisionJournalsCreationData = new List<CreationData<CollisionJournalExportModel>>();
            await PrepareCreationData(model.CollisionJournalModels, model.JournalMainParent,
                collisionJournalFolder.Id, collisionJournalFolder, collisionJournalsCreationData);
            var collisionsOldIdToNewId = collisionJournalsCreationData.ToDictionary(d => d.OldId, d => d.NewId);

            // Создание условий
            AddImportedSearchSetsAsync(searchSetsCreationData, searchSetOldIdToNewId, collisionsOldIdToNewId);
            // The search set and journal writers run synchronously; only the schema pass awaits,
            // because it reads existing children as it descends.
            AddImportedCollisionsAsync(collisionJournalsCreationData, searchSetOldIdToNewId);
            await AddImportedSchemasAsync(model.SchemaExportModels, model.SchemaMainParent,
                modelCheckFolder.Id, modelCheckFolder, searchSetOldIdToNewId);

            // Apply is called once, only after all three passes have issued their create and edit
            // calls.
            _bimModifier.Apply();
        }

        /// <summary>
        /// Walks the export tree depth first from oldParentId and appends one CreationData per
        /// item, each parent before its children, so later passes create folders before their
        /// contents. An item reuses the id of an existing child of existingParent with the same
        /// DisplayName; otherwise it gets a new Guid. Example: exported folder "Walls" with old id
        /// X meets an existing "Walls" with id Y, so X maps to Y and its children are matched
        /// against Y's children. Under a newly created folder, existingParent is null and every
        /// descendant gets a fresh id.
        /// </summary>
        private async Task PrepareCreationData<TModel>(
            List<TModel> exportModels,
            Guid oldParentId,
            Guid newParentId,
            IDataObject existingParent,
            List<CreationData<TModel>> resultCreationDataList)
            where TModel: IConditionExportModel
        {
            // This starts empty so that, when the parent is new, no child can match by name.
            var existingChildren = Array.Empty<IDataObject>() as IList<IDataObject>;
            if (existingParent != null)
            {
                existingChildren = await _repository.GetObjectsAsync(existingParent.Children.ToArray(), _dialogService.Dispatcher);
            }

            // Only direct children of oldParentId are taken here; deeper levels come from the
            // recursive call for each folder.
            var models = exportModels.Where(x => x.ParentId == oldParentId).ToList();
            foreach (var model in models)
            {
                // Matching is by exact DisplayName only, without regard to object type. When
                // several existing children share the name, the first one wins.
                var existingModel = existingChildren.FirstOrDefault(x => x.DisplayName == model.DisplayName);
                var newId = existingModel?.Id ?? Guid.NewGuid();

                resultCreationDataList.Add(new CreationData<TModel>(
                    oldId: model.Id,
                    newId: newId,
                    newParentId: newParentId,
                    existingObj: existingModel,
                    exportModel: model));

                if (model.IsFolder)
                {
                    await PrepareCreationData(exportModels, model.Id, newId, existingModel, resultCreationDataList);
                }
            }
        }

        /// <summary>
        /// Writes search sets and their folders in the order PrepareCreationData produced. A folder
        /// that already exists is left untouched. An existing search set is edited in place and
        /// keeps its current parent, while a new one is created under NewParentId.
        /// </summary>
        private void AddImportedSearchSetsAsync(
            List<CreationData<SearchSetExportModel>> searchSetsCreationData,
            IReadOnlyDictionary<Guid, Guid> searchSetOldIdToNewId,
            IReadOnlyDictionary<Guid, Guid> collisionsOldIdToNewId)
        {
            foreach (var creationData in searchSetsCreationData)
            {
                var model = creationData.ExportModel;
                if (creationData.IsFolder)
                {
                    if (!creationData.IsNewExisting)
                    {
                        _bimModifier.CreateSearchSetFolder(creationData.NewId, creationData.NewParentId, model.DisplayName);
                    }
                }
                else
                {
                    // Collision journal ids inside SelectionRequest are remapped through the
                    // journal map. An id with no mapping, such as a journal outside the export, is
                    // replaced with Guid.Empty rather than kept or removed.
                    var collisionExpressions = SearchSetsUtils.DeserializeCollisionJournals(model.SelectionRequest).ToList();
                    foreach (var expressionState in collisionExpressions)
                    {
                        if (collisionsOldIdToNewId.TryGetValue(expressionState.Value, out var newValue))
                        {
                            expressionState.Value = newValue;
                        }
                        else
                        {
                            expressionState.Value = Guid.Empty;
                        }
                    }

                    // References are rewritten the same way, using the search set map. That map
                    // already holds every imported search set, including ones later in this list.
                    var referenceExpressions = SearchSetsUtils.DeserializeSearchSetReferences(model.SearchSetReferences).ToList();
                    foreach (var referenceExpression in referenceExpressions)
                    {
                        if (searchSetOldIdToNewId.TryGetValue(referenceExpression.Value, out var newValue))
                        {
                            referenceExpression.Value = newValue;
                        }
                        else
                        {
                            referenceExpression.Value = Guid.Empty;
                        }
                    }

                    // Only the rewritten collision expressions and references are re-serialized;
                    // SearchRequest is passed through as exported.
                    var serializeRequests = JsonConvert.SerializeObject(collisionExpressions);
                    var serializeResults = JsonConvert.SerializeObject(referenceExpressions);
                    if (creationData.IsNewExisting)
                    {
                        _bimModifier.EditSearchSet(
                            id: creationData.NewId,
                            name: model.DisplayName,
                            request: model.SearchRequest,
                            selectionRequest: serializeRequests,
                            searchSetReferences: serializeResults);
                    }
                    else
                    {
                        _bimModifier.CreateSearchSet(
                            id: creationData.NewId,
                            parentId: creationData.NewParentId,
                            name: model.DisplayName,
                            request: model.SearchRequest,
                            selectionRequest: serializeRequests,
                            searchSetReferences: serializeResults);
                    }
                }
            }
        }

        /// <summary>
        /// Writes collision journals and their folders in prepared order, following the same rule
        /// as search sets. Existing folders are skipped, existing journals are edited through their
        /// data object, and new ones are created under NewParentId.
        /// </summary>
        private void AddImportedCollisionsAsync(
            List<CreationData<CollisionJournalExportModel>> collisionJournalsCreationData,
            IReadOnlyDictionary<Guid, Guid> searchSetOldIdToNewId)
        {
            foreach (var creationData in collisionJournalsCreationData)
            {
                var model = creationData.ExportModel;
                if (creationData.IsFolder)
                {
                    if (!creationData.IsNewExisting)
                    {
                        _bimModifier.CreateCollisionJournalFolder(creationData.NewId, creationData.NewParentId,
                            model.DisplayName);
                    }
                }
                else
                {
                    // Unlike search set references, unmapped ids are dropped here rather than set
                    // to Guid.Empty. For example, with Left [A, B] and only A imported as A', the
                    // journal gets Left [A'].
                    var filterLeft = model.Left.Where(searchSetOldIdToNewId.ContainsKey).Select(x => searchSetOldIdToNewId[x]).ToList();
                    var filterRight = model.Right.Where(searchSetOldIdToNewId.ContainsKey).Select(x => searchSetOldIdToNewId[x]).ToList();
                    if (creationData.IsNewExisting)
                    {
                        _bimModifier.EditCollisionJournal(
                            existingDataObj: creationData.ExistingObject,
                            name: model.DisplayName,
                            weekDistance: model.WeakDistance,
                            startDetectionAuto: model.IsStartAutomatically,
                            checkSpaces: model.IsCheckSpaces,
                            checkVoids: model.IsCheckingVoids,
                            includeDescendants: model.IsIncludeDescendants,
                            left: filterLeft,
                            right: filterRight);
                    }
                    else
                    {
                        _bimModifier.CreateCollisionJournal(
                            id: creationData.NewId,
                            parentId: creationData.NewParentId,
                            name: model.DisplayName,
                            weekDistance: model.WeakDistance,
                            startDetectionAuto: model.IsStartAutomatically,
                            checkSpaces: model.IsCheckSpaces,
                            checkVoids: model.IsCheckingVoids,
                            includeDescendants: model.IsIncludeDescendants,
                            left: filterLeft,
                            right: filterRight);
                    }
                }
            }
        }

        /// <summary>
        /// Recreates the analytic schema tree directly from the export list, matching each item by
        /// DisplayName among existingParent's children as PrepareCreationData does. Schemas are
        /// created or edited with their search set ids remapped and unmapped ids dropped; they are
        /// leaves and are not descended into. Folders and journals are created only when missing,
        /// and every non-schema item is then recursed into with its new or reused id as parent.
        /// </summary>
        private async Task AddImportedSchemasAsync(
            List<AnalyticSchemaExportModel> modelChecks,
            Guid previousParentId,
            Guid newParentId,
            IDataObject existingParent,
            IDictionary<Guid, Guid> searchSetOldIdToNewId)
        {
            var existingChildren = Array.Empty<IDataObject>() as IList<IDataObject>;
            if (existingParent != null)
            {
                existingChildren = await _repository.GetObjectsAsync(existingParent.Children.ToArray(), _dialogService.Dispatcher);
            }

            var models = modelChecks.Where(x => x.ParentId == previousParentId).ToList();
            
            foreach (var model in models)
            {
                var existingModel = existingChildren.FirstOrDefault(x => x.DisplayName == model.DisplayName);
                var newId = existingModel?.Id ?? Guid.NewGuid();
                if (model.ModelType == AnalyticSchemaType.Schema)
                {
                    if (existingModel == null)
                    {
                        _bimModifier.CreateAnalyticSchema(
                            id: newId,
                            parentId: newParentId,
                            name: model.DisplayName,
                            description: model.Description,
                            minOccures: model.MinOccurs,
                            maxOccures: model.MaxOccurs,
                            applicabilities: model.ApplicabilitySearchSets
                                .Where(searchSetOldIdToNewId.ContainsKey)
                                .Select(x => searchSetOldIdToNewId[x])
                                .ToList(),
                            requirements: model.RequirementSearchSets
                                .Where(searchSetOldIdToNewId.ContainsKey)
                                .Select(x => searchSetOldIdToNewId[x])
                                .ToList());
                    }
                    else
                    {
                        _bimModifier.EditAnalyticSchema(
                            id: newId,
                            modelDisplayName: model.DisplayName,
                            modelDescription: model.Description,
                            modelMinOccurs: model.MinOccurs,
                            modelMaxOccurs: model.MaxOccurs,
                            newApplicabilities: model.ApplicabilitySearchSets
                                .Where(searchSetOldIdToNewId.ContainsKey)
                                .Select(x => searchSetOldIdToNewId[x])
                                .ToList(),
                            newRequirements: model.RequirementSearchSets
                                .Where(searchSetOldIdToNewId.ContainsKey)
                                .Select(x => searchSetOldIdToNewId[x])
                                .ToList(),
                            existingData: existingModel);
                    }
                }
                else
                {
                    // An existing folder or journal is reused as is, without being renamed or
                    // edited.
                    if (existingModel == null)
                    {
                        switch (model.ModelType)
                        {
                            case AnalyticSchemaType.SchemaFolder:
                                _bimModifier.CreateAnalyticSchemaFolder(newId, newParentId, model.DisplayName);
                                break;
                            case AnalyticSchemaType.Journal:
                                _bimModifier.CreateJournal(newId, newParentId, false, model.DisplayName);
                                break;
                            case AnalyticSchemaType.JournalFolder:
                                _bimModifier.CreateJournalFolder(newId, newParentId, model.DisplayName);
                                break;
                            default:
                                // Any other type throws, which aborts the import before Apply is
                                // reached. An existing item of such a type bypasses this switch.
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    // existingModel is null for a newly created item, so all of its children are
                    // treated as new.
                    await AddImportedSchemasAsync(modelChecks, model.Id, newId, existingModel, searchSetOldIdToNewId);
                }
            }
        }

        /// <summary>
        /// One planned import step: the exported item, its old and new ids, the parent to create it
        /// under, and the existing object it maps onto, if any. IsNewExisting is true in that last
        /// case.
        /// </summary>
        private class CreationData<TModel> where TModel: IConditionExportModel
        {
            public CreationData(Guid oldId, Guid newId, Guid newParentId, IDataObject existingObj, TModel exportModel)
            {
                OldId = oldId;
                NewId = newId;
                NewParentId = newParentId;
                ExistingObject = existingObj;
                ExportModel = exportModel;
            }

            public Guid OldId { get; }
            public Guid NewId { get; }
            public Guid NewParentId { get; }
            public bool IsNewExisting => ExistingObject != null;
            public IDataObject ExistingObject { get; }
            public bool IsFolder => ExportModel.IsFolder;
            public TModel ExportModel { get; }
        }
    }
}
