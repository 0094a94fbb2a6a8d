/*
 * Brings the database to version 20150814 by rerunning S20150615, which adds the extension types
 * and root object only where they are still missing.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;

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
            var updateScript = new S20150615();
            await updateScript.UpdateMainAsync(connection);
        }
    }
}
