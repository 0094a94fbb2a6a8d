/*
 * Creates the faslist table if it is missing; repeated calls leave an existing table and its rows
 * untouched, since the statement uses IF NOT EXISTS.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAListCreator : DisposableCommandBase
    {
        private const string COMMAND = @"CREATE TABLE IF NOT EXISTS [faslist] ([fa_id] GUID NOT NULL PRIMARY KEY, [name] STRING NOT NULL, [creation_date] INTEGER, [is_writable] STRING, [mask] STRING)";

        public FAListCreator(SQLiteConnection connection) : base(connection, COMMAND) { }

        public async Task CreateAsync()
        {
            await _command.ExecuteNonQueryAsync();
        }
    }
}
