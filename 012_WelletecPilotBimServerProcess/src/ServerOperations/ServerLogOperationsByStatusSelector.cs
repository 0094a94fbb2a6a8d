/*
 * Reads the rows of server_operations whose status_code matches any of the given statuses and
 * turns each row into a ServerOperation through ServerOperationSelector.Read. One SQLiteCommand is
 * built on the connection and reused by every Select call. Dispose releases it.
 */
using System.Data;
using System.Linq;
using System.Data.SQLite;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    internal class ServerLogOperationsByStatusSelector : IDisposable
    {
        private const string CommandTextTemplate = "SELECT * " +
                                                   "FROM [server_operations] " +
                                                   "WHERE status_code IN ({status})";

        private readonly SQLiteCommand _command;

        public ServerLogOperationsByStatusSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = CommandTextTemplate
            };
        }

        public IReadOnlyList<ServerOperation> Select(ServerOperationStatus[] statuses)
        {
            // An empty array returns at once, so the IN list is never expanded to nothing. A null
            // array throws here.
            if (!statuses.Any())
                return Array.Empty<ServerOperation>();

            // An earlier call has already replaced {status} in the text and added its own
            // parameters. Both are reset so that this call expands the template freshly.
            _command.Parameters.Clear();
            _command.CommandText = CommandTextTemplate;
            // Statuses [1, 3] become "IN (@status1,@status2)", with each enum value bound as its
            // int.
            _command.AddArrayParameters("status", statuses.Cast<int>(), DbType.String);

            using var reader = _command.ExecuteReader();
            var result = new List<ServerOperation>();
            while (reader.Read())
            {
                var operation = ServerOperationSelector.Read(reader);
                result.Add(operation);
            }
            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
