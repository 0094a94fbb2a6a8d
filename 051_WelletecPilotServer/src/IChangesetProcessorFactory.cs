/*
 * Declares an asynchronous factory that builds a changeset processor from a database, server
 * callback, logic factory, authentication, notification registries, rules, person notifier,
 * database provider and metrics invoker.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server
{
    internal interface IChangesetProcessorFactory
    {
        Task<IChangesetProcessor> CreateAsync(IDatabase database, IServerCallback callback, IDatabaseLogicFactory logicFactory, IAuthenticationObject auth,
            INotificationServiceRegistry notificationService, IRulesCollection rules, IPersonNotifierRegistry notifier, IDatabaseProvider databaseProvider,
            IMetricsEventsInvoker metricsEvents);
    }
}
