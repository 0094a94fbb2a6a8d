/*
 * Creates and tracks server operations. CreateOperation returns the builder through which later
 * progress is reported. The other members cancel, fail, list in pages, look up, or test the cancel
 * flag of an operation by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.BimServerManager
{
    internal interface IServerOperationsManager
    {
        IOperationBuilder CreateOperation(Guid newOperationId, int creatorId, string filename, Guid ifcObjectId, ProcessType processType);

        void RequestCancelOperation(Guid id);

        void EndOperationWithError(Guid id, string errorMessage);

        /// <summary>
        /// Paged by limit and offset; offset defaults to zero.
        /// </summary>
        Task<IReadOnlyList<ServerOperation>> GetRecentServerOperationsAsync(int limit, int offset = 0);

        bool IsOperationCancellationRequested(Guid operationId);

        ServerOperation GetOperation(Guid operationId);
    }
}
