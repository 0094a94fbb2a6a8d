/*
 * Writes server operation updates into the local SQLite log file over one read-write connection
 * and one updater. A private lock serializes every update. Disposal takes the same lock, so the
 * updater and connection are never torn down while an update is running.
 */
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    public class ServerLogDatabaseWriter : IServerLogDatabaseWriter
    {
        private readonly System.Data.SQLite.SQLiteConnection _connection;
        private readonly ServerLogUpdater _serverLogUpdater;
        private readonly object _writeLock = new object();

        public ServerLogDatabaseWriter(string filename)
        {
            var creator = new DatabaseCreator();
            creator.CreateServerLogDatabase(filename);
            var connector = new DatabaseConnector();
            _connection = connector.ConnectReadWrite(filename);
            _serverLogUpdater = new ServerLogUpdater(_connection);
        }

        public void UpdateServerOperation(ServerOperation serverOperation)
        {
            // Callers on different threads share one updater and connection, so updates run one at
            // a time.
            lock (_writeLock)
            {
                _serverLogUpdater.Update(serverOperation);
            }
        }

        public void Dispose()
        {
            lock (_writeLock)
            {
                _serverLogUpdater.Dispose();
                _connection.Dispose();
            }
        }
    }
}
