/*
 * Wraps another change processor and, after a successful create or update, starts follow-up checks
 * in the changed object's coordination model. Process first awaits the wrapped processor and goes
 * further only on a true result. It then finds collision journals and information model checks in
 * folders under the coordination model, keeps those whose startAutomatically attribute is nonzero,
 * and passes each one to the collision detector or the model checker. The wrapped processor's
 * result is returned unchanged, whatever the follow-up does.
 */
using Welletec.Pilot.BimUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimUtils.CollisionDetector;

namespace Welletec.Pilot.BimServer.Process.ChangeProcessor
{
    internal class ChangeProcessProxy : IChangeProcess
    {
        private readonly IDataSource _dataSource;
        private readonly ICoordinationModelService _coordinationModelService;
        private readonly IChangeProcess _process;
        private readonly ICollisionDetector _collisionDetector;
        private readonly IBimModelChecker _bimModelChecker;

        public ChangeProcessProxy(
            IDataSource dataSource,
            ICoordinationModelService coordinationModelService,
            IChangeProcess process,
            ICollisionDetector collisionDetector,
            IBimModelChecker bimModelChecker)
        {
            _dataSource = dataSource;
            _coordinationModelService = coordinationModelService;
            _process = process;
            _collisionDetector = collisionDetector;
            _bimModelChecker = bimModelChecker;
        }

        public async Task<bool> Process(Guid newOperationId, ProcessType processType, DChange change)
        {
            var result = await _process.Process(newOperationId, processType, change);
            // A failed change, or any process type other than Create or Update, skips every
            // follow-up check.
            if (result && (processType == ProcessType.Create || processType == ProcessType.Update))
            {
                var suitableJournals = GetSuitableJournals(change.New.Id);
                foreach (var journal in suitableJournals)
                {
                    var journalObjectId = journal.Id;
                    var changeCreatorId = change.New.CreatorId;
                    // A journal keeps its two search sets as relations named bimRelationA and
                    // bimRelationB, and the target ids of each become set A and set B.
                    var searchSetA = GetSearchSets(journal, "bimRelationA");
                    var searchSetB = GetSearchSets(journal, "bimRelationB");
                    _collisionDetector.DetectCollisions(
                        journalObjectId,
                        searchSetA,
                        searchSetB,
                        changeCreatorId);
                }

                var sutableBimModelChecks = GetSutableBimModelChecks(change.New.Id);
                foreach (var check in sutableBimModelChecks)
                {
                    var checkObjecId = check.Id;
                    var changeCreatorId = change.New.CreatorId;
                    // Every check run gets its own new Guid.
                    _bimModelChecker.CheckModel(checkObjecId, changeCreatorId, Guid.NewGuid());
                }
            }
            return result;
        }

        /// <summary>
        /// Collects the target id of every relation with exactly this name, and gives an empty list
        /// when none match.
        /// </summary>
        private List<Guid> GetSearchSets(INObject journal, string relationName)
        {
            return journal.Relations.Where(x => x.Name == relationName)
                .Select(x => x.TargetId).ToList();
        }

