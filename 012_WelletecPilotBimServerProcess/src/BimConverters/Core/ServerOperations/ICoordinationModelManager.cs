using System;

namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// Coordination models of the projects, as the clients ask for them through server commands.
    /// </summary>
    public interface ICoordinationModelManager
    {
        void CreateCoordinationModelIfNotExists(Guid projectId);

        void SetModelVirtualOriginSource(Guid modelId, Guid? sourceId);
    }
}
