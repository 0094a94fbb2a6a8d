/*
 * Advances the main database to schema version 20171010 without changing any data, because the
 * update body completes immediately.
 */
using System.Threading.Tasks;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20171010 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20171010;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
