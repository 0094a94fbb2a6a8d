/*
 * Identifies an element by the model part holding it and its node id, exposed as ElementId.
 */
using System;
using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.Bim.DataProvider.Data
{
    public class ModelElementId : IModelElementId
    {
        public ModelElementId(Guid modelPartId, Guid nodeId)
        {
            ModelPartId = modelPartId;
            ElementId = nodeId;
        }

        public Guid ModelPartId { get; }
        public Guid ElementId { get; }
    }
}
