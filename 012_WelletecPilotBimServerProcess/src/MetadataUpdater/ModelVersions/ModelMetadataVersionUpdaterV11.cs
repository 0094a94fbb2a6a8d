/*
 * Links each collision journal in a coordination model to the two search sets named in its
 * attributes. The model's search-set folder and journal folder are found among its children, and
 * the journals are loaded from the journal folder. A new "CollisionDetector" folder is then
 * created under the search-set folder. For each journal, custom relations "bimRelationA" and
 * "bimRelationB" are added from its left and right search sets to the journal. All of these edits
 * go onto one modifier and are applied with a single Apply call at the end.
 */
using System;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    class ModelMetadataVersionUpdaterV11 : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;

        public ModelMetadataVersionUpdaterV11(IDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public void Update(INObject coordinationModel)
        {
            AddSearchSetsForCollisionJournals(coordinationModel);
        }

        private void AddSearchSetsForCollisionJournals(INObject coordinationModel)
        {
            var searchFolderType = _dataSource.GetType("bim_searchSetsFolder");
            var collisionJournalFolderType = _dataSource.GetType("bim_modelCheckerJournalsFolder");

            var searchFolder = coordinationModel.Children.FirstOrDefault(c => c.TypeId == searchFolderType.Id);
            var collisionJournalFolder = coordinationModel.Children.FirstOrDefault(c => c.TypeId == collisionJournalFolderType.Id);
            // A missing journal folder child, or a null result from GetObject, ends the step
            // without changes.
            if (collisionJournalFolder == null)
                return;
            var collisionJournalFolderObject = _dataSource.GetObject(collisionJournalFolder.ObjectId);
            
            if (collisionJournalFolderObject == null)
                return;

            var collisionJournalIds = collisionJournalFolderObject.Children.Select(c => c.ObjectId).ToList();
            // If the journal folder has no children, the method returns before a modifier is
            // obtained, so no "CollisionDetector" folder is created.
            if (!collisionJournalIds.Any())
                return;

            var collisionJournals = _dataSource.GetObjects(collisionJournalIds.ToArray());

            var modifier = _dataSource.GetModifier();
            // The new folder reuses the search-set folder type and is created even if no journal
            // later gets relations.
            var collisionSearchSetFolderId = CreateSearchSetFolder(searchFolder.ObjectId, "CollisionDetector", modifier, searchFolderType.Id);

            foreach (var collisionJournal in collisionJournals)
            {
                var (leftSearchSetId, rightSearchSetId) = GetSearchSetsIds(collisionJournal);
                var leftSearchSet = _dataSource.GetObject(leftSearchSetId);
                // GetSearchSetsIds returns (Empty, Empty) whenever either attribute is missing or
                // fails to parse, so such journals get no relations.
                if (leftSearchSetId == Guid.Empty && rightSearchSetId == Guid.Empty)
                    continue;

                modifier.AddRelation(leftSearchSetId, collisionJournal.Id, RelationType.Custom, "bimRelationA");
                modifier.AddRelation(rightSearchSetId, collisionJournal.Id, RelationType.Custom, "bimRelationB");

            }

            modifier.Apply();
        }

        private (Guid leftSearchSetId, Guid redhtSearchSetId) GetSearchSetsIds(INObject obj)
        {
            // All four conditions must hold. Each value goes through ToString before parsing, so
            // both Guid and string attribute values work. For example, having only
            // "leftSearchSetId" still gives (Empty, Empty).
            if (obj.Attributes.TryGetValue("leftSearchSetId", out var oldLeftSearchSetIdValue) &&
                obj.Attributes.TryGetValue("rightSearchSetId", out var oldRightSearchSetIdValue) &&
                Guid.TryParse(oldLeftSearchSetIdValue.ToString(), out var oldLeftSearchSetId) &&
                Guid.TryParse(oldRightSearchSetIdValue.ToString(), out var oldRightSearchSetId))
            {
                return (oldLeftSearchSetId, oldRightSearchSetId);
            }

            return (Guid.Empty, Guid.Empty);
        }

        public Guid CreateSearchSetFolder(Guid parentId, string name, IModifier modifier, int typeId)
        {
            // The id is generated here because the modifier takes a caller-chosen id, which is
            // returned so later edits on the same modifier can refer to the folder.
            var objectId = Guid.NewGuid();
            modifier.CreateObject(objectId, parentId, typeId)
                .SetAttribute("name", name);
            return objectId;
        }
    }
}
