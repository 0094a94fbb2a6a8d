/*
 * Disposable pool that hands out a database and its message database by name. The call is given
 * domain info, state provider, listener, file archive configuration, metrics and API factory
 * collaborators. RemoveDatabase drops an entry by name.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server
{
    public interface IDatabasePool : IDisposable
    {
        (IDatabase, IMessageDatabase) GetDatabase(string databaseName, IDomainInfoProvider domainInfoProvider, IDatabaseStateProvider stateProvider, IDatabaseListener databaseListener,
            IFileArchiveConfiguration faConfig, IMetricsEventsInvoker metricsEvents, IServerApiFactoryRegistry serverApiFactoryRegistry);
        void RemoveDatabase(string databaseName);
    }
}
