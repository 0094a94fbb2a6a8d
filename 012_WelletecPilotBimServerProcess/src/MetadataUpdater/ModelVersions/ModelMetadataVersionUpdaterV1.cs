/*
 * Version 1 step: gives every model part of a coordination model a remarks folder if it lacks one.
 */
using System;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions;

//introduction of versioning
public class ModelMetadataVersionUpdaterV1 : IModelMetadataVersionUpdater
{
    private readonly IDataSource _dataSource;
    private readonly ICoordinationModelService _coordinationModelService;

    public ModelMetadataVersionUpdaterV1(IDataSource dataSource, ICoordinationModelService coordinationModelService)
    {
        _dataSource = dataSource;
        _coordinationModelService = coordinationModelService;
    }

    public void Update(INObject coordinationModel)
    {
        AddRemarksFolderToModelPart(coordinationModel);
    }

    private void AddRemarksFolderToModelPart(INObject coordinationModel)
    {
        // All model part types are looked up so the coordination model service can collect the ids
        // of parts of any of those types.
        var bimModelTypes = _dataSource.GetTypes(BimSystemTypeNames.AllModelParts());
        var remarksFolderType = _dataSource.GetType(BimTypeNames.ModelRemarksFolder);

        var modelParts = _coordinationModelService.GetAllModelParts(coordinationModel.Id,
            bimModelTypes.Select(x => x.Id).ToList());

        foreach (var modelPartId in modelParts)
        {
            var modelPart = _dataSource.GetObject(modelPartId);

            // Only parts with no direct child of the remarks folder type get one, so running the
            // step again adds no duplicates.
            if (!modelPart.Children.Any(c=>c.TypeId == remarksFolderType.Id))
            {
                var modifier = _dataSource.GetModifier();
                modifier.CreateObject(Guid.NewGuid(), modelPartId, remarksFolderType.Id);
                // Each new folder is applied as its own change set, and that change set is not
                // waited for here.
                modifier.Apply();
            }
        }
    }
}
