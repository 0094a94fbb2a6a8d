/*
 * Holds one changeset processor at a time. Each CreateAsync disposes the previous processor,
 * builds a new ChangesetProcessor and registers it with the client callback through a
 * CallbackRegistrator. The registrator, not the processor, is returned to the caller. If
 * registration fails, the new processor is disposed and the exception is rethrown.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Rules;
using log4net;

namespace Welletec.Pilot.Server
{
    internal class ChangesetProcessorFactory : IChangesetProcessorFactory, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ChangesetProcessorFactory));
        private IChangesetProcessor _processor;

        public async Task<IChangesetProcessor> CreateAsync(IDatabase database, IServerCallback callback, IDatabaseLogicFactory logicFactory, IAuthenticationObject auth, INotificationServiceRegistry notificationService, IRulesCollection rules, IPersonNotifierRegistry notifier, IDatabaseProvider databaseProvider, IMetricsEventsInvoker metricsEvents)
        {
            // A failure to dispose the old processor is logged at Info level and swallowed, so a
            // replacement can still be created.
            DisposeProcessorSafe();
            _processor = new ChangesetProcessor(database, logicFactory, auth, callback, notificationService, rules, notifier, metricsEvents);

            try
            {
                var callBackRegistrator = new CallbackRegistrator(notifier, auth, callback, _processor);
                await callBackRegistrator.RegisterAsync();
                return callBackRegistrator;
            }
            catch (Exception)
            {
                // Disposes the processor just created; the field keeps pointing at it, and the
                // next CreateAsync call disposes it again.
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
            catch (Exception e)
			{
				Logger.Info($"Error while disposing processor object before it's recreating. {e.Message}");
			}
        }

        public void Dispose()
        {
			// Unlike DisposeProcessorSafe, this lets any exception from the processor's Dispose
			// propagate.
			_processor?.Dispose();
        }
    }
}
