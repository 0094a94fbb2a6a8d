/*
 * Creates the faslist table if it does not exist yet, so CreateAsync can run at every start
 * without failing on an existing table. The creation_date column is INTEGER, and
 * FAListEntryInserter fills it with DateTime ticks.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAListCreator : DisposableCommandBase
    {
        const string COMMAND = "CREATE TABLE IF NOT EXISTS [faslist] ([fa_id] GUID NOT NULL PRIMARY KEY, [name] STRING NOT NULL, [creation_date] INTEGER, [is_writable] STRING, [mask] STRING)";

        public FAListCreator(SQLiteConnection connection) : base(connection, COMMAND)
        {
        }

        public async Task CreateAsync()
        {
            await _command.ExecuteNonQueryAsync();
        }
    }
}
