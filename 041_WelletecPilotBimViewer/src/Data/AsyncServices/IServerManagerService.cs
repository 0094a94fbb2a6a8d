/*
 * Declares asynchronous server contracts: loading common service settings, passing request errors
 * to a listener, and listing, cancelling or repeating server and CAD operations by their Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimViewer.Data.AsyncServices
{
    public interface ICommonSettingsService
    {
        Task<BimUtils.SettingsData.ServiceSettings> GetServiceSettingsAsync(CancellationToken token);
    }

    public interface IRequestExceptionListener
    {
        void OnError(Exception e);
    }

    public interface IServerManagerService
    {
        Task<string> GetVersionAsync(CancellationToken token);

        /// <summary>
        /// Returns a page of operations picked by limit and offset. It takes a cancellation token
        /// and, separately, a TimeSpan timeout.
        /// </summary>
        Task<IReadOnlyList<ServerOperation>> GetRecentServerOperationsAsync(int limit, int offset, CancellationToken token, TimeSpan timeout);

        Task RequestCancelProcessingAsync(Guid operationId, CancellationToken token);

        Task RequestRepeatProcessingAsync(Guid operationId, CancellationToken token);

        /// <summary>
        /// Has the same paging, token and timeout shape as GetRecentServerOperationsAsync, but for
        /// CAD operations.
        /// </summary>
        Task<IReadOnlyList<ServerOperation>> GetRecentCadOperationsAsync(int limit, int offset, CancellationToken token, TimeSpan timeout);

        Task RequestCancelCadProcessingAsync(Guid operationId, CancellationToken token);

        Task RequestRepeatCadProcessingAsync(Guid operationId, CancellationToken token);
    }
}
