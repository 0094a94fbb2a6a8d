/*
 * Moves the database to its version without changing any data, since UpdateMainAsync returns an
 * already completed task.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20190228 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20190228;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
