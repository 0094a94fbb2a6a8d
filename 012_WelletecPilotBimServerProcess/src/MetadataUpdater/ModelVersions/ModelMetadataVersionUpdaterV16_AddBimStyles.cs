/*
 * Adds a styles folder to a coordination model that lacks one and fills it with default style
 * objects; if a styles folder already exists, nothing is changed. Otherwise the folder creation
 * and the default objects, which receive the search sets folder id, are queued on one modifier and
 * written by a single Apply.
 */
using System;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    public class ModelMetadataVersionUpdaterV16_AddBimStyles : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;

        public ModelMetadataVersionUpdaterV16_AddBimStyles(IDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public void Update(INObject coordinationModel)
        {
            var modifier = _dataSource.GetModifier();
            var stylesFolderId = AddStylesFolderToCoordinationModel(coordinationModel, modifier);
            if (stylesFolderId == Guid.Empty)
                return;

            var coordinationModelObject = _dataSource.GetObject(coordinationModel.Id);
            var searchFolderType = _dataSource.GetType("bim_searchSetsFolder");
            // The coordination model is fetched again and must already have a search sets folder
            // child, because First throws when none matches.
            var searchFolderId = coordinationModelObject.Children.First(c => c.TypeId == searchFolderType.Id).ObjectId;
            
            BimDefaultObjectCreator.CreateStyleDefaultObjects(_dataSource, searchFolderId, modifier, stylesFolderId);
            modifier.Apply();
        }
        
        
        private Guid AddStylesFolderToCoordinationModel(INObject coordinationModel, IModifier modifier)
        {
            var styleFolder = _dataSource.GetType("bim_styleFolder");
            var style = _dataSource.GetType("bim_style");

            if (coordinationModel.Children.Any(c => c.TypeId == styleFolder.Id))
                return Guid.Empty;

            var stylesFolderId = Guid.NewGuid();
            modifier.CreateObject(stylesFolderId, coordinationModel.Id, styleFolder.Id);

            return stylesFolderId;
        }
    }
}
