/*
 * Updates a coordination model that is passed as an object rather than by id.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    public interface IModelMetadataVersionUpdater
    {
        void Update(INObject coordinationModel);
    }
}
