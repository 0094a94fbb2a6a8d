/*
 * Creates and edits BIM objects: coordination models under a parent, model parts built through a
 * builder and a strategy, and recreated model parts. It also attaches solids, placement and an
 * index to existing parts.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate
{
    public interface IBimObjectModifier
    {
        Task<Guid> CreateCoordinationModelAsync(INObject parent);
        IModelPartBuilder CreateModelPart(IFileChangeInfo changeInfo, IModelPartStrategy modelPartStrategy);
        IModelPartBuilder EditModelPart(IFileChangeInfo changeInfo, IModelPartStrategy modelPartStrategy);
        Task RecreateModelPartAsync(INObject source);
        /// <summary>
        /// Create and edit return builders, and Apply is the separate step, with an isFinal flag.
        /// </summary>
        void Apply(bool isFinal = false);

        void AddSolidsToModelPart(INObject modelPart, string solidsFilename);
        void AddPlacement(INObject modelPart, ModelPartPlacement placement);
        void AddIndexToModelPart(INObject modelPart, string fileName, DateTime timeStamp, string indexDirectory);
    }
}
