/*
 * Forwards server-operation requests to two command proxies, resolved from the objects repository
 * under Constants.BimServerName and Constants.CadFarmName. Listing calls put WithTimeout on the
 * remote task and then pass it through RunAsyncWithCancel. Cancel and repeat requests go through
 * the shared ProcessingServerCommands helpers, and the repeat calls pick their target by server
 * name.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.AsyncServices
{
    internal class ServerManagerService : IServerManagerService
    {
        private readonly IObjectsRepository _repository;
        private readonly IBimOperationsManager _serverManager;
        private readonly ICadFarmOperationManager _cadOperationManager;

        public ServerManagerService(IObjectsRepository repository)
        {
            _repository = repository;
            // Both proxies are resolved once here and reused by every call.
            _serverManager = repository.GetServerCommandProxy<IBimOperationsManager>(Constants.BimServerName);
            _cadOperationManager = repository.GetServerCommandProxy<ICadFarmOperationManager>(Constants.CadFarmName);
        }

        public Task<string> GetVersionAsync(CancellationToken token)
        {
            // Returns the proxy task directly, without using the token.
            return _serverManager.GetVersion();
        }

        public Task<IReadOnlyList<ServerOperation>> GetRecentServerOperationsAsync(int limit, int offset, CancellationToken token, TimeSpan timeout)
        {
            // The remote listing starts before it is wrapped. A TimeoutException from WithTimeout
            // and a cancellation both reach the caller through the returned task.
            return token.RunAsyncWithCancel(_serverManager.GetRecentServerOperationsAsync(limit, offset)
                .WithTimeout(timeout));
        }

        public Task RequestCancelProcessingAsync(Guid operationId, CancellationToken token)
        {
            return token.RunAsyncWithCancel(ProcessingServerCommands.CancelTask(_repository, operationId, token));
        }

        public Task RequestRepeatProcessingAsync(Guid operationId, CancellationToken token)
        {
            return token.RunAsyncWithCancel(ProcessingServerCommands.RequestRepeatAsync(_repository, Constants.BimServerName, operationId));
        }

        public Task<IReadOnlyList<ServerOperation>> GetRecentCadOperationsAsync(int limit, int offset, CancellationToken token, TimeSpan timeout)
        {
            return token.RunAsyncWithCancel(_cadOperationManager.GetRecentServerOperations(limit, offset)
                .WithTimeout(timeout));
        }

        public Task RequestCancelCadProcessingAsync(Guid operationId, CancellationToken token)
        {
            // Sends the same cancel command as RequestCancelProcessingAsync. Only the repeat
            // methods differ, by server name.
            return token.RunAsyncWithCancel(ProcessingServerCommands.CancelTask(_repository, operationId, token));
        }

        public Task RequestRepeatCadProcessingAsync(Guid operationId, CancellationToken token)
        {
            return token.RunAsyncWithCancel(ProcessingServerCommands.RequestRepeatAsync(_repository, Constants.CadFarmName, operationId));
        }
    }
}