        //Ищем Журналы, у которых stratAutomatically = true и которые находятся в папке Журналы (bim_modelCheckerJournalsFolder)
        //которая лежит в папке Координационная модель
        private IEnumerable<INObject> GetSuitableJournals(Guid ifcObject)
        {
            // Each guard below returns an empty sequence instead of throwing. The cases are: no
            // coordination model, an unknown journal folder type, no such folder among the model's
            // children, an empty folder, or no model part for the object.
            var coordinationModel = _coordinationModelService.GetCoordinationModel(ifcObject);
            if (coordinationModel == null) return Array.Empty<INObject>();
            var journalFolderType = _dataSource.GetType("bim_modelCheckerJournalsFolder");
            if (journalFolderType == null) return Array.Empty<INObject>();
            var journalFolder = coordinationModel.Children.FirstOrDefault(c => c.TypeId == journalFolderType.Id);
            // An ObjectId of Guid.Empty is taken to mean no journal folder was found.
            if (journalFolder.ObjectId == Guid.Empty) return Array.Empty<INObject>();
            var journalFolderObject = _dataSource.GetObject(journalFolder.ObjectId);
            if (journalFolderObject == null || !journalFolderObject.Children.Any()) return Array.Empty<INObject>();
            // The model part is only checked for presence, and its value is not used afterwards.
            var ifcModel = _coordinationModelService.GetModelPart(ifcObject);
            if (ifcModel == null) return Array.Empty<INObject>();

            // Only direct children of the journal folder are considered. A journal passes when
            // startAutomatically exists and its IntValue is nonzero, since Convert.ToBoolean maps
            // 0 to false and values such as 1 or 2 to true.
            return _dataSource.GetObjects(journalFolderObject.Children.Select(c => c.ObjectId).ToArray()).Where(j => j.Attributes.TryGetValue("startAutomatically", out var value) && Convert.ToBoolean(value.IntValue));
        }

        //Ищем информационные проверки, у которых stratAutomatically = true и которые находятся в папке Информационные проверки (bim_informationModelCheckFolder)
        //которая лежит в папке Координационная модель
        private IEnumerable<INObject> GetSutableBimModelChecks(Guid ifcSourceFileId)
        {
            // Uses the same guard sequence as GetSuitableJournals, but against the
            // information-check folder type.
            var coordinationModel = _coordinationModelService.GetCoordinationModel(ifcSourceFileId);
            if (coordinationModel == null) return Array.Empty<INObject>();
            var informationChecksFolderType = _dataSource.GetType("bim_informationModelCheckFolder");
            if (informationChecksFolderType == null) return Array.Empty<INObject>();
            var informationChecksFolder = coordinationModel.Children.FirstOrDefault(c => c.TypeId == informationChecksFolderType.Id);
            if (informationChecksFolder.ObjectId == Guid.Empty) return Array.Empty<INObject>();
            var informationChecksFolderObject = _dataSource.GetObject(informationChecksFolder.ObjectId);
            if (informationChecksFolderObject == null || !informationChecksFolderObject.Children.Any()) return Array.Empty<INObject>();
            var ifcModel = _coordinationModelService.GetModelPart(ifcSourceFileId);
            if (ifcModel == null) return Array.Empty<INObject>();

            var checks = new List<INObject>();
            var checkType = _dataSource.GetType("bim_informationModelCheck");
            var checkFolderType = _dataSource.GetType("bim_informationModelCheckFolder");

            if (checkType == null || checkFolderType == null)
            {
                return Array.Empty<INObject>();
            }

            // Walks the folder tree depth first, so checks in nested subfolders are collected as
            // well as top-level ones.
            GetBimModelChecksRecursive(informationChecksFolderObject, checks, checkType.Id, checkFolderType.Id);
            // Filtered like journals: startAutomatically must be present and nonzero.
            return checks.Where(j => j.Attributes.TryGetValue("startAutomatically", out var value) && Convert.ToBoolean(value.IntValue));
        }

        /// <summary>
        /// Adds children of the check type to result and recurses into children of the folder type,
        /// ignoring every other child type. For example, a folder holding one check and one
        /// subfolder with two checks yields three entries.
        /// </summary>
        private void GetBimModelChecksRecursive(INObject folder, List<INObject> result, int checkId, int checkFolderId)
        {
            // The children of each folder level are fetched in one batch call.
            var checksAndFolders = _dataSource.GetObjects(folder.Children.Select(c => c.ObjectId).ToArray());

            foreach (var child in checksAndFolders)
            {
                if (child.TypeId == checkId)
                {
                    result.Add(child);
                }
                else if (child.TypeId == checkFolderId)
                {
                    GetBimModelChecksRecursive(child, result, checkId, checkFolderId);
                }
            }
        }
    }
}
