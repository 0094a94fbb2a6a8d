/*
 * Queues create, edit and delete changes on one shared object modifier for model-checker objects:
 * journals, analytic schemas, search sets, collision journals and their folders, using object
 * types from the type provider. Most methods only queue changes and leave it to Apply or Cancel to
 * act on them, but both EditAnalyticSchema overloads call Apply themselves. Edits compare new
 * values with a state snapshot or stored data and write only the attributes that differ. Schema
 * check links are rewritten by diffing the stored relation targets against the new set, and
 * imported search sets are created before they are linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data
{
    public class BimJournalsModifier : IBimJournalsModifier
    {
        /// <summary>
        /// Every method here queues its changes on this one modifier. Apply and Cancel take no ids,
        /// so they act on whatever has been queued on it.
        /// </summary>
        private readonly IObjectModifier _modifier;
        private readonly IObjectsRepository _repository;
        /// <summary>
        /// Used only for its Dispatcher, which is passed to the repository when the async
        /// EditAnalyticSchema loads the stored schema.
        /// </summary>
        private readonly IDialogService _dialogService;
        private readonly IJournalsTypeProvider _typeProvider;

        public BimJournalsModifier(IObjectModifier modifier, IObjectsRepository repository, IDialogService dialogService, IJournalsTypeProvider typeProvider)
        {
            _modifier = modifier;
            _repository = repository;
            _dialogService = dialogService;
            _typeProvider = typeProvider;
        }

        public IJournalsTypeProvider TypeProvider => _typeProvider;

        public void Apply()
        {
            _modifier.Apply();
        }

        public void Cancel()
        {
            _modifier.Clear();
        }

        public void DeleteItem(Guid id)
        {
            _modifier.DeleteById(id);
        }

        /// <summary>
        /// autoRun is written as an integer through ToInt, the same way EditJournal writes it.
        /// </summary>
        public void CreateJournal(Guid id, Guid parentId, bool autoRun, string name)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetJournalType())
                .SetAttribute("name", name)
                .SetAttribute("startAutomatically", autoRun.ToInt());
        }

        /// <summary>
        /// A null import state queues nothing. Otherwise one search-set folder is queued for each
        /// entry, keyed by its id, under the parent recorded for it.
        /// </summary>
        public void CreateSearchSetFolderStructure(IdsImportState importState)
        {
            if (importState != null)
            {
                foreach (var folder in importState.Folders)
                {
                    CreateSearchSetFolder(folder.Key, folder.Value.parentId, folder.Value.name);
                }
            }
        }

        public void CreateJournalFolder(Guid id, Guid parentId, string name)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetJournalFolderType()).SetAttribute("name", name);
        }

        public void EditJournalFolder(Guid id, string name)
        {
            _modifier.EditById(id)
                .SetAttribute("name", name);
        }

        /// <summary>
        /// Only the attributes that differ are written. With a null state, Name compares equal only
        /// when name is null and AutoRunFlag never compares equal, so the early return is not taken
        /// and startAutomatically is always set.
        /// </summary>
        public void EditJournal(Guid id, string name, bool autoRunFlag, BimModelCheckerJournalState state)
        {
            // When nothing differs, EditById is not called, so no empty edit is queued.
            if (state?.Name == name && state?.AutoRunFlag == autoRunFlag)
            {
                return;
            }

            var modifier = _modifier.EditById(id);

            if (state?.Name != name)
            {
                modifier.SetAttribute("name", name);
            }

            if (state?.AutoRunFlag != autoRunFlag)
            {
                modifier.SetAttribute("startAutomatically", autoRunFlag.ToInt());
            }
        }

        /// <summary>
        /// Creates the schema and links each applicability and requirement item, naming each link
        /// from its role and the item's cardinality. A null list is skipped.
        /// </summary>
        public void CreateAnalyticSchema(Guid id, Guid parentId, string name, string description, long minOccures, long maxOccures,
            List<BimModelCheckerSearchItem> applicabilities, List<BimModelCheckerSearchItem> requirements)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetAnalyticSchemaType())
                .SetAttribute("name", name)
                .SetAttribute("description", description)
                .SetAttribute("minOccures", minOccures)
                .SetAttribute("maxOccures", maxOccures);

            if (applicabilities != null)
            {
                foreach (var item in applicabilities)
                {
                    // An imported item's search set is queued for creation before the link to it.
                    // The flag is then cleared so that passing the same item again does not create
                    // the search set a second time.
                    if (item.IsImported)
                    {
                        CreateSearchSet(item.Id, item.ParentId, item.Name, item.SearchRequest, item.SelectionRequests, item.SearchSetReferences);
                        item.IsImported = false;
                    }

                    _modifier.AddTwoWayRelation(id, item.Id, ObjectRelationType.Assignment, BimCardinalityToRelationConverter.GetRelation("bimMCApplicability", item.BimCardinality));
                }
            }

            if (requirements != null)
            {
                foreach (var item in requirements)
                {
                    if (item.IsImported)
                    {
                        CreateSearchSet(item.Id, item.ParentId, item.Name, item.SearchRequest, item.SelectionRequests, item.SearchSetReferences);
                        item.IsImported = false;
                    }                    
                    _modifier.AddTwoWayRelation(id, item.Id, ObjectRelationType.Assignment, BimCardinalityToRelationConverter.GetRelation("bimMCRequirement", item.BimCardinality));
                }
            }
        }

        /// <summary>
        /// Plain ids carry no cardinality, so every link is named from its role with
        /// BimCardinality.Expected. applicabilities must not be null because it is enumerated
        /// without a check; a null requirements list is skipped.
        /// </summary>
        public void CreateAnalyticSchema(Guid id, Guid parentId, string name, string description, long minOccures, long maxOccures, List<Guid> applicabilities, List<Guid> requirements)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetAnalyticSchemaType())
                .SetAttribute("name", name)
                .SetAttribute("description", description)
                .SetAttribute("minOccures", minOccures)
                .SetAttribute("maxOccures", maxOccures);

            foreach (var applicability in applicabilities)
            {
                _modifier.AddTwoWayRelation(id, applicability, ObjectRelationType.Assignment, BimCardinalityToRelationConverter.GetRelation("bimMCApplicability", BimCardinality.Expected));
            }

            if (requirements != null)
            {
                foreach (var requirement in requirements)
                {
                    _modifier.AddTwoWayRelation(id, requirement, ObjectRelationType.Assignment, BimCardinalityToRelationConverter.GetRelation("bimMCRequirement", BimCardinality.Expected));
                }
            }
        }

        /// <summary>
        /// Queues only the changed attributes, then loads the stored schema to diff its check
        /// links. Because the method is async void, it returns to the caller at the await if the
        /// load is still pending. The link changes and the final Apply then run later, and the
        /// caller cannot wait for them.
        /// </summary>
        public async void EditAnalyticSchema(Guid id, string name, string description, long minOccures, long maxOccures,
            Dictionary<Guid, BimModelCheckerSearchItem> newApplicabilities, Dictionary<Guid, BimModelCheckerSearchItem> newRequirements, BimModelCheckerAnalyticSchemaState state)
        {
            var modifier = _modifier.EditById(id);

            if (state?.Name != name)
            {
                modifier.SetAttribute("name", name);
            }

            if (state?.Description != description)
            {
                modifier.SetAttribute("description", description);
            }

            if (state?.MinOccures != minOccures)
            {
                modifier.SetAttribute("minOccures", minOccures);
            }

            if (state?.MaxOccures != maxOccures)
            {
                modifier.SetAttribute("maxOccures", maxOccures);
            }
            
            // state must not be null here: its Id selects the object whose current relations are
            // diffed.
            var analyticSchemaSource = await _repository.GetObjectAsync(state.Id, _dialogService.Dispatcher);

            // Apply is called only after both roles are diffed, so the attribute and link changes
            // go out in a single Apply call.
            CreateChecks(newApplicabilities, "bimMCApplicability", analyticSchemaSource);
            CreateChecks(newRequirements, "bimMCRequirement", analyticSchemaSource);

            _modifier.Apply();
        }

        /// <summary>
        /// Uses the same diff as the state-based overload, but takes the old values from the passed
        /// data object and runs synchronously.
        /// </summary>
        public void EditAnalyticSchema(Guid id, string modelDisplayName, string modelDescription, long modelMinOccurs, long modelMaxOccurs,
            List<Guid> newApplicabilities, List<Guid> newRequirements, IDataObject existingData)
        {
            var modifier = _modifier.EditById(id);

            existingData.Attributes.TryGetValue("description", out var oldDescription);
            // A missing description counts as empty, so writing an empty description to an object
            // that has none queues nothing.
            if (modelDescription != (oldDescription?.ToString() ?? string.Empty))
            {
                modifier.SetAttribute("description", modelDescription);
            }

            existingData.Attributes.TryGetValue("minOccures", out var oldMinOccurs);
            // A missing value counts as -1, so on an object without minOccures a value of -1
            // queues nothing while 0 is written. A stored value must unbox as long for the cast to
            // succeed.
            if (modelMinOccurs != ((long?) oldMinOccurs ?? -1))
            {
                modifier.SetAttribute("minOccures", modelMinOccurs);
            }

            existingData.Attributes.TryGetValue("maxOccures", out var oldMaxOccurs);
            if (modelMaxOccurs != ((long?) oldMaxOccurs ?? -1))
            {
                modifier.SetAttribute("maxOccures", modelMaxOccurs);
            }
            CreateChecks(newApplicabilities, "bimMCApplicability", existingData);
            CreateChecks(newRequirements, "bimMCRequirement", existingData);

            _modifier.Apply();
        }

        public void CreateAnalyticSchemaFolder(Guid id, Guid parentId, string name)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetAnalyticSchemaFolderType())
                .SetAttribute("name", name);
        }

        /// <summary>
        /// state must not be null. The folder is edited only when the name differs.
        /// </summary>
        public void EditAnalyticSchemaFolder(Guid id, string name, BimModelCheckerAnalyticSchemaFolderState state)
        {
            if (name != state.Name)
            {
                _modifier.EditById(id)
                    .SetAttribute("name", name);
            }
        }

        public void CreateSearchSetFolder(Guid id, Guid parentId, string name)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetSearchSetTFolderType())
                .SetAttribute("name", name);
        }

        public void CreateSearchSet(Guid id, Guid parentId, string name, string request, string selectionRequest, string searchSetReferences)
        {
            ModifierHelper.CreateSearchSet(_modifier, id, parentId, _typeProvider.GetSearchSetType(), name, request, selectionRequest, searchSetReferences);
        }

        public void EditSearchSet(Guid id, string name, string request, string selectionRequest, string searchSetReferences)
        {
            ModifierHelper.UpdateSearchSet(_modifier, id, name, request, selectionRequest, searchSetReferences);
        }

        public void CreateCollisionJournal(Guid id, Guid parentId, string name, double weekDistance, bool startDetectionAuto, bool checkSpaces,
            bool checkVoids, bool includeDescendants, IEnumerable<Guid> left, IEnumerable<Guid> right)
        {
            ModifierHelper.CreateCollisionJournal(_modifier, _typeProvider.GetCollisionJournalType(), id, parentId, name, weekDistance, startDetectionAuto, 
                checkSpaces, checkVoids, includeDescendants, left, right);
        }

        public void EditCollisionJournal(IDataObject existingDataObj, string name, double weekDistance, bool startDetectionAuto, bool checkSpaces,
            bool checkVoids, bool includeDescendants, IReadOnlyCollection<Guid> left, IReadOnlyCollection<Guid> right)
        {
            ModifierHelper.EditCollisionJournal(_modifier, existingDataObj, name, weekDistance, startDetectionAuto, checkSpaces, checkVoids, 
                includeDescendants, left, right);
        }

        public void CreateCollisionJournalFolder(Guid id, Guid parentId, string name)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetCollisionJournalFolderType())
                .SetAttribute("name", name);
        }

        /// <summary>
        /// Rewrites one role's links so they match newChecks. Example: stored targets A and B with
        /// new keys B and C removes the link to A, links C and leaves B as it is, even if B's
        /// cardinality in newChecks differs.
        /// </summary>
        private void CreateChecks(Dictionary<Guid, BimModelCheckerSearchItem> newChecks, string relationType,
            IDataObject analyticSchemaSource)
        {
            // StartsWith picks up this role's links whatever their cardinality suffix.
            // ToDictionary throws if two such links point to the same target.
            var oldChecks = analyticSchemaSource.Relations
                .Where(x => x.Name.StartsWith(relationType))
                .ToDictionary(x => x.TargetId, x => x);

            var newChecksIds = new HashSet<Guid>(newChecks.Keys);

            var oldChecksIds = new HashSet<Guid>(oldChecks.Keys);
            
            var createdChecksIds = newChecksIds.Except(oldChecksIds);
            
            var oldRemovedChecks = oldChecksIds.Except(newChecksIds).Where(x => oldChecks.ContainsKey(x)).Select(y => oldChecks[y]).ToList();

            var newCreatedChecks = createdChecksIds.Where(newChecks.ContainsKey)
                .Select(y => newChecks[y])
                .ToList();

            foreach (var relation in oldRemovedChecks)
            {
                _modifier.RemoveLink(analyticSchemaSource, relation);
            }

            foreach (var check in newCreatedChecks)
            {
                // Imported items are handled as in CreateAnalyticSchema: the search set is created
                // first and the flag is cleared.
                if (check.IsImported)
                {
                    CreateSearchSet(check.Id, check.ParentId, check.Name, check.SearchRequest, check.SelectionRequests, check.SearchSetReferences);
                    check.IsImported = false;
                }

                // New links combine the role name with the item's cardinality, like links made at
                // creation.
                _modifier.AddTwoWayRelation(analyticSchemaSource.Id, check.Id, type: ObjectRelationType.Assignment, name: BimCardinalityToRelationConverter.GetRelation(relationType, check.BimCardinality));
            }
        }

        /// <summary>
        /// Id-list variant of the diff. GroupBy collapses duplicate links to one target down to the
        /// first, so only that link is removed when the target is dropped. New links get the bare
        /// role name with no cardinality.
        /// </summary>
        private void CreateChecks(List<Guid> newChecks, string relationType, IDataObject analyticSchemaSource)
        {
            var oldChecks = analyticSchemaSource.Relations
                .Where(x => x.Name.StartsWith(relationType))
                .GroupBy(x => x.TargetId)
                .ToDictionary(x => x.Key, z => z.First());

            var newChecksIds = new HashSet<Guid>(newChecks);

            var oldChecksIds = new HashSet<Guid>(oldChecks.Keys);
            
            var createdChecksIds = newChecksIds.Except(oldChecksIds);
            
            var oldRemovedChecks = oldChecksIds.Except(newChecksIds).Where(x => oldChecks.ContainsKey(x)).Select(y => oldChecks[y]).ToList();

            var newCreatedChecks = createdChecksIds.Where(newChecks.Contains).ToList();

            foreach (var relation in oldRemovedChecks)
            {
                _modifier.RemoveLink(analyticSchemaSource, relation);
            }

            foreach (var check in newCreatedChecks)
            {
                _modifier.AddTwoWayRelation(analyticSchemaSource.Id, check, type: ObjectRelationType.Assignment, name: relationType);
            }
        }
    }
}
