/*
 * Builds the local-cache resolver during connection setup. Only the remote connection listener and
 * the database resolver are used, so credentials, the listener invoker, exception listener,
 * settings store and reconnect timeout have no effect.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class LocalCacheRemoteDatabaseIdResolverFactory : IRemoteDatabaseIdResolverFactory
    {
        public IRemoteDatabaseIdResolver Create(ConnectionCredentials credentials, IRemoteConnectionListener remoteConnectionListener, IConnectionListenerInvoker connectionListener, IExceptionListener exceptionListener, IDatabaseResolver databaseResolver, IConnectionSettingsStore connectionSettingsStore, int reconnectTimeout)
        {
            return new LocalCacheRemoteDatabaseIdResolver(remoteConnectionListener, databaseResolver);
        }
    }
}
