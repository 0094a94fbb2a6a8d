/*
 * Records model-checker edits (journals, analytic schemas, search sets and their folders) as
 * changes on one shared IObjectModifier, using the object types that the type provider supplies.
 * Create methods add an object under a parent and set its attributes. Edit methods write only the
 * attributes whose value differs from the passed state. Apply and Cancel pass to the modifier's
 * Apply or Clear. Analytic schemas link to search sets through two-way References relations, named
 * from a prefix and the item's cardinality, and EditAnalyticSchema reconciles those links against
 * the stored object before it commits.
 */
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.DataClasses.Extensions;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data
{
    /// <summary>
    /// Every method writes through the one _modifier given to the constructor, so Apply, Cancel and
    /// the commits inside EditAnalyticSchema act on whatever the other methods have recorded on it.
    /// </summary>
    public class BimModelCheckerModifier : IBimModelCheckerModifier
    {
        private readonly IObjectModifier _modifier;
        private readonly IObjectsRepository _repository;
        private readonly IDialogService _dialogService;
        private readonly IModelCheckerTypeProvider _typeProvider;

        public BimModelCheckerModifier(IObjectModifier modifier, IObjectsRepository repository, IDialogService dialogService, IModelCheckerTypeProvider typeProvider)
        {
            _modifier = modifier;
            _repository = repository;
            _dialogService = dialogService;
            _typeProvider = typeProvider;
        }

        public IModelCheckerTypeProvider TypeProvider => _typeProvider;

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
        /// Creates an object of the provider's journal type; the autoRun flag is stored in
        /// startAutomatically as converted by ToInt.
        /// </summary>
        public void CreateJournal(Guid id, Guid parentId, bool autoRun, string name)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetJournalType())
                    .SetAttribute("name", name)
                    .SetAttribute("startAutomatically", autoRun.ToInt());
        }

        /// <summary>
        /// A null import state is ignored. Otherwise each Folders entry is keyed by folder id, and
        /// its value gives the parent id and name, so one search-set folder is created per entry.
        /// </summary>
        public void CreateSearchSetFolderStructure(IdsImportState importState)
        {
            if (importState == null)
            {
                return;
            }

            foreach (var folder in importState.Folders)
            {
                CreateSearchSetFolder(folder.Key, folder.Value.parentId, folder.Value.name);
            }
        }

        public void CreateJournalFolder(Guid id, Guid parentId, string name)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetJournalFolderType())
                .SetAttribute("name", name);
        }

        public void EditJournalFolder(Guid id, string name)
        {
            _modifier.EditById(id).SetAttribute("name", name);
        }

        /// <summary>
        /// Returns without touching the modifier when neither value changed; otherwise only the
        /// changed attributes are written. Example: state has Name "A" and AutoRunFlag true, and
        /// the call passes "A" and false, so only startAutomatically is set. With a null state, the
        /// nullable comparisons differ from any non-null name and from either flag value, so both
        /// attributes are written.
        /// </summary>
        public void EditJournal(Guid id, string name, bool autoRunFlag, BimModelCheckerJournalState state)
        {
            if (state?.Name == name && state?.AutoRunFlag == autoRunFlag)
            {
                return;
            }

            var journal = _modifier.EditById(id);
            if (state?.Name != name)
            {
                journal.SetAttribute("name", name);
            }

            if (state?.AutoRunFlag != autoRunFlag)
            {
                journal.SetAttribute("startAutomatically", autoRunFlag.ToInt());
            }
        }
        
        /// <summary>
        /// Creates the schema with its four attributes, then links it to each applicability and
        /// each requirement; a null list is skipped.
        /// </summary>
        public void CreateAnalyticSchema(Guid id, Guid parentId, string name, string description, long minOccures, long maxOccures, List<BimModelCheckerSearchItem> applicabilities, List<BimModelCheckerSearchItem> requirements)
        {
            
            _modifier.CreateById(id, parentId, _typeProvider.GetAnalyticSchemaType())
                .SetAttribute("name", name)
                .SetAttribute("description", description)
                .SetAttribute("minOccures", minOccures)
                .SetAttribute("maxOccures", maxOccures);
            if (applicabilities != null)
            {
                foreach (var applicability in applicabilities)
                {
                    // An imported item gets its search set created under its ParentId before the
                    // link is added; clearing IsImported stops a later call with the same item
                    // from creating it twice.
                    if (applicability.IsImported)
                    {
                        CreateSearchSet(applicability.Id, applicability.ParentId, applicability.Name, applicability.SearchRequest);
                        applicability.IsImported = false;
                    }
                    // The relation name is built from the bimMCApplicability prefix and the item's
                    // cardinality, and CreateChecks later finds these links by that prefix.
                    _modifier.AddTwoWayRelation(id, applicability.Id, ObjectRelationType.References, BimCardinalityToRelationConverter.GetRelation("bimMCApplicability", applicability.BimCardinality));
                }
            }
            if (requirements != null)
            {
                foreach (var requirement in requirements)
                {
                    if (requirement.IsImported)
                    {
                        CreateSearchSet(requirement.Id, requirement.ParentId, requirement.Name, requirement.SearchRequest);
                        requirement.IsImported = false;
                    }
                    _modifier.AddTwoWayRelation(id, requirement.Id, ObjectRelationType.References, BimCardinalityToRelationConverter.GetRelation("bimMCRequirement", requirement.BimCardinality) );
                }
            }
        }
        
        /// <summary>
        /// Writes only the attributes that differ from state, then reconciles both link groups.
        /// Being async void, it returns to its caller at the await and cannot be awaited, so the
        /// link changes and the final Apply run after the repository lookup completes.
        /// </summary>
        public async void EditAnalyticSchema(Guid id, string name, string description, long minOccures, long maxOccures, Dictionary<Guid, BimModelCheckerSearchItem> newAplicabilities, Dictionary<Guid, BimModelCheckerSearchItem> newRequirenments, BimModelCheckerAnalyticSchemaState state)
        {
            var analyticSchema = _modifier.EditById(id);
            if (state?.Name != name)
            {
                analyticSchema.SetAttribute("name", name);
            }

            if (state?.Description != description)
            {
                analyticSchema.SetAttribute("description", description);
            }

            if (state?.MinOccures != minOccures)
            {
                analyticSchema.SetAttribute("minOccures", minOccures);
            }

            if (state?.MaxOccures != maxOccures)
            {
                analyticSchema.SetAttribute("maxOccures", maxOccures);
            }

            // Loads the stored schema by state.Id on the dialog service's dispatcher so
            // CreateChecks can compare its current relations with the requested ones; state is
            // dereferenced directly here.
            IDataObject analyticSchemaSource = await _repository.GetObjectAsync(state.Id, _dialogService.Dispatcher);

            CreateChecks(newAplicabilities, "bimMCApplicability", analyticSchemaSource);
            CreateChecks(newRequirenments, "bimMCRequirement", analyticSchemaSource);

            _modifier.Apply();
        }

        public void CreateAnalyticSchemaFolder(Guid id, Guid parentId, string name)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetAnalyticSchemaFolderType())
                .SetAttribute("name", name);
        }

        /// <summary>
        /// Unlike EditJournal, state is dereferenced without a null check, so it must not be null;
        /// the name is written only when it changed.
        /// </summary>
        public void EditAnalyticSchemaFolder(Guid id, string name, BimModelCheckerAnalyticSchemaFolderState state)
        {
            if (name != state.Name)
            {
                _modifier.EditById(id).SetAttribute("name", name);
            }
        }

        public void CreateSearchSetFolder(Guid id, Guid parentId, string name)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetSearchSetTFolderType())
                .SetAttribute("name", name);
        }

        public void CreateSearchSet(Guid id, Guid parentId, string name, string request)
        {
            _modifier.CreateById(id, parentId, _typeProvider.GetSearchSetType())
                .SetAttribute("name", name)
                .SetAttribute("searchRequest", request);
        }

        /// <summary>
        /// Makes the schema's links whose names start with relationType match the keys of
        /// newChecks: it unlinks targets that are no longer wanted and links new ones, creating
        /// search sets for imported items first.
        /// </summary>
        private void CreateChecks(Dictionary<Guid, BimModelCheckerSearchItem> newChecks, string relationType, IDataObject analyticSchemaSource)
        {
            // Old links are keyed by TargetId; ToDictionary throws if two matching relations share
            // a target.
            var oldChecks = analyticSchemaSource.Relations.Where(x => x.Name.StartsWith(relationType)).ToDictionary(x => x.TargetId);
            var oldChecksIds = new HashSet<Guid>(oldChecks.Keys);

            var newChecksIds = new HashSet<Guid>(newChecks.Keys);

            var notExistIds = newChecksIds.Except(oldChecksIds);

            // Example: old targets {A, B} and new keys {B, C} give A to unlink and C to link,
            // while B is left as it is.
            var deletedChecksRelations = oldChecksIds.Except(newChecksIds).Where(x => oldChecks.ContainsKey(x)).Select(y => oldChecks[y]).ToList();
            var addedNewChecks = notExistIds.Where(x => newChecks.ContainsKey(x)).Select(y => newChecks[y]).ToList();
            foreach (var check in deletedChecksRelations)
            {
                _modifier.RemoveLink(analyticSchemaSource, check);
            }
            // Removals are committed on their own before any link is added.
            _modifier.Apply();

            foreach (var check in addedNewChecks)
            {
                if (check.IsImported)
                {
                    CreateSearchSet(check.Id, check.ParentId, check.Name, check.SearchRequest);
                    check.IsImported = false;
                }
                // New links carry the item's cardinality, as in CreateAnalyticSchema.
                _modifier.AddTwoWayRelation(analyticSchemaSource.Id, check.Id, ObjectRelationType.References, BimCardinalityToRelationConverter.GetRelation(relationType, check.BimCardinality));
            }
            // Commits the added links together with any search sets created for imported items.
            _modifier.Apply();
        }
    }
}
