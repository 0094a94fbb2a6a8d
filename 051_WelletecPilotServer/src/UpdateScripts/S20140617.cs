/*
 * UpdateMainAsync returns an already completed task, so this script carries its version number and
 * does no database work.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140617 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20140617;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
