/*
 * Looks up one server operation by id and also holds the row-to-object mapping that
 * ServerLogSelector shares. Select binds the id to a prepared command and reads at most the first
 * row. Read then converts that row's column values into a ServerOperation.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    class ServerOperationSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _idParameter;

        public ServerOperationSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT * FROM [server_operations] WHERE id = @id"
            };

            _idParameter = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _command.Parameters.Add(_idParameter);
        }

        public ServerOperation Select(Guid operationId)
        {
            _idParameter.Value = operationId;
            using (var reader = _command.ExecuteReader())
            {
                // No matching row gives null, which the database reader turns into an exception.
                if (!reader.Read())
                    return null;
                return Read(reader);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        public static ServerOperation Read(SQLiteDataReader reader)
        {
            // time_stamp is parsed from text and used twice: as DateFinished and as the fallback
            // start time.
            var timeStamp = DateTime.Parse(reader["time_stamp"].ToString());
            // When date_started is NULL, TimeStampUtc falls back to time_stamp, so such a row
            // shows the same time as both start and finish. A NULL settings_source maps to
            // Guid.Empty.
            return new ServerOperation
            {
                Id = (Guid)reader["id"],
                Status = (ServerOperationStatus)Convert.ToInt32(reader["status_code"]),
                Kind = (ServerOperationKind)Convert.ToInt32(reader["kind_code"]),
                FileName = reader["file_name"].ToString(),
                IfcObjectId = (Guid)reader["file_id"],
                TimeStampUtc = reader.IsDBNull(reader.GetOrdinal("date_started")) ? timeStamp : DateTime.Parse(reader["date_started"].ToString()),
                UserId = Convert.ToInt32(reader["user_id"]),
                ProgressValue = Convert.ToInt32(reader["progress_value"]),
                Error = reader["error"].ToString(),
                SettingsSource = reader.IsDBNull(reader.GetOrdinal("settings_source")) ? Guid.Empty : (Guid)reader["settings_source"],
                DateFinished = timeStamp
            };
        }
    }
}
