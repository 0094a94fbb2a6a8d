/*
 * Adds an index on the creator_id column of history_items; because of IF NOT EXISTS, running it on
 * a database that already has the index changes nothing.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20210806 : DatabaseUpdateScript
    {
        private const string CREATE_INDEX = "CREATE INDEX IF NOT EXISTS [idx_history_creator] ON [history_items]([creator_id]);";

        public override int PragmaToVersion => 20210806;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // Долго выполняется. Нужен индекс для свойства Creator
            using (var command = new SQLiteCommand(CREATE_INDEX, connection))
            {
                command.CommandType = CommandType.Text;
                // The statement is awaited here, so this update finishes only after the index has
                // been built.
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
