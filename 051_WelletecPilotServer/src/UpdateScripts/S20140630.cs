/*
 * No database work happens here: UpdateMainAsync returns a completed task and only the version
 * number is declared.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140630 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20140630;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
