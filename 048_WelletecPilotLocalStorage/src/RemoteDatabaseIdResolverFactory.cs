/*
 * Supplies remote database id resolvers through one shared factory instance. The private
 * constructor leaves Instance as the only way to reach it, and each Create call builds a new
 * RemoteDatabaseIdResolver from the given arguments, passed through unchanged.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.LocalStorage
{
    public class RemoteDatabaseIdResolverFactory : IRemoteDatabaseIdResolverFactory
    {
        private RemoteDatabaseIdResolverFactory() { }

        public static readonly IRemoteDatabaseIdResolverFactory Instance = new RemoteDatabaseIdResolverFactory();

        public IRemoteDatabaseIdResolver Create(ConnectionCredentials credentials, IRemoteConnectionListener remoteConnectionListener, IConnectionListenerInvoker connectionListener, IExceptionListener exceptionListener, IDatabaseResolver databaseResolver, IConnectionSettingsStore connectionSettingsStore, int reconnectTimeout)
        {
            return new RemoteDatabaseIdResolver(credentials, remoteConnectionListener, 
                connectionListener, exceptionListener, databaseResolver, connectionSettingsStore, 
                reconnectTimeout);
        }
    }
}
