/*
 * Deletes one changeset_data row by id through a command bound to the connection passed in. The id
 * parameter is rebound on each DeleteAsync call, and an id that matches no row deletes nothing
 * without an error. This command leaves any link rows in rules_changeset_data as they are.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class ChangesetDataDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public ChangesetDataDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "DELETE FROM [changeset_data] WHERE id = ?"
            };
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        public async Task DeleteAsync(Guid id)
        {
            _paramId.Value = id;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
