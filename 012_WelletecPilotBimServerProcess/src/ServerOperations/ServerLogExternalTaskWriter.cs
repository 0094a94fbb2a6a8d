/*
 * Pushes server operation updates to the external task service. Each ServerOperation is converted
 * to the service's task form, and the call blocks until the update finishes, so callers keep a
 * synchronous write interface.
 */
using System;
using Welletec.Pilot.BimConverters.Core.ExternalQueue.ExternalTask;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    internal class ServerLogExternalTaskWriter : IServerLogDatabaseWriter
    {
        private readonly IExternalTasksAsyncApi _externalTasksAsyncApi;

        public ServerLogExternalTaskWriter(IExternalTasksAsyncApi externalTasksAsyncApi)
        {
            _externalTasksAsyncApi = externalTasksAsyncApi;
        }

        public void UpdateServerOperation(ServerOperation serverOperation)
        {
            _externalTasksAsyncApi.UpdateExternalTaskAsync(ServerOperationsHelper.Convert(serverOperation)).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
        }
    }
}
