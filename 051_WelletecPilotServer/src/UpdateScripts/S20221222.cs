/*
 * Declares a database update script whose target version is 20221222 and whose main step leaves
 * the given SQLite connection unchanged.
 */
using Welletec.Pilot.Common;
using System.Data.SQLite;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20221222 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20221222;

        public override void UpdateMain(SQLiteConnection connection)
        {
        }
    }
}
