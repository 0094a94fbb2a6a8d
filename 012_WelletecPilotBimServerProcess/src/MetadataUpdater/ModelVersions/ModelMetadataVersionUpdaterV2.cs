/*
 * Adds a viewpoints folder to a coordination model that has none among its direct children. When
 * one exists nothing happens, so running it again changes nothing; otherwise one folder with a new
 * id is created and written by its own Apply.
 */
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    public class ModelMetadataVersionUpdaterV2 : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;

        public ModelMetadataVersionUpdaterV2(IDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public void Update(INObject coordinationModel)
        {
            AddViewpointsFolderToCoordinationModel(coordinationModel);
        }

        private void AddViewpointsFolderToCoordinationModel(INObject coordinationModel)
        {
            var viewpointsFolderType = _dataSource.GetType("bim_viewPointsFolder");
            if (coordinationModel.Children.Any(c => c.TypeId == viewpointsFolderType.Id))
                return;

            var modifier = _dataSource.GetModifier();
            modifier.CreateObject(System.Guid.NewGuid(), coordinationModel.Id, viewpointsFolderType.Id);
            modifier.Apply();
        }
    }
}
