/*
 * Updates a coordination model's metadata for an operation and an initiator id.
 */
using System;

namespace Welletec.Pilot.BimUtils.MetadataUpdater
{
    public interface IModelMetadataUpdater
    {
        void UpdateModelMetadata(Guid coordinationModelId, Guid operationId, int initiatorId);
    }
}
