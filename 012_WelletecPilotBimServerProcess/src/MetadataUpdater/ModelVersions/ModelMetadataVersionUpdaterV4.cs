/*
 * A version step whose Update does nothing, so the model passes through this version without
 * changes.
 */
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    internal class ModelMetadataVersionUpdaterV4 : IModelMetadataVersionUpdater
    {
        public void Update(INObject coordinationModel)
        {
        }
    }
}
