/*
 * Copies a tree of search sets, collision journals and model-check schemas and journals between
 * object storage and a serializable ExportConditionsModel. ExportModel sorts the given objects
 * into three groups by type id. It flattens each group into a list whose entries point to their
 * parent by ParentId, and it keeps the three root ids. ImportModelAsync finds the three target
 * folders under a chosen object, then rebuilds each tree top-down from its stored root, reusing
 * children with the same display name and creating the rest through the BimJournalsModifier.
 * Search sets are imported first because their old-to-new id map is what the later two imports use
 * to rewrite references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard
{
    /// <summary>
    /// Type ids are read once in the constructor and compared against IDataObject.Type.Id on
    /// export; import instead locates its three target folders by type name.
    /// </summary>
    public class ConditionsExportService : IConditionsExportService
    {
        private readonly IObjectsRepository _repository;
        /// <summary>
        /// Every create and edit call made during import goes here, and ImportModelAsync calls its
        /// Apply only after all three trees have been processed.
        /// </summary>
        private readonly BimJournalsModifier _bimModifier;
        /// <summary>
        /// In this class it is used only for its Dispatcher, which is passed to every repository
        /// load.
        /// </summary>
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Type ids of the eight kinds of objects this service exports, fixed at construction;
        /// ExportModel and the Export helpers use them to sort and classify the input.
        /// </summary>
        private readonly int _journalFolderTypeId;
        private readonly int _journalTypeId;
        private readonly int _analyticSchemaFolderTypeId;
        private readonly int _analyticSchemaTypeId;
        private readonly int _searchSetFolderTypeId;
        private readonly int _searchSetTypeId;
        private readonly int _collisionJournalFolderTypeId;
        private readonly int _collisionJournalTypeId;

        public ConditionsExportService(IObjectsRepository repository,
            BimJournalsModifier bimModifier, IJournalsTypeProvider journalsTypeProvider, IDialogService dialogService)
        {
            _repository = repository;
            _bimModifier = bimModifier;
            _dialogService = dialogService;
            _journalFolderTypeId = journalsTypeProvider.GetJournalFolderType().Id;
            _journalTypeId = journalsTypeProvider.GetJournalType().Id;
            _analyticSchemaFolderTypeId = journalsTypeProvider.GetAnalyticSchemaFolderType().Id;
            _analyticSchemaTypeId = journalsTypeProvider.GetAnalyticSchemaType().Id;
            _searchSetFolderTypeId = journalsTypeProvider.GetSearchSetTFolderType().Id;
            _searchSetTypeId = journalsTypeProvider.GetSearchSetType().Id;
            _collisionJournalFolderTypeId = journalsTypeProvider.GetCollisionJournalFolderType().Id;
            _collisionJournalTypeId = journalsTypeProvider.GetCollisionJournalType().Id;
        }

        /// <summary>
        /// dataObject is the id of the object whose direct children must include exactly one folder
        /// of each of three type names; SingleOrDefault throws if a name matches more than once,
        /// and the check below throws if any folder is missing.
        /// </summary>
        public async Task ImportModelAsync(ExportConditionsModel model, Guid dataObject)
        {
            var parentObj = await _repository.GetObjectAsync(dataObject, _dialogService.Dispatcher);
            // Children are loaded in one batch so the three folders can be picked out by type
            // name.
            var children = await _repository.GetObjectsAsync(parentObj.Children.ToArray(), _dialogService.Dispatcher);

            var modelCheckFolder = children.SingleOrDefault(o => o.Type.Name == "bim_informationModelCheckFolder");
            var searchSetFolder = children.SingleOrDefault(o => o.Type.Name == "bim_searchSetsFolder");
            var collisionJournalFolder = children.SingleOrDefault(o => o.Type.Name == "bim_modelCheckerJournalsFolder");
            if (modelCheckFolder == null || searchSetFolder == null || collisionJournalFolder == null)
            {
                throw new InvalidOperationException("Can not find bim model check or search set or model checker journals folder");
            }

            // Shared across all three imports: the search-set import fills it with each exported
            // id mapped to the id the item has now, and the collision-journal and schema imports
            // read it to rewrite their search-set references.
            var searchSetOldIdToNewId = new Dictionary<Guid, Guid>();
            // Each import starts from the exported root id, so only models whose ParentId equals
            // that root are placed directly in the target folder, and deeper models follow by
            // recursion; passing the folder itself as existingParent lets top-level items be
            // matched by name against what is already there.
            await AddImportedSearchSetsAsync(model.SearchSetExportModels, model.SearchSetMainParent,
                searchSetFolder.Id,
                searchSetFolder, searchSetOldIdToNewId);
            await AddImportedCollisionsAsync(model.CollisionJournalModels, model.JournalMainParent,
                collisionJournalFolder.Id,
                collisionJournalFolder, searchSetOldIdToNewId);
            await AddImportedSchemasAsync(model.SchemaExportModels, model.SchemaMainParent, modelCheckFolder.Id,
                modelCheckFolder, searchSetOldIdToNewId);
            // Reached only when all three imports finish without throwing; an exception raised
            // earlier, such as for an unknown schema type, skips it.
            _bimModifier.Apply();
        }

        /// <summary>
        /// Builds the export from an already collected list and does not walk children itself, so
        /// the caller must pass every object of each subtree; any object whose type is not one of
        /// the eight ids is left out. The three root ids are stored unchanged and become the
        /// starting ParentId for import.
        /// </summary>
        public ExportConditionsModel ExportModel(List<IDataObject> dataObjects, Guid bimModelChecksRootItem,
            Guid searchSetRootItem,
            Guid collisionsRootItem)
        {
            // Schemas, schema folders, journals and journal folders share one list and one enum,
            // since on import they are rebuilt in the same tree under the model-check folder.
            var jornalsConditions =
                dataObjects.Where(x => x.Type.Id == _analyticSchemaTypeId
                                       || x.Type.Id == _analyticSchemaFolderTypeId
                                       || x.Type.Id == _journalTypeId
                                       || x.Type.Id == _journalFolderTypeId);
            var jornalsConditionsModels = ExportAnalyticSchema(jornalsConditions);
            var searchSet = dataObjects.Where(x => x.Type.Id == _searchSetTypeId || x.Type.Id == _searchSetFolderTypeId);
            var searchSetModels = ExportSearchSet(searchSet);
            var collision = dataObjects.Where(x =>
                x.Type.Id == _collisionJournalTypeId || x.Type.Id == _collisionJournalFolderTypeId);
            var collisionModels = ExportCollisionJournals(collision);

            return new ExportConditionsModel
            {
                SchemaExportModels = jornalsConditionsModels,
                SchemaMainParent = bimModelChecksRootItem,
                SearchSetExportModels = searchSetModels,
                SearchSetMainParent = searchSetRootItem,
                CollisionJournalModels = collisionModels,
                JournalMainParent = collisionsRootItem
            };
        }

        /// <summary>
        /// Recreates one level of the search-set tree. previousParentId picks the exported models
        /// that were children of that parent, and newParentId is where they go now. existingParent,
        /// when not null, supplies the current children to match against; when a folder had to be
        /// created, null is passed down, so its whole subtree is created fresh.
        /// </summary>
        private async Task AddImportedSearchSetsAsync(List<SearchSetExportModel> modelSearchSetExportModels,
            Guid previousParentId,
            Guid newParentId, IDataObject existingParent, IDictionary<Guid, Guid> searchSetOldIdToNewId)
        {
            // An empty list means no name can match, so every model at this level is created.
            IList<IDataObject> existingChildren = Array.Empty<IDataObject>();
            if (existingParent != null)
            {
                existingChildren = await _repository.GetObjectsAsync(existingParent.Children.ToArray(),
                    _dialogService.Dispatcher);
            }

            var models = modelSearchSetExportModels.Where(x => x.ParentId == previousParentId).ToList();
            foreach (var model in models)
            {
                // A child with the same display name is taken as the same item and its id is
                // reused; names aren't compared with the item's kind, and only the first of
                // several equal names is used.
                var existing = existingChildren.FirstOrDefault(x => x.DisplayName == model.DisplayName);
                var id = existing?.Id ?? Guid.NewGuid();
                // Recorded for folders as well as search sets, and before recursion, so any
                // reference to either exported id resolves to its new id; e.g. exported id A
                // matched by name to existing id B gives A -> B.
                searchSetOldIdToNewId[model.Id] = id;
                if (model.IsFolder)
                {
                    if (existing == null)
                    {
                        _bimModifier.CreateSearchSetFolder(id, newParentId, model.DisplayName);
                    }

                    // model.Id is the exported id, which is what the children's ParentId values
                    // hold.
                    await AddImportedSearchSetsAsync(modelSearchSetExportModels, model.Id, id, existing,
                        searchSetOldIdToNewId);
                }
                else
                {
                    if (existing == null)
                    {
                        _bimModifier.CreateSearchSet(id, newParentId, model.DisplayName, model.SearchRequest);
                    }
                    else
                    {
                        // An existing search set keeps its id and gets the imported name and
                        // request.
                        _bimModifier.EditSearchSet(id, model.DisplayName, model.SearchRequest);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same matching and recursion as the search-set import, but collision journals
        /// add nothing to the id map; they only read it to rewrite their Left and Right search-set
        /// ids.
        /// </summary>
        private async Task AddImportedCollisionsAsync(List<CollisionJournalExportModel> modelCollisionJournalModels,
            Guid previousParentId,
            Guid newParentId, IDataObject existingParent, IDictionary<Guid, Guid> searchSetOldIdToNewId)
        {
            IList<IDataObject> existingChildren = Array.Empty<IDataObject>();
            if (existingParent != null)
            {
                existingChildren = await _repository.GetObjectsAsync(existingParent.Children.ToArray(),
                    _dialogService.Dispatcher);
            }

            var models = modelCollisionJournalModels.Where(x => x.ParentId == previousParentId).ToList();
            foreach (var model in models)
            {
                var existing = existingChildren.FirstOrDefault(x => x.DisplayName == model.DisplayName);
                var id = existing?.Id ?? Guid.NewGuid();
                if (model.IsFolder)
                {
                    if (existing == null)
                    {
                        _bimModifier.CreateCollisionJournalFolder(id, newParentId, model.DisplayName);
                    }

                    await AddImportedCollisionsAsync(modelCollisionJournalModels, model.Id, id, existing,
                        searchSetOldIdToNewId);
                }
                else
                {
                    // Exported ids with no entry in the map are dropped rather than kept, so a
                    // journal that referred to search sets outside the export comes in with fewer
                    // references; e.g. Left [A, C] with only A -> B mapped becomes [B].
                    var left = model.Left.Where(x => searchSetOldIdToNewId.ContainsKey(x))
                        .Select(x => searchSetOldIdToNewId[x]);
                    var right = model.Right.Where(x => searchSetOldIdToNewId.ContainsKey(x))
                        .Select(x => searchSetOldIdToNewId[x]);
                    if (existing == null)
                    {
                        _bimModifier.CreateCollisionJournal(id, newParentId, model.IsStartAutomatically,
                            model.IsCheckingVoids, left, right,
                            model.DisplayName);
                    }
                    else
                    {
                        _bimModifier.EditCollisionJournal(id, model.IsStartAutomatically, model.IsCheckingVoids, left,
                            right,
                            model.DisplayName);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same scheme as the other two imports; schemas are leaves, while schema
        /// folders, journals and journal folders can hold children and are recursed into.
        /// </summary>
        public async Task AddImportedSchemasAsync(List<AnalyticSchemaExportModel> modelChecks,
            Guid previousParentId,
            Guid newParentId, IDataObject existingParent, IDictionary<Guid, Guid> searchSetOldIdToNewId)
        {
            IList<IDataObject> existingChildren = Array.Empty<IDataObject>();
            if (existingParent != null)
            {
                existingChildren = await _repository.GetObjectsAsync(existingParent.Children.ToArray(),
                    _dialogService.Dispatcher);
            }

            var models = modelChecks.Where(x => x.ParentId == previousParentId).ToList();
            foreach (var model in models)
            {
                var existing = existingChildren.FirstOrDefault(x => x.DisplayName == model.DisplayName);
                var id = existing?.Id ?? Guid.NewGuid();
                // Only schemas carry search-set references, so only this branch reads
                // ApplicabilitySearchSets and RequirementSearchSets, which the export leaves null
                // for the other types.
                if (model.ModelType == AnalyticSchemaType.Schema)
                {
                    if (existing == null)
                    {
                        _bimModifier.CreateAnalyticSchema(id, newParentId, model.DisplayName, model.Description,
                            model.MinOccurs, model.MaxOccurs,
                            model.ApplicabilitySearchSets.Where(x => searchSetOldIdToNewId.ContainsKey(x)).Select(
                                x => searchSetOldIdToNewId[x]).ToList(),
                            model.RequirementSearchSets.Where(x => searchSetOldIdToNewId.ContainsKey(x)).Select(
                                x => searchSetOldIdToNewId[x]).ToList());
                    }
                    else
                    {
                        _bimModifier.EditAnalyticSchema(id, model.DisplayName, model.Description,
                            model.MinOccurs, model.MaxOccurs,
                            model.ApplicabilitySearchSets.Where(x => searchSetOldIdToNewId.ContainsKey(x)).Select(
                                x => searchSetOldIdToNewId[x]).ToList(),
                            model.RequirementSearchSets.Where(x => searchSetOldIdToNewId.ContainsKey(x)).Select(
                                x => searchSetOldIdToNewId[x]).ToList(), existing);
                    }
                }
                else
                {
                    // A matched container is not edited; only its children are processed.
                    if (existing == null)
                    {
                        switch (model.ModelType)
                        {
                            case AnalyticSchemaType.SchemaFolder:
                                _bimModifier.CreateAnalyticSchemaFolder(id, newParentId, model.DisplayName);
                                break;
                            case AnalyticSchemaType.Journal:
                                // A journal is always created with false for this flag, whatever
                                // the export held.
                                _bimModifier.CreateJournal(id, newParentId, false, model.DisplayName);
                                break;
                            case AnalyticSchemaType.JournalFolder:
                                _bimModifier.CreateJournalFolder(id, newParentId, model.DisplayName);
                                break;
                            default:
                                // An unrecognized ModelType aborts the whole import before Apply;
                                // it is checked only when no existing item matched by name.
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    // Journals recurse too, so schemas stored under a journal are restored under
                    // the matching or newly created journal.
                    await AddImportedSchemasAsync(modelChecks, model.Id, id, existing,
                        searchSetOldIdToNewId);
                }
            }
        }

        /// <summary>
        /// Returns false and leaves model null when the object has no searchRequest attribute or it
        /// is null, and ExportSearchSet then drops that search set. collisionSearchRequest is
        /// optional and becomes SelectionRequest, or null.
        /// </summary>
        private bool TryParseSearchSetModel(IDataObject dataObject, out SearchSetExportModel model)
        {
            model = null;
            dataObject.Attributes.TryGetValue("searchRequest", out object searchRequest);
            dataObject.Attributes.TryGetValue("collisionSearchRequest", out object collisionSearchRequest);
            if (searchRequest == null)
            {
                return false;
            }

            // Cardinality is always Undefined here rather than read from the object.
            model = new SearchSetExportModel
            {
                Id = dataObject.Id,
                ParentId = dataObject.ParentId,
                Cardinality = BimCardinality.Undefined,
                DisplayName = dataObject.DisplayName,
                SearchRequest = searchRequest.ToString(),
                SelectionRequest = collisionSearchRequest?.ToString(),
            };
            return true;
        }

        /// <summary>
        /// Each object gives one model whose ModelType comes from its type id; the input is already
        /// limited to the four schema and journal types, so one branch below always matches.
        /// </summary>
        private List<AnalyticSchemaExportModel> ExportAnalyticSchema(IEnumerable<IDataObject> dataObjects)
        {
            var result = new List<AnalyticSchemaExportModel>();
            foreach (var dataObject in dataObjects)
            {
                // A missing description becomes an empty string, never null.
                dataObject.Attributes.TryGetValue("description", out object description);
                var model = new AnalyticSchemaExportModel
                {
                    Id = dataObject.Id,
                    ParentId = dataObject.ParentId,
                    DisplayName = dataObject.DisplayName,
                    Description = description?.ToString() ?? string.Empty
                };
                // The first two checks are separate ifs and the last two form an if/else chain;
                // since an object has one type id, at most one assignment runs.
                if (dataObject.Type.Id == _journalFolderTypeId)
                {
                    model.ModelType = AnalyticSchemaType.JournalFolder;
                }
                if (dataObject.Type.Id == _journalTypeId)
                {
                    model.ModelType = AnalyticSchemaType.Journal;
                }
                if (dataObject.Type.Id == _analyticSchemaFolderTypeId)
                {
                    model.ModelType = AnalyticSchemaType.SchemaFolder;
                }
                else if (dataObject.Type.Id == _analyticSchemaTypeId)
                {
                    model.ModelType = AnalyticSchemaType.Schema;
                    dataObject.Attributes.TryGetValue("minOccures", out object min);
                    dataObject.Attributes.TryGetValue("maxOccures", out object max);

                    // Unboxing requires the attribute to be stored as a long, and a value boxed as
                    // another numeric type throws InvalidCastException; a missing attribute
                    // becomes -1.
                    model.MinOccurs = min != null ? (long)min : -1;
                    model.MaxOccurs = max != null ? (long)max : -1;

                    // Relations are sorted by name prefix and only their target ids are kept; the
                    // import maps these through the search-set id map.
                    var applicabilities = dataObject.Relations.Where(x => x.Name.StartsWith("bimMCApplicability"))
                        .Select(x => x.TargetId);
                    var requirements = dataObject.Relations.Where(x => x.Name.StartsWith("bimMCRequirement"))
                        .Select(x => x.TargetId);
                    model.ApplicabilitySearchSets = applicabilities.ToList();
                    model.RequirementSearchSets = requirements.ToList();
                }
                result.Add(model);
            }

            return result;
        }

        /// <summary>
        /// Folders are exported with only id, parent and name; a search set goes through
        /// TryParseSearchSetModel and is skipped if parsing fails, so a folder can be exported
        /// without some of its children.
        /// </summary>
        private List<SearchSetExportModel> ExportSearchSet(IEnumerable<IDataObject> dataObjects)
        {
            var result = new List<SearchSetExportModel>();
            foreach (var dataObject in dataObjects)
            {
                if (dataObject.Type.Id == _searchSetFolderTypeId)
                {
                    result.Add(new SearchSetExportModel
                    {
                        IsFolder = true,
                        Id = dataObject.Id,
                        ParentId = dataObject.ParentId,
                        DisplayName = dataObject.DisplayName
                    });
                }
                else
                {
                    if (dataObject.Type.Id == _searchSetTypeId)
                    {
                        if (TryParseSearchSetModel(dataObject, out var model))
                        {
                            result.Add(model);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A journal's relations named with prefix bimRelationA become Left and those with prefix
        /// bimRelationB become Right, both as search-set target ids.
        /// </summary>
        private List<CollisionJournalExportModel> ExportCollisionJournals(IEnumerable<IDataObject> dataObjects)
        {
            var result = new List<CollisionJournalExportModel>();
            foreach (var dataObject in dataObjects)
            {
                if (dataObject.Type.Id == _collisionJournalFolderTypeId)
                {
                    result.Add(new CollisionJournalExportModel
                    {
                        IsFolder = true,
                        Id = dataObject.Id,
                        ParentId = dataObject.ParentId,
                        DisplayName = dataObject.DisplayName
                    });
                }
                else if (dataObject.Type.Id == _collisionJournalTypeId)
                {
                    var collisionLeft = dataObject.Relations.Where(x => x.Name.StartsWith("bimRelationA"))
                        .Select(x => x.TargetId);
                    var collisionRight = dataObject.Relations.Where(x => x.Name.StartsWith("bimRelationB"))
                        .Select(x => x.TargetId);

                    // Missing attributes come back as null, and Convert turns null into 0 for the
                    // distance and false for both flags, so absent values export as defaults
                    // rather than failing.
                    dataObject.Attributes.TryGetValue("detectionWeakDistance", out object detectionWeakDistance);
                    dataObject.Attributes.TryGetValue("checkVoids", out object checkVoids);
                    dataObject.Attributes.TryGetValue("startAutomatically", out object startAutomatically);
                    var model = new CollisionJournalExportModel()
                    {
                        DisplayName = dataObject.DisplayName,
                        Id = dataObject.Id,
                        ParentId = dataObject.ParentId,
                        IsFolder = false,
                        Left = collisionLeft.ToList(),
                        Right = collisionRight.ToList(),
                        WeakDistance = Convert.ToDouble(detectionWeakDistance),
                        IsCheckingVoids = Convert.ToBoolean(checkVoids),
                        IsStartAutomatically = Convert.ToBoolean(startAutomatically)
                    };
                    result.Add(model);
                }
            }

            return result;
        }
    }
}
