using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// Builds the model of an object again from its file.
    /// </summary>
    public interface IRebuildManager
    {
        Task RebuildAsync(Guid ifcObjectId, Guid newOperationId);
    }
}
