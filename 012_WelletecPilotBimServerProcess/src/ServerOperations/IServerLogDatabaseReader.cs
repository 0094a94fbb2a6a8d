/*
 * Reads logged server operations: a paged recent list, those matching any of several statuses, or
 * one by id.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    public interface IServerLogDatabaseReader : IDisposable
    {
        Task<IReadOnlyList<ServerOperation>> GetRecentServerOperationsAsync(int limit, int offset = 0);

        IReadOnlyList<ServerOperation> GetOperationsByStatus(ServerOperationStatus[] statuses);

        ServerOperation GetOperation(Guid operationId);
    }
}
