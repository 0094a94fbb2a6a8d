/*
 * Brings the database to version 20150731 by running the attribute-key renaming of S20150610 again
 * on the same connection.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150731 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get
            {
                return 20150731;
            }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var script = new S20150610();
            await script.UpdateMainAsync(connection);
        }
    }
}
