/*
 * Update script to version 20150814 that reruns S20150615, adding the extension types and the root
 * object where they are still missing.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150814 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get
            {
                return 20150814;
            }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            await new S20150615().UpdateMainAsync(connection);
        }
    }
}
