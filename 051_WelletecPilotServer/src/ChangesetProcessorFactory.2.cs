/*
 * Creates the changeset processor for a connection and returns the callback registrator wrapping
 * it as the processor the caller uses. Only the latest processor is kept: each CreateAsync
 * disposes the previous one before building a new one. If registration fails, the new processor is
 * disposed and the exception rethrown.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Rules;
using log4net;

namespace Welletec.Pilot.Server
{
    internal class ChangesetProcessorFactory : IChangesetProcessorFactory, IDisposable
    {
        private IChangesetProcessor _processor;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ChangesetProcessorFactory));

        public async Task<IChangesetProcessor> CreateAsync(IDatabase database,
            IServerCallback callback,
            IDatabaseLogicFactory logicFactory,
            IAuthenticationObject auth,
            INotificationServiceRegistry notificationService,
            IRulesCollection rules, IPersonNotifierRegistry notifier, IDatabaseProvider databaseProvider, IMetricsEventsInvoker metricsEvents)
        {
            // Errors from disposing the old processor are logged at Info level and ignored, so
            // creating the replacement always goes ahead.
            DisposeProcessorSafe();
            _processor = new ChangesetProcessor(database, logicFactory, auth, callback, notificationService, rules, notifier, metricsEvents);
            try
            {
                // The person notifier registry, authentication, callback and new processor are
                // handed to the registrator. Its awaited RegisterAsync must succeed before the
                // registrator is returned.
                var callBackRegistrator = new CallbackRegistrator(notifier, auth, callback, _processor);
                await callBackRegistrator.RegisterAsync();
                return callBackRegistrator;
            }
            catch (Exception)
            {
                // This disposes the processor created just above.
                Dispose();
                throw;
            }
        }

        private void DisposeProcessorSafe()
        {
            try
            {
                _processor?.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Info($"Error while disposing processor object before it's recreating. {ex.Message}");
            }
        }

        public void Dispose()
        {
            _processor?.Dispose();
        }
    }
}
