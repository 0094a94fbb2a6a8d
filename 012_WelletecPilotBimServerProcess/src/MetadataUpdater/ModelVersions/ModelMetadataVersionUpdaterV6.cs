/*
 * Retires a coordination model's old collisions-journals folder and makes sure it has a
 * model-checker journals folder. Update runs two steps in a fixed order: first it finds the old
 * folder through its type name and deletes it for good, then it creates the new folder unless one
 * already exists. Both steps check the model's current children before they change anything.
 * Running Update a second time on the same model therefore changes nothing.
 */
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    public class ModelMetadataVersionUpdaterV6 : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;
        private readonly IFileStorage _fileStorage;

        /// <summary>
        /// The type is resolved by name at run time. If the data source has no such type, the
        /// removal step returns at once and leaves the model as it is.
        /// </summary>
        public const string V5_BIM_MODEL_CHECKER_JOURNALS_FOLDER_TYPE_NAME = "bim_collisionsJournalsFolder";

        public ModelMetadataVersionUpdaterV6(IDataSource dataSource, IFileStorage fileStorage)
        {
            _dataSource = dataSource;
            _fileStorage = fileStorage;
        }

        public void Update(INObject coordinationModel)
        {
            // The old folder is removed before the new one is added, so when this call returns the
            // model holds only the new-style journals folder.
            RemoveV5CollisionsJournalFolderFromCoordinationModelIfExists(coordinationModel);
            AddCollisionsJournalFolderToCoordinationModel(coordinationModel);
        }

        private void RemoveV5CollisionsJournalFolderFromCoordinationModelIfExists(INObject coordinationModel)
        {
            var v5collisionsJournalFolderType = _dataSource.GetType(V5_BIM_MODEL_CHECKER_JOURNALS_FOLDER_TYPE_NAME);
            if (v5collisionsJournalFolderType == null) return;
            // If no child has the old type, the method returns here. If more than one child has
            // it, Single throws InvalidOperationException and nothing is deleted.
            if (coordinationModel.Children.All(c => c.TypeId != v5collisionsJournalFolderType.Id)) return;
            var v5CollisionsJournalFolderInCoordinationModel =
                coordinationModel.Children.Single(c => c.TypeId == v5collisionsJournalFolderType.Id);
            var modifier = _dataSource.GetModifier();
            // The folder goes to the recycle bin and is then deleted permanently. Both changes are
            // queued on one modifier and written together by the single Apply call.
            modifier.MoveToRecycleBin(v5CollisionsJournalFolderInCoordinationModel.ObjectId);
            modifier.DeletePermanently(v5CollisionsJournalFolderInCoordinationModel.ObjectId, coordinationModel.Id, _fileStorage);
            modifier.Apply();
        }

        private void AddCollisionsJournalFolderToCoordinationModel(INObject coordinationModel)
        {
            var collisionsJournalFolderType = _dataSource.GetType("bim_modelCheckerJournalsFolder");
            // At most one new folder is created per call. An existing child of this type, from an
            // earlier run or created by other code, makes the method skip creation.
            if (coordinationModel.Children.Any(c => c.TypeId == collisionsJournalFolderType.Id)) return;
            var modifier = _dataSource.GetModifier();
            modifier.CreateObject(System.Guid.NewGuid(), coordinationModel.Id, collisionsJournalFolderType.Id);
            modifier.Apply();
        }
    }
}
