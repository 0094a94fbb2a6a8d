/*
 * Server-wide Redis event contract: Notify methods take the event data, and each Subscribe
 * overload takes one listener type and returns an IDisposable. Connection state, endpoints, key
 * cleanup and channel unsubscribing come from IRedisManagerBase, and the interface also extends
 * the session release, session invalidation and server event publisher and subscriber contracts.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Transport;
using StackExchange.Redis;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.RedisConnector
{
    public partial interface IRedisEventsManager : IRedisManagerBase, ISessionReleaseCommandListener, ISessionInvalidationNotifier, IServerEventPublisher, IServerEventSubscriber
    {
        /// <summary>
        /// Notifies that some cached server admins should be refreshed.
        /// </summary>
        void NotifyServerAdminsChanged();

        /// <summary>
        /// Notifies that database state changed
        /// </summary>
        void NotifyDatabaseStateChanged(RedisDatabaseStateData data);

        /// <summary>
        /// Paired with IRedisLdapChangedListener, whose OnChange takes no data, so this
        /// notification carries none either.
        /// </summary>
        void NotifyLdapChanged();

        void NotifyAdChanged();

        void NotifyUrlHandlerConfigurationChanged();

        void NotifyDatabaseRenamed(string oldName, string newName);

        void NotifyDatabaseDetached(string dbName);

        /// <summary>
        /// Takes exactly what IRedisDatabaseChangedListener.OnDatabaseAdded receives: name,
        /// connection data, file archive records and index path.
        /// </summary>
        void NotifyDatabaseAdded(string dbName, string connectionData, List<FileArchiveRecord> fileArchives, string indexPath);

        IDisposable Subscribe(IRedisServerAdminChangedListener listener);

        IDisposable Subscribe(IRedisDatabaseChangedListener listener);

        IDisposable Subscribe(IRedisLdapChangedListener listener);

        IDisposable Subscribe(IRedisAdChangedListener listener);

        IDisposable Subscribe(IRedisDatabaseStateListener listener);

        IDisposable Subscribe(IRedisUrlHandlerConfigurationChangedListener listener);

        /// <summary>
        /// ISessionReleaseCommandListener is both a base interface here and a listener type this
        /// overload accepts.
        /// </summary>
        IDisposable Subscribe(ISessionReleaseCommandListener listener);

        IDisposable Subscribe(IRedisSessionInvalidatedListener listener);
    }
}
