/*
 * Declares the staleness check and the metadata update calls for coordination models, which report
 * their outcome as a result value.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer
{
    public interface ICoordinationModelUpdater
    {
        bool IsOutdated(IDataObject coordinationModel);
        UpdateCoordinationModelResult UpdateModelMetadata(Guid coordinationModelId);
        UpdateCoordinationModelResult TryUpdateCoordinationModelIfNeeded(IDataObject coordinationModel);
    }
}
