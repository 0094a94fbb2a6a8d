/*
 * Marks one row of external_tasks as canceled by id, reusing a single UPDATE command bound to the
 * connection given at construction.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class ExternalTaskCanceler : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public ExternalTaskCanceler(SQLiteConnection connection)
        {
            _command = new SQLiteCommand("UPDATE [external_tasks] SET is_canceled = true WHERE id = @id;", connection);
            _paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        public async Task ExecuteAsync(Guid id)
        {
            // An id with no matching row updates nothing and raises no error, since the
            // affected-row count is discarded.
            _paramId.Value = id;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
