/*
 * Ensures that a coordination model has a child of type "bim_informationModelCheckFolder". If no
 * child has that type, one is created under the model with a fresh id and applied immediately.
 * Running it again adds nothing, because the existing child stops it.
 */
using System;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions;

public class ModelMetadataVersionUpdaterV14 : IModelMetadataVersionUpdater
{
    private readonly IDataSource _dataSource;

    public ModelMetadataVersionUpdaterV14(IDataSource dataSource)
    {
        _dataSource = dataSource;
    }

    public void Update(INObject coordinationModel)
    {
        AddBimModelCheckFolderToCoordinationModel(coordinationModel);
    }

    private void AddBimModelCheckFolderToCoordinationModel(INObject coordinationModel)
    {
        var checkFolder = _dataSource.GetType("bim_informationModelCheckFolder");
        // The check uses only the model's direct children, so a folder of that type deeper in the
        // tree does not count.
        var hasCheckFolder = coordinationModel.Children.Any(c => c.TypeId == checkFolder.Id);
        if (hasCheckFolder)
            return;

        var modifier = _dataSource.GetModifier();
        modifier.CreateObject(Guid.NewGuid(), coordinationModel.Id, checkFolder.Id);
        modifier.Apply();
    }
}
