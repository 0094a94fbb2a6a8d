using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// The BIM server's operations journal as its clients reach it through server commands.
    /// </summary>
    public interface IBimOperationsManager
    {
        Task<string> GetVersion();

        Task<IReadOnlyList<ServerOperation>> GetRecentServerOperationsAsync(int limit, int offset);

        Task<ServerOperation> GetOperation(Guid operationId);

        Task RequestCancelProcessing(Guid operationId);

        Task RequestRepeatProcessing(Guid operationId);

        Task RequestRepeatProcessing(Guid operationId, Guid newOperationId);
    }
}
