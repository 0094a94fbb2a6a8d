/*
 * Update script to version 20150828 with a static PreUpdateAsync that reruns the S20150610
 * attribute renaming on the first connection it is given.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150828 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20150828; }
        }

        public static async Task PreUpdateAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            await new S20150610().UpdateMainAsync(connection);
        }
    }
}
