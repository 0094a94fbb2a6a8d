/*
 * Updates model metadata for one coordination model, given its id.
 */
using System;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater
{
    internal interface IModelMetadataUpdaterProcessor
    {
        void UpdateModelMetadata(Guid coordinationModelId);
    }
}
