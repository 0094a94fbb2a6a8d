/*
 * Makes sure every model part of a coordination model has a relation proxy folder child. Parts of
 * all model part types are listed through the coordination model service, and each part is loaded
 * and checked. A folder is created only for parts lacking one, each with its own modifier and
 * Apply, so parts already handled stay written if a later one throws.
 */
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    public class ModelMetadataVersionUpdaterV3 : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;
        private readonly ICoordinationModelService _coordinationModelService;

        public ModelMetadataVersionUpdaterV3(IDataSource dataSource, ICoordinationModelService coordinationModelService)
        {
            _dataSource = dataSource;
            _coordinationModelService = coordinationModelService;
        }

        public void Update(INObject coordinationModel)
        {
            AddRelationProxyFolderToModelPart(coordinationModel);
        }
        
        private void AddRelationProxyFolderToModelPart(INObject coordinationModel)
        {
            var modelPartTypes = _dataSource.GetTypes(BimSystemTypeNames.AllModelParts());
            var relationProxyFolderType = _dataSource.GetType("bim_relationProxyFolder");
            
            var modelPartIds = _coordinationModelService.GetAllModelParts(coordinationModel.Id, modelPartTypes.Select(x => x.Id).ToList());
            foreach (var objectId in modelPartIds)
            {
                var modelPartObject = _dataSource.GetObject(objectId);
                if (!modelPartObject.Children.Any(c => c.TypeId == relationProxyFolderType.Id))
                {
                    var modifier = _dataSource.GetModifier();
                    modifier.CreateObject(System.Guid.NewGuid(), objectId, relationProxyFolderType.Id);
                    modifier.Apply();
                }
            }
        }
    }
}
