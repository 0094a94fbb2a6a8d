/*
 * Runs one prepared query that pages through the server_operations table newest-first by
 * time_stamp. The command and its two parameter objects are built once and reused, and each call
 * only rewrites the parameter values. Row mapping is delegated to ServerOperationSelector.Read, so
 * both selectors build their objects the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    class ServerLogSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _limitParameter;
        private readonly SQLiteParameter _offsetParameter;

        public ServerLogSelector(SQLiteConnection connection)
        {
            // Example: limit 20 with offset 40 skips the 40 newest rows and returns rows 41 to 60.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT * FROM [server_operations] ORDER BY time_stamp DESC LIMIT @limit OFFSET @offset"
            };

            _limitParameter = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@limit" };
            _offsetParameter = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@offset" };

            _command.Parameters.Add(_limitParameter);
            _command.Parameters.Add(_offsetParameter);
        }

        public IReadOnlyList<ServerOperation> SelectRecent(int limit, int offset = 0)
        {
            // The parameters are fields, so one instance must not run two queries at once: the
            // second call would overwrite the first call's values.
            _limitParameter.Value = limit;
            _offsetParameter.Value = offset;
            using (var reader = _command.ExecuteReader())
            {
                var list = new List<ServerOperation>();
                while (reader.Read())
                {
                    var result = ServerOperationSelector.Read(reader);
                    list.Add(result);
                }
                return list;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
