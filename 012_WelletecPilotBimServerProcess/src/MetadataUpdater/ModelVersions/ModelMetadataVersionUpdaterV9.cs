/*
 * Metadata upgrade step that gives a coordination model a search sets folder when it has none. The
 * check looks only at direct children, by type. Running the step again therefore leaves the model
 * unchanged, and each creation is committed by its own modifier's Apply.
 */
using System;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    /// <summary>
    /// Версия 9: Добавление папки "Наборы поиска"
    /// </summary>
    internal class ModelMetadataVersionUpdaterV9 : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;

        public ModelMetadataVersionUpdaterV9(IDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public void Update(INObject coordinationModel)
        {
            AddSearchSetsFolderToCoordinationModel(coordinationModel);
        }

        private void AddSearchSetsFolderToCoordinationModel(INObject coordinationModel)
        {
            var searchFolderType = _dataSource.GetType("bim_searchSetsFolder");

            // если папка уже есть, выходим
            if (coordinationModel.Children.Any(c => c.TypeId == searchFolderType.Id))
                return;

            var modifier = _dataSource.GetModifier();
            // The new folder gets a fresh Guid, and the coordination model becomes its parent.
            modifier.CreateObject(Guid.NewGuid(), coordinationModel.Id, searchFolderType.Id);
            modifier.Apply();
        }
    }
}
