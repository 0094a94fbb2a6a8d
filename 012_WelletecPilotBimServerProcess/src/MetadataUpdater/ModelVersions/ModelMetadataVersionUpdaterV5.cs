/*
 * Update is empty, so applying this version step leaves the coordination model unchanged.
 */
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    public class ModelMetadataVersionUpdaterV5 : IModelMetadataVersionUpdater
    {
        public void Update(INObject coordinationModel)
        {
        }
    }
}
