/*
 * Makes no change to the main database. The script only carries target version 20171010.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20171010 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20171010;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
