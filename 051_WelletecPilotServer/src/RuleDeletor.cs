/*
 * Deletes rows from the rules table by id with one command and one Guid parameter, both reused on
 * every call. Each DeleteAsync sets the parameter and runs the command, and Dispose releases the
 * command but not the connection.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    class RuleDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public RuleDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "DELETE FROM [rules] WHERE id = ?"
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
