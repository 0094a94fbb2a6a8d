/*
 * Returns a completed task from UpdateMainAsync without touching the connection, so the script
 * only carries its version number.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140827 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20140827;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
