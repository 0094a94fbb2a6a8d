/*
 * Internal factory that produces the two database kinds the server hosts: a disposable main
 * database and a message database.
 */
using System;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal interface IDatabaseFactory
    {
        /// <summary>
        /// Builds the main database from its name and configuration, with shared collaborators such
        /// as the storage pool, caching layer, index updater, notification classes and changeset
        /// queue passed in as arguments.
        /// </summary>
        IDisposableDatabase CreateDatabase(string databaseName, IDatabasesConfiguration databasesConfiguration,
            IDomainInfoProvider domainInfoProvider, IFileArchiveConfiguration faConfig, IMetricsEvents metricsEvents, 
            IServerApiFactoryRegistry serverApiFactoryRegistry, IServerStoragePool serverStoragePool, 
            ICachingLayer cachingLayer, IServerSearchIndexUpdater indexUpdater, INotificationClasses notificationClasses, IChangesetQueue changesetQueue);

        /// <summary>
        /// The message database receives delegates that load an object by Guid and a person by int
        /// id asynchronously, plus its own storage pool and message search.
        /// </summary>
        IMessageDatabase CreateMessageDatabase(IDatabaseConnectionData config, Func<Guid, System.Threading.Tasks.Task<DObject>> loadObj,
            Func<int, System.Threading.Tasks.Task<INPerson>> loadPerson, IServerSearchIndexUpdater indexUpdater, IMessagesStoragePool messagesStoragePool,
            IMessageSearch messageSearch);
    }
}
