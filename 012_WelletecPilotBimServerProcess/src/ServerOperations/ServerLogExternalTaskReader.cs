/*
 * Serves the same read interface as the SQLite reader, but takes its operations from the external
 * task service instead of a local file. The recent list merges four separate per-kind queries into
 * one list sorted by time. Single lookups block on the async service call. The API is injected, so
 * disposal has nothing to release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ExternalQueue.ExternalTask;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    internal class ServerLogExternalTaskReader : IServerLogDatabaseReader
    {
        private readonly IExternalTasksAsyncApi _externalTasksAsyncApi;

        public ServerLogExternalTaskReader(IExternalTasksAsyncApi externalTasksAsyncApi)
        {
            _externalTasksAsyncApi = externalTasksAsyncApi;
        }

        public async Task<IReadOnlyList<ServerOperation>> GetRecentServerOperationsAsync(int limit, int offset)
        {
            // The capacity is only an initial size, and the list grows past it when needed.
            var tasks = new List<ServerOperation>(150);

            // Each kind is queried with the same window, from DateTime.MinValue to now, and with
            // the same limit and offset. The merged list can therefore hold up to four times limit
            // entries: for limit 50, as many as 200.
            var readTextTasks = await _externalTasksAsyncApi.LoadExternalTasksAsync("pilot.bim.file.process", null, DateTime.MinValue, DateTime.UtcNow, limit, offset);

            tasks.AddRange(readTextTasks.Select(ServerOperationsHelper.Create));

            var collisionDetectTasks = await _externalTasksAsyncApi.LoadExternalTasksAsync("pilot.bim.collisions.detect", null, DateTime.MinValue, DateTime.UtcNow, limit, offset);
            tasks.AddRange(collisionDetectTasks.Select(ServerOperationsHelper.Create));

            var modelCheckTasks = await _externalTasksAsyncApi.LoadExternalTasksAsync("pilot.bim.model.check", null, DateTime.MinValue, DateTime.UtcNow, limit, offset);
            tasks.AddRange(modelCheckTasks.Select(ServerOperationsHelper.Create));

            var metadataUpdateTasks = await _externalTasksAsyncApi.LoadExternalTasksAsync("pilot.bim.metadata.update", null, DateTime.MinValue, DateTime.UtcNow, limit, offset);
            tasks.AddRange(metadataUpdateTasks.Select(ServerOperationsHelper.Create));

            // The merged list is ordered by TimeStampUtc ascending, oldest first, across all four
            // kinds.
            tasks.Sort((x, y) => x.TimeStampUtc.CompareTo(y.TimeStampUtc));
            return tasks;
        }

        public IReadOnlyList<ServerOperation> GetOperationsByStatus(ServerOperationStatus[] statuses)
        {
            return Enumerable.Empty<ServerOperation>().ToList();
        }

        public ServerOperation GetOperation(Guid operationId)
        {
            // Blocks the calling thread until the service answers. A null task becomes the same
            // not-found exception that the SQLite reader throws.
            var externalTask = _externalTasksAsyncApi.GetExternalTaskAsync(operationId).GetAwaiter().GetResult();
            if (externalTask == null)
                throw new Exception($"Can not find operation with id = {operationId} .");
            return ServerOperationsHelper.Create(externalTask);
        }

        public void Dispose()
        {
        }
    }
}
