/*
 * Stands in for a remote database-id lookup. When Start is called, it reads the database id and
 * person id from the given database resolver and reports them to the listener as a connection.
 * Stop and ForceOffline do nothing.
 */
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.ProjectionsRepository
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
            // Both ids are requested with a null argument. The false flag is handed to the
            // listener unchanged.
            _listener.Connected(new DDatabaseInfo
            {
                DatabaseId = _databaseResolver.GetDatabaseId(null),
                Person = new DPerson
                {
                    Id = _databaseResolver.GetPersonId(null)
                }
            }, false);
        }

        public void Stop()
        {
        }

        public void ForceOffline()
        {
        }
    }
}
