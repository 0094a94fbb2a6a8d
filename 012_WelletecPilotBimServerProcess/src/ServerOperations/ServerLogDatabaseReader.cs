/*
 * Reads server operation records from a local SQLite log file through one read-only connection
 * that is opened once and shared. The recent-list and single-id queries borrow prepared selector
 * objects from two pools. The by-status query builds a throwaway selector on each call. Every path
 * ends with rows mapped to ServerOperation values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    public class ServerLogDatabaseReader : IServerLogDatabaseReader
    {
        private readonly System.Data.SQLite.SQLiteConnection _connection;
        private readonly ReadCommandPool<ServerLogSelector> _serverLogSelector;
        private readonly ReadCommandPool<ServerOperationSelector> _operationSelector;

        public ServerLogDatabaseReader(string filename)
        {
            // The creator runs on the file before connecting, because a read-only connection
            // cannot set up a missing database itself.
            var creator = new DatabaseCreator();
            creator.CreateServerLogDatabase(filename);
            var connector = new DatabaseConnector();
            _connection = connector.ConnectReadOnly(filename);
            // The pool factory's argument is ignored, so every pooled selector is bound to the one
            // shared connection.
            _serverLogSelector = new ReadCommandPool<ServerLogSelector>(p => new ServerLogSelector(_connection));
            _operationSelector = new ReadCommandPool<ServerOperationSelector>(p => new ServerOperationSelector(_connection));
        }

        public Task<IReadOnlyList<ServerOperation>> GetRecentServerOperationsAsync(int limit, int offset = 0)
        {
            // The query runs synchronously on the caller's thread, and its result is wrapped in an
            // already-completed task.
            return Task.FromResult(_serverLogSelector.ReadList(x => x.SelectRecent(limit, offset)));
        }

        public IReadOnlyList<ServerOperation> GetOperationsByStatus(ServerOperationStatus[] statuses)
        {
            using (var selector = new ServerLogOperationsByStatusSelector(_connection))
            {
                return selector.Select(statuses);
            }
        }

        public ServerOperation GetOperation(Guid operationId)
        {
            var result = _operationSelector.ReadDto(x => x.Select(operationId));
            // An unknown id raises an exception instead of returning null.
            return result ?? throw new Exception($"Can not find operation with id = {operationId} .");
        }

        public void Dispose()
        {
            // The pools are disposed first because their commands belong to the connection, which
            // is disposed last.
            _serverLogSelector.Dispose();
            _operationSelector.Dispose();
            _connection.Dispose();
        }
    }
}
