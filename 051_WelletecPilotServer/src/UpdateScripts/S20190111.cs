/*
 * Advances the main database to schema version 20190111 without changing any data, because the
 * update body completes immediately.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20190111 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20190111;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
