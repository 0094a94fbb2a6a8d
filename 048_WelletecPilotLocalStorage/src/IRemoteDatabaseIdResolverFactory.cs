/*
 * Builds a remote database id resolver. It takes the credentials, the remote connection,
 * connection and exception listeners, a database resolver, a connection settings store and an
 * integer reconnect timeout.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.LocalStorage
{
    public interface IRemoteDatabaseIdResolverFactory
    {
        IRemoteDatabaseIdResolver Create(ConnectionCredentials credentials, IRemoteConnectionListener remoteConnectionListener, IConnectionListenerInvoker connectionListener, IExceptionListener exceptionListener, IDatabaseResolver databaseResolver, IConnectionSettingsStore connectionSettingsStore, int reconnectTimeout);
    }
}
