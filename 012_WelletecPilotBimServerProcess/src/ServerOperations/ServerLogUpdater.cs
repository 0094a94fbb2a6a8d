/*
 * Stores a ServerOperation as a row of server_operations. The constructor builds one command and
 * ten typed parameters once, and every Update call reuses them. Update copies the operation's
 * fields into the parameters and runs the statement. Because of INSERT OR REPLACE, a row that
 * clashes with an existing one on a unique constraint replaces it. Dispose releases the command.
 */
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    internal class ServerLogUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramStatusCode;
        private readonly SQLiteParameter _paramKindCode;
        private readonly SQLiteParameter _paramFileName;
        private readonly SQLiteParameter _paramFileId;
        private readonly SQLiteParameter _paramUserId;
        private readonly SQLiteParameter _paramProgressValue;
        private readonly SQLiteParameter _paramError;
        private readonly SQLiteParameter _paramSettingsSource;
        private readonly SQLiteParameter _paramDateStarted;

        public ServerLogUpdater(SQLiteConnection connection)
        {
            // The column list and the VALUES list must stay in the same order. Each @name must
            // match a ParameterName below.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "INSERT OR REPLACE INTO " +
                              "[server_operations] (id, status_code, kind_code, file_name, file_id, user_id, progress_value, error, settings_source, date_started) " +
                              "VALUES (@id, @status_code, @kind_code, @file_name, @file_id, @user_id, @progress_value, @error, @settings_source, @date_started)"
            };
            // The parameters are kept as fields so that Update can set their values without
            // looking them up by name.
            _paramId = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@id"
            };
            _paramStatusCode = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@status_code"
            };
            _paramKindCode = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@kind_code"
            };
            _paramFileName = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = "@file_name"
            };
            _paramFileId = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@file_id"
            };
            _paramUserId = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@user_id"
            };
            _paramError = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = "@error"
            };
            _paramProgressValue = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@progress_value"
            };
            _paramSettingsSource = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@settings_source"
            };
            // The start time is bound as text, not as a date type. Its format is set in Update.
            _paramDateStarted = new SQLiteParameter()
            {
                DbType = DbType.String,
                ParameterName = "@date_started"
            };
            // The parameters are added in a different order from the SQL text, with error before
            // progress_value. This works because the values are bound by name.
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramStatusCode);
            _command.Parameters.Add(_paramKindCode);
            _command.Parameters.Add(_paramFileName);
            _command.Parameters.Add(_paramFileId);
            _command.Parameters.Add(_paramUserId);
            _command.Parameters.Add(_paramError);
            _command.Parameters.Add(_paramProgressValue);
            _command.Parameters.Add(_paramSettingsSource);
            _command.Parameters.Add(_paramDateStarted);
        }

        public void Update(ServerOperation serverOperation)
        {
            // The status and kind enums are stored as their int values. The matching reader
            // elsewhere must cast them back the same way.
            _paramId.Value = serverOperation.Id;
            _paramStatusCode.Value = (int)serverOperation.Status;
            _paramKindCode.Value = (int)serverOperation.Kind;
            // The ! operators only silence nullability warnings and have no effect at run time.
            // Every field is assigned in the constructor.
            _paramFileName!.Value = serverOperation.FileName;
            _paramFileId!.Value = serverOperation.IfcObjectId;
            _paramUserId!.Value = serverOperation.UserId;
            _paramProgressValue!.Value = serverOperation.ProgressValue;
            _paramError!.Value = serverOperation.Error;
            _paramSettingsSource!.Value = serverOperation.SettingsSource;
            // The format keeps millisecond precision and drops anything finer. Year-first text
            // sorts in time order when compared as strings.
            _paramDateStarted!.Value = serverOperation.TimeStampUtc.ToString("yyyy-MM-dd HH:mm:ss.fff");

            // Each call runs one statement. No transaction is opened here, so batching is left to
            // the caller's connection.
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
