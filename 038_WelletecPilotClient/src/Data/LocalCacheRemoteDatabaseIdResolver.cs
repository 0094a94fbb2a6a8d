/*
 * Reports a remote connection using only the database and person ids that a local database
 * resolver returns, without contacting a server. Start builds the database info and passes it to
 * the listener's Connected, while Stop and ForceOffline do nothing.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Client.Data
{
    public class LocalCacheRemoteDatabaseIdResolver : IRemoteDatabaseIdResolver
    {
        private readonly IRemoteConnectionListener _listener;
        private readonly IDatabaseResolver _databaseResolver;

        public LocalCacheRemoteDatabaseIdResolver(IRemoteConnectionListener listener, IDatabaseResolver databaseResolver)
        {
            _listener = listener;
            _databaseResolver = databaseResolver;
        }

        public void Start()
        {
            // Only the database id and the person's id are set here; every other member keeps its
            // default value.
            _listener.Connected(new DDatabaseInfo() {DatabaseId = _databaseResolver.GetDatabaseId(), Person = new DPerson() {Id = _databaseResolver.GetPersonId()} });
        }

        public void Stop()
        {
        }

        public void ForceOffline()
        {
        }
    }

    public class LocalCacheRemoteDatabaseIdResolverFactory : IRemoteDatabaseIdResolverFactory
    {
        /// <summary>
        /// Only the connection listener and the database resolver reach the new resolver, so
        /// credentials, callbacks, license type and reconnect timeout have no effect on it.
        /// </summary>
        public IRemoteDatabaseIdResolver Create(ConnectionCredentials credentials, IRemoteConnectionListener remoteConnectionListener, IServerCallback serverCallback, IConnectionListener connectionListener, Welletec.Pilot.Common.IExceptionListener exceptionListener, IDatabaseResolver databaseResolver,
            int licenseType, int reconnectTimeout)
        {
            return new LocalCacheRemoteDatabaseIdResolver(remoteConnectionListener, databaseResolver);
        }
    }
}
