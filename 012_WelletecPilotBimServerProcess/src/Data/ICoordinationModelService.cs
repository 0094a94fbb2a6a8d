/*
 * Extends the coordination model manager. It maps a model object's id to its project, coordination
 * model or model part, finds a child's coordination model, lists part ids with an optional int
 * filter, and recreates model parts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.Data
{
    public interface ICoordinationModelService : ICoordinationModelManager
    {
        INObject GetProject(Guid ifcObjectId);

        INObject GetCoordinationModel(Guid ifcObjectId);

        INObject GetModelPart(Guid ifcObjectId);

        HashSet<Guid> GetAllModelParts(Guid ifcCoordinationModelId, List<int> filter = null);

        INObject FindCoordinationModel(INObject child);

        Task RecreateModelPartAsync(INObject oldModelPart);
    }
}
