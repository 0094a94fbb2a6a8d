/*
 * Declares version 20150828; its static PreUpdateAsync reruns the S20150610 attribute renaming on
 * the main connection.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150828 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get
            {
                return 20150828;
            }
        }

        public static async Task PreUpdateAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            var script = new S20150610();
            await script.UpdateMainAsync(connection);
        }
    }
}
