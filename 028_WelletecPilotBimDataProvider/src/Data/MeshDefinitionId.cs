/*
 * Pairs a mesh id with the id of the model part that holds it, both fixed at construction.
 */
using System;
using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.Bim.DataProvider.Data
{
    public class MeshDefinitionId : IMeshDefinitionId
    {
        public Guid MeshId { get; }
        public Guid ModelPartId { get; }

        public MeshDefinitionId(Guid meshId, Guid modelPartId)
        {
            MeshId = meshId;
            ModelPartId = modelPartId;
        }
    }
}
