/*
 * Finds journals of the clash detection journal type under a coordination model that share
 * relation ids, and gives each of them its own newly generated relation to the same target.
 * Journal ids are gathered by walking journal folders recursively. Each journal's relations are
 * then checked against a map from relation id to the first journal seen holding it. The first
 * repeat of an id splits that pair, later repeats only replace the repeating journal's relation,
 * and each fix is applied at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    internal class ModelMetadataVersionUpdaterV18_FixCopiedCollisionJournalRelations : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;
        private readonly INType _journalType;
        private readonly INType _journalFolderType;

        public ModelMetadataVersionUpdaterV18_FixCopiedCollisionJournalRelations(IDataSource dataSource)
        {
            _dataSource = dataSource;
            _journalType = _dataSource.GetType("bim_clashDetectionJournal");
            _journalFolderType = _dataSource.GetType("bim_modelCheckerJournalsFolder");
        }

        public void Update(INObject coordinationModel)
        {
            // A HashSet, so a journal reached twice is loaded only once.
            var journalIds = new HashSet<Guid>();
            
            CollectJournalAndFolderIds(coordinationModel.Children, journalIds);
            if (!journalIds.Any())
                return;
            
            var journals = _dataSource.GetObjects(journalIds.ToArray()); 
            var modifier = _dataSource.GetModifier();
            var relationsMap = new Dictionary<Guid, INObject>();
            var splitRelationIds = new HashSet<Guid>();

            foreach (var journal in journals)
            {
                foreach (var relation in journal.Relations)
                {
                    // The first journal seen with a given relation id keeps it for now; the id is
                    // only acted on when a second journal shows it. Example: journals A, B and C
                    // all hold relation R to target T. A is recorded, B moves A and B onto new ids
                    // R1 and R2 with T, and C then drops R and gets R3.
                    if (!relationsMap.TryGetValue(relation.Id, out var relatedJournal))
                    {
                        relationsMap[relation.Id] = journal;
                        continue;
                    }
                    
                    // After the first split, each later journal with the same id only gets its
                    // own new relation.
                    if (splitRelationIds.Contains(relation.Id))
                    {
                        modifier.EditObject(journal).RemoveRelationById(relation.Id);
                        CopyRelation(relation, journal.Id, relation.TargetId, modifier);
                        modifier.Apply();
                        continue;
                    }

                    SeparateRelations(relatedJournal, journal, relation, modifier);
                    splitRelationIds.Add(relation.Id);
                }
            }
        }

        private void CollectJournalAndFolderIds(IReadOnlyList<DChild> children, HashSet<Guid> journalIds)
        {
            // Recurses one folder level per call: journals found at this level are added, and the
            // children of all folders found here are loaded together for the next call. Children
            // of any other type are ignored.
            if (children == null || !children.Any())
                return;

            var folderIds = new List<Guid>();
            foreach (var child in children)
            {
                if (child.TypeId == _journalFolderType.Id)
                    folderIds.Add(child.ObjectId);
                else if (child.TypeId == _journalType.Id)
                    journalIds.Add(child.ObjectId);
            }

            if (folderIds.Any())
            {
                var folders = _dataSource.GetObjects(folderIds.ToArray());
                var foldersChildren = folders.SelectMany(x => x.Children).ToList();
                CollectJournalAndFolderIds(foldersChildren, journalIds);
            }
        }

        private static void SeparateRelations(INObject firstJournal,
                                              INObject secondJournal,
                                              DRelation relation,
                                              IModifier modifier)
        {
            // Both journals and the target drop the shared id before each journal gets its own new
            // relation, so no id is left on two objects.
            modifier.EditObject(firstJournal).RemoveRelationById(relation.Id);
            modifier.EditObject(relation.TargetId).RemoveRelationById(relation.Id);
            modifier.EditObject(secondJournal).RemoveRelationById(relation.Id);

            CopyRelation(relation, firstJournal.Id, relation.TargetId, modifier);
            CopyRelation(relation, secondJournal.Id, relation.TargetId, modifier);
            modifier.Apply();
        }

        /// <summary>
        /// Writes the relation as a mirrored pair sharing one new id, with the source side pointing
        /// to the target and the target side pointing back. Name, type and version id are copied
        /// from the old relation.
        /// </summary>
        private static void CopyRelation(DRelation relation, Guid sourceId, Guid targetId, IModifier modifier)
        {
            var newRelationId = Guid.NewGuid();
            modifier.EditObject(sourceId).AddRelation(new DRelation
            {
                Id = newRelationId,
                Name = relation.Name,
                SourceRelationId = sourceId,
                TargetId = targetId,
                Type = relation.Type,
                VersionId = relation.VersionId
            });
            modifier.EditObject(targetId).AddRelation(new DRelation
            {
                Id = newRelationId,
                Name = relation.Name,
                SourceRelationId = targetId,
                TargetId = sourceId,
                Type = relation.Type,
                VersionId = relation.VersionId
            });
        }
    }
}
