using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// Processes the model file of an object.
    /// </summary>
    public interface IFileOperationManager
    {
        Task ProcessAsync(Guid fileObjectId);

        Task ProcessAsync(Guid fileObjectId, Guid taskId);
    }
}
