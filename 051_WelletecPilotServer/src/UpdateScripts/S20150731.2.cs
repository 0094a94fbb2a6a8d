/*
 * Update script to version 20150731 that reruns the S20150610 attribute-key renaming over all
 * objects on the same connection.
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
            await new S20150610().UpdateMainAsync(connection);
        }
    }
}
