/*
 * Describes one loaded database as a single access point. It exposes its identity and version, its
 * metadata, and in-memory lookups of people, organisation units and user states. It also exposes
 * the services attached to it, such as storage pools, caching, search, file archive, automation,
 * extensions, Redis and external task queues. Consumers reach these collaborators through the
 * getters. IsDisposed reports whether the instance has been disposed, so holders can check it
 * before using the services. The two invalidation methods take a storage reader and return a long,
 * for refreshing organisation units and people.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public interface IDatabase
    {
        bool IsDisposed { get; }
        string Name { get; }
        Guid DatabaseId { get; }
        long DatabaseVersion { get; }
        INMetadata Metadata { get; }
        IReadOnlyDictionary<int, INPerson> People { get; }
        IReadOnlyDictionary<int, INOrganisationUnit> OrganisationUnits { get; }
        IReadOnlyDictionary<int, INPerson> PeopleByPositions { get; }
        /// <summary>
        /// Keyed by login string, and each entry holds a list, so several people may share one
        /// login.
        /// </summary>
        IReadOnlyDictionary<string, List<INPerson>> PeopleByLogin { get; }
        IReadOnlyDictionary<string, INUserState> UserStatesByIds { get; }
        DataModifier.IObjectSecurity ObjectSecurity { get; }
        IChangesetQueue ChangesetQueue { get; }
        IServerStoragePool ServerStoragePool { get; }
        IMetadataStorage MetadataStorage { get; }
        ICachingLayer CachingLayer { get; }
        Welletec.Pilot.Core.Search.ISearchesHost SearchesHost { get; }
        ISearchesHostUpdater SearchesHostUpdater { get; }
        IChangesetListener ChangesetListener { get; }
        IServerSearchIndexUpdater ServerSearchIndexUpdater { get; }
        IFileArchiveAsync FileArchive { get; }
        IDomainInfoProvider DomainInfoProvider { get; }
        ExtendedLog.IObjectChangeLogger ObjectChangeLogger { get; }
        Welletec.Pilot.Automation.IAutomationEventHandler AutomationEventHandler { get; }
        AutomationScripts.AutomationServiceProvider AutomationServiceProvider { get; }
        ServerCommandApi.IServerCommandService ServerCommandService { get; }
        Extensions.IServerExtensionManager ServerExtensionManager { get; }
        ICustomNotificationManager CustomNotificationManager { get; }
        RedisConnector.IRedisDatabaseManager RedisManager { get; }
        DataClasses.RabbitMq.Interfaces.IExternalTasksQueueManager ExternalTasksQueueManager { get; }
        DataModifier.IDatabaseBackend DatabaseBackend { get; }
        bool IsClustered { get; }
        Task<DDatabaseInfo> GetDatabaseInfoAsync();
        Redis.RedisProcessor RedisProcessor { get; }
        Task<long> InvalidateOrgUnitsAsync(IServerStorageReader reader);
        Task<long> InvalidatePeopleAsync(IServerStorageReader reader);
    }
}
