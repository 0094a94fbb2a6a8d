/*
 * Checks whether a coordination model is outdated and updates its metadata. One method takes the
 * model's Guid and the other its IDataObject, and both return UpdateCoordinationModelResult.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater
{
    public interface ICoordinationModelUpdater
    {
        bool IsOutdated(IDataObject coordinationModel);
        Task<UpdateCoordinationModelResult> UpdateModelMetadataAsync(Guid coordinationModelId);
        Task<UpdateCoordinationModelResult> TryUpdateCoordinationModelIfNeededAsync(IDataObject coordinationModel);
    }
}
