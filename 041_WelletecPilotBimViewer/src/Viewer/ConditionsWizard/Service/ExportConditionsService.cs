/*
 * Turns a flat list of Pilot data objects into one ExportConditionsModel with three sections:
 * analytic schemas with their journals, search sets, and collision journals. The constructor looks
 * up eight type ids once, and ExportModel uses them to split the input and pass each subset to its
 * own exporter. Every exporter copies Id, ParentId and DisplayName so the folder tree can be
 * rebuilt, then reads the attributes and relations for that type. Objects whose type matches none
 * of the eight ids are left out of the result.
 */
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Service
{
    internal class ExportConditionsService
    {
        /// <summary>
        /// Type ids cached from the provider at construction, so every later comparison is a plain
        /// integer check and the provider is not queried again during an export.
        /// </summary>
        private readonly int _journalFolderTypeId;
        private readonly int _journalTypeId;
        private readonly int _analyticSchemaFolderTypeId;
        private readonly int _analyticSchemaTypeId;
        private readonly int _searchSetFolderTypeId;
        private readonly int _searchSetTypeId;
        private readonly int _collisionJournalFolderTypeId;
        private readonly int _collisionJournalTypeId;

        /// <summary>
        /// Makes eight provider calls, one per folder/item type, and keeps the ids for the life of
        /// the service.
        /// </summary>
        public ExportConditionsService(IJournalsTypeProvider journalsTypeProvider)
        {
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
        /// Scans the same list three times, once per section; each Where is lazy and is first
        /// enumerated inside its exporter. An object lands in every section whose id set contains
        /// its type id.
        /// </summary>
        public ExportConditionsModel ExportModel(List<IDataObject> dataObjects, Guid bimModelChecksRootItem, Guid searchSetRootItem, Guid collisionsRootItem)
        {
            var schemaDataObjects = dataObjects.Where(x =>
                x.Type.Id == _analyticSchemaTypeId ||
                x.Type.Id == _analyticSchemaFolderTypeId ||
                x.Type.Id == _journalTypeId ||
                x.Type.Id == _journalFolderTypeId);
            var schemaModels = ExportAnalyticSchema(schemaDataObjects);

            var searchSetDataObjects = dataObjects.Where(x =>
                x.Type.Id == _searchSetTypeId ||
                x.Type.Id == _searchSetFolderTypeId);
            var searchSetModels = ExportSearchSet(searchSetDataObjects);

            var collisionDataObjects = dataObjects.Where(x =>
                x.Type.Id == _collisionJournalTypeId ||
                x.Type.Id == _collisionJournalFolderTypeId);
            var collisionModels = ExportCollisionJournals(collisionDataObjects);

            // The three root Guids are stored unchanged; note that collisionsRootItem is stored as
            // JournalMainParent, the parent for the collision journal section.
            var exportModel = new ExportConditionsModel
            {
                SchemaExportModels = schemaModels,
                SchemaMainParent = bimModelChecksRootItem,
                SearchSetExportModels = searchSetModels,
                SearchSetMainParent = searchSetRootItem,
                CollisionJournalModels = collisionModels,
                JournalMainParent = collisionsRootItem,
            };
            return exportModel;
        }
        /// <summary>
        /// Returns false only when the "searchRequest" attribute is missing or null, and then model
        /// stays null. The "collisionSearchRequest" and "searchSetReference" attributes are
        /// optional and become null when absent. Cardinality is set to Expected for every parsed
        /// search set.
        /// </summary>
        private bool TryParseSearchSetModel(IDataObject dataObject, out SearchSetExportModel model)
        {
            model = null;
            dataObject.Attributes.TryGetValue("searchRequest", out var searchRequest);
            dataObject.Attributes.TryGetValue("collisionSearchRequest", out var selectionRequest);
            dataObject.Attributes.TryGetValue("searchSetReference", out var references);
            if (searchRequest == null)
                return false;
            model = new SearchSetExportModel
            {
                Id = dataObject.Id,
                ParentId = dataObject.ParentId,
                Cardinality = BimCardinality.Expected,
                DisplayName = dataObject.DisplayName,
                SearchRequest = searchRequest.ToString(),
                SelectionRequest = selectionRequest?.ToString(),
                SearchSetReferences = references?.ToString()
            };
            return true;
        }
        /// <summary>
        /// Builds one model per input object with no filtering, so folders and journals are
        /// exported next to schemas. A missing "description" becomes an empty string rather than
        /// null.
        /// </summary>
        private List<AnalyticSchemaExportModel> ExportAnalyticSchema(IEnumerable<IDataObject> dataObjects)
        {
            var models = new List<AnalyticSchemaExportModel>();
            foreach (var dataObject in dataObjects)
            {
                dataObject.Attributes.TryGetValue("description", out var description);
                var exportModel = new AnalyticSchemaExportModel
                {
                    Id = dataObject.Id,
                    ParentId = dataObject.ParentId,
                    DisplayName = dataObject.DisplayName,
                    Description = description?.ToString() ?? string.Empty
                };
                // These two checks stand apart from the if/else below; with distinct type ids only
                // one of the four branches matches, so ModelType is set once per object.
                if (dataObject.Type.Id == _journalFolderTypeId)
                {
                    exportModel.ModelType = AnalyticSchemaType.JournalFolder;
                }
                if (dataObject.Type.Id == _journalTypeId)
                {
                    exportModel.ModelType = AnalyticSchemaType.Journal;
                }
                if (dataObject.Type.Id == _analyticSchemaFolderTypeId)
                {
                    exportModel.ModelType = AnalyticSchemaType.SchemaFolder;
                }
                else if (dataObject.Type.Id == _analyticSchemaTypeId)
                {
                    // Only schema items carry occurrence limits and search set links; folders and
                    // journals keep the default values for these properties.
                    exportModel.ModelType = AnalyticSchemaType.Schema;
                    // The attribute keys are spelled "minOccures"/"maxOccures", and the stored
                    // value is unboxed as long. A missing limit becomes -1; for example, a schema
                    // with only minOccures = 1 gets MinOccurs 1 and MaxOccurs -1.
                    dataObject.Attributes.TryGetValue("minOccures", out var minOccures);
                    dataObject.Attributes.TryGetValue("maxOccures", out var maxOccures);
                    exportModel.MinOccurs = minOccures != null ? (long)minOccures : -1;
                    exportModel.MaxOccurs = maxOccures != null ? (long)maxOccures : -1;
                    // Prefix matching collects every relation whose name begins with the marker,
                    // including suffixed ones. Only the TargetId of each relation is kept, which
                    // points to the linked search set.
                    var applicabilityItems = dataObject.Relations.Where(x => x.Name.StartsWith("bimMCApplicability")).Select(x => x.TargetId);
                    var requirementItems = dataObject.Relations.Where(x => x.Name.StartsWith("bimMCRequirement")).Select(x => x.TargetId);
                    exportModel.ApplicabilitySearchSets = applicabilityItems.ToList();
                    exportModel.RequirementSearchSets = requirementItems.ToList();
                }
                models.Add(exportModel);
            }
            return models;
        }

        /// <summary>
        /// Folders are exported with IsFolder set and nothing else but identity and name. A search
        /// set is kept only if TryParseSearchSetModel succeeds, so one without a search request is
        /// dropped without notice.
        /// </summary>
        private List<SearchSetExportModel> ExportSearchSet(IEnumerable<IDataObject> dataObjects)
        {
            var models = new List<SearchSetExportModel>();
            foreach (var dataObject in dataObjects)
            {
                if(dataObject.Type.Id == _searchSetFolderTypeId)
                {
                    models.Add(new SearchSetExportModel()
                    {
                        IsFolder = true,
                        Id = dataObject.Id,
                        ParentId = dataObject.ParentId,
                        DisplayName = dataObject.DisplayName,
                    });
                    // Skips the search set check, because a folder object needs no request
                    // parsing.
                    continue;
                }
                if (dataObject.Type.Id == _searchSetTypeId)
                {
                    if (TryParseSearchSetModel(dataObject, out var model))
                        models.Add(model);
                }
            }
            return models;
        }

        /// <summary>
        /// Same folder-or-item pattern as the search set export. Journal items also carry two
        /// relation sets and a group of detection settings.
        /// </summary>
        private List<CollisionJournalExportModel> ExportCollisionJournals(IEnumerable<IDataObject> dataObjects)
        {
            var models = new List<CollisionJournalExportModel>();
            foreach (var dataObject in dataObjects)
            {
                if (dataObject.Type.Id == _collisionJournalFolderTypeId)
                {
                    models.Add(new CollisionJournalExportModel
                    {
                        IsFolder = true,
                        Id = dataObject.Id,
                        ParentId = dataObject.ParentId,
                        DisplayName = dataObject.DisplayName,
                    });
                    continue;
                }
                if (dataObject.Type.Id == _collisionJournalTypeId)
                {
                    // Relations named with the "bimRelationA" prefix form the left side of the
                    // collision check and "bimRelationB" the right; a journal with neither gets
                    // two empty lists.
                    var left = dataObject.Relations.Where(x => x.Name.StartsWith("bimRelationA")).Select(x => x.TargetId);
                    var right = dataObject.Relations.Where(x => x.Name.StartsWith("bimRelationB")).Select(x => x.TargetId);
                    dataObject.Attributes.TryGetValue("detectionWeakDistance", out var distance);
                    dataObject.Attributes.TryGetValue("checkVoids", out var checkVoids);
                    dataObject.Attributes.TryGetValue("startAutomatically", out var startAutomatically);
                    dataObject.Attributes.TryGetValue("checkSpaces", out var checkSpaces);
                    dataObject.Attributes.TryGetValue("includeDescendants", out var includeDescendants);
                    var model = new CollisionJournalExportModel
                    {
                        DisplayName = dataObject.DisplayName,
                        Id = dataObject.Id,
                        ParentId = dataObject.ParentId,
                        IsFolder = false,
                        Left = left.ToList(),
                        Right = right.ToList(),
                        WeakDistance = Convert.ToDouble(distance),
                        IsCheckingVoids = Convert.ToBoolean(checkVoids),
                        IsStartAutomatically = Convert.ToBoolean(startAutomatically),
                        IsCheckSpaces = Convert.ToBoolean(checkSpaces),
                        IsIncludeDescendants = Convert.ToBoolean(includeDescendants),
                    };
                    models.Add(model);
                }
            }
            return models;
        }
    }
}
