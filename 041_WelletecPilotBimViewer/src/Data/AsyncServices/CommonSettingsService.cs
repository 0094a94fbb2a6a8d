/*
 * Exposes service settings asynchronously: the synchronous provider read runs on a thread-pool
 * worker through RunAsyncWithCancel, so a cancelled token reaches the caller as
 * OperationCanceledException.
 */
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils.SettingsData;

namespace Welletec.Pilot.BimViewer.Data.AsyncServices
{
    internal class CommonSettingsService : ICommonSettingsService
    {
        private readonly IBimSettingsProvider _commonSettingsProvider;

        public CommonSettingsService(IBimSettingsProvider settingsProvider)
        {
            _commonSettingsProvider = settingsProvider;
        }
        public Task<ServiceSettings> GetServiceSettingsAsync(CancellationToken token)
        {
            // The provider read runs on the worker, and cancelling the token interrupts it instead
            // of waiting for it to return.
            return token.RunAsyncWithCancel(() => _commonSettingsProvider.GetServiceSettings());
        }
    }
}
